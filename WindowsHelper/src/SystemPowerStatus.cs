/*
 * Managed power snapshot filled by Windows.GetSystemPowerStatus; ToString renders all three
 * fields, e.g. "ACLineStatus: Online, BatteryStatus: High, Charging, BatteryLifePercent: 80%.".
 */
using WindowsHelper.Enums.Power;

namespace WindowsHelper
{
    public struct SystemPowerStatus
    {
        public ACLineStatus ACLineStatus { get; set; }
        public BatteryStatus BatteryStatus { get; set; }
        public byte BatteryLifePercent { get; set; }

        public override string ToString() =>
            "ACLineStatus: " + ACLineStatus.ToString() +
            ", BatteryStatus: " + BatteryStatus.ToString() +
            ", BatteryLifePercent: " + BatteryLifePercent.ToString() + "%.";
    }
}
