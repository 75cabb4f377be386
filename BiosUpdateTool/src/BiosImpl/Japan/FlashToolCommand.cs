/*
 * Byte-sized codes for the two flash tool commands, numbered from zero.
 */
namespace BiosUpdateTool.BiosImpl.Japan
{
    /// <summary>
    /// Flash工具命令
    /// </summary>
    internal enum FlashToolCommand : byte
    {
        GetMrcVersion = 0,
        GetComputraceSetting = 1,
    }
}
