/*
 * Holds two reboot flags: whether a restart is needed and whether one is recommended.
 */
namespace BiosUpdateTool
{
    public class BiosUpdateResult
    {
        public bool NeedReboot { get; set; }

        public bool IsRebootRecommended { get; set; }
    }
}
