using System;

namespace BiosUpdateTool.Enums
{
    /// <summary>
    /// What one update run flashes.
    /// </summary>
    [Flags]
    public enum BiosUpdateActions
    {
        None = 0,
        BIOS = 0x01,
        EC = 0x02,
        MTM = 0x04,
        SingleCapsule = 0x08,
    }
}
