namespace BiosUpdateTool
{
    /// <summary>
    /// 更新能力
    /// </summary>
    public enum MtmUpdateAbility : byte
    {
        /// <summary>
        /// 不支持
        /// </summary>
        Unsupported = 0,

        /// <summary>
        /// 仅更新机型名
        /// </summary>
        OnlyUpdateModelNumber = 1,

        /// <summary>
        /// 完全支持
        /// </summary>
        Full = 2,
    }
}
