/*
 * Battery flag bits; NoSystemBattery and UnknownStatus are standalone codes, not combinable
 * levels.
 */
using System;

namespace WindowsHelper.Enums.Power
{
    [Flags]
    public enum BatteryStatus : int
    {
        High = 0x01,
        Low = 0x02,
        Critical = 0x04,
        Charging = 0x08,
        NoSystemBattery = 0x80,
        UnknownStatus = 0xFF,
    }
}
