/*
 * Byte-sized identifiers of the supported flashing tools; zero means unknown.
 */
namespace BiosUpdateTool.BiosImpl.Japan
{
    /// <summary>
    /// 支持的刷新工具
    /// </summary>
    internal enum FlashTool : byte
    {
        Unknown = 0,
        WinFlash = 1,
        QCFirmwareUpdate = 2
    }
}
