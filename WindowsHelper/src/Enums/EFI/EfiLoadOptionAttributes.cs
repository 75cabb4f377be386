/*
 * Bit flags for EFI load option attributes; Category spans a multi-bit mask.
 */
using System;

namespace WindowsHelper.Enums.EFI
{
    [Flags]
    public enum EfiLoadOptionAttributes : uint
    {
        Active = 0x00000001,
        ForcceReconnect = 0x00000002,
        Hidden = 0x00000008,
        Category = 0x00001F00,
    }
}
