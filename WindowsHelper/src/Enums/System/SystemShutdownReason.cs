/*
 * Shutdown reason code that Windows.Exit passes unchanged to ExitWindowsEx as its reason argument.
 */
using System;

namespace WindowsHelper.Enums.System
{
    [Flags]
    public enum SystemShutdownReason : uint
    {
        MinorUpgrade = 0x00000003,
    }
}
