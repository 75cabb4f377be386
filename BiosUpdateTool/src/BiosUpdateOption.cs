using System;
using BiosUpdateTool.Interfaces;

namespace BiosUpdateTool
{
    /// <summary>
    /// The update options, read from the program's command line: -s, -noreboot, -skippowercheck
    /// and -mtm VALUE, each also written with a slash.
    /// </summary>
    public class BiosUpdateOption : IBiosUpdateOption
    {
        public MtmUpdateSpecification MtmUpdateSpec { get; }
        public bool IsSilent { get; }
        public bool NoReboot { get; }
        public bool IsSkipPowerCheck { get; }
        public bool NeedReboot { get; set; }
        public bool IsUpdateMtm { get; private set; }
        public string MtmToBeUpdated { get; private set; }

        public BiosUpdateOption(MtmUpdateSpecification mtmUpdateSpec)
        {
            // Element 0 is the program path; it goes through the switch but matches no case.
            var args = Environment.GetCommandLineArgs();
            MtmUpdateSpec = mtmUpdateSpec ?? throw new ArgumentNullException(nameof(mtmUpdateSpec));

            int length = args.Length;
            int i = 0;
            while (i < length)
            {
                // Matching is exact and case-sensitive; unknown arguments are skipped, and a
                // repeated -mtm keeps its last value.
                switch (args[i++])
                {
                    case "-s":
                    case "/s":
                        IsSilent = true;
                        break;
                    case "-noreboot":
                    case "/noreboot":
                        NoReboot = true;
                        break;
                    case "-skippowercheck":
                    case "/skippowercheck":
                        IsSkipPowerCheck = true;
                        break;
                    case "-mtm":
                    case "/mtm":
                        // A trailing -mtm is ignored. Otherwise the next argument is always taken
                        // as the value, so "-mtm -s" sets MTM to "-s" and not silent mode.
                        if (i >= length) continue;
                        NeedUpdateMtm(args[i++]);
                        break;
                    default:
                        break;
                }
            }
        }

        public void NeedUpdateMtm(string mtm)
        {
            IsUpdateMtm = true;
            MtmToBeUpdated = mtm;
        }

        /// <summary>
        /// IsUpdateMtm true with a null MtmToBeUpdated means the default MTM.
        /// </summary>
        public void NeedUpdateMtmToDefault()
        {
            IsUpdateMtm = true;
            MtmToBeUpdated = null;
        }

        public void DisableUpdatingMtm()
        {
            IsUpdateMtm = false;
            MtmToBeUpdated = null;
        }
    }
}
