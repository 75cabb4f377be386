/*
 * Maps the raw AC line byte from the native power status.
 */
namespace WindowsHelper.Enums.Power
{
    public enum ACLineStatus : byte
    {
        Offline = 0x00,
        Online = 0x01,
        UnknownStatus = 0x02,
    }
}
