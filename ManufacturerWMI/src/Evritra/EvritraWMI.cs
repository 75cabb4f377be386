/*
 * Implements the Evritra WMI checks on top of the base class's Query helper. The
 * supervisor-password check reads one property and tests a bit. The vPro check first reads the
 * class's instance name, then calls its GetBiosSelections method keyed by that name. Both set an
 * out flag and return whether a usable answer was obtained.
 */
using System;
using System.Management;
using SwissArmyKnife.Log;

namespace ManufacturerWMI.Evritra
{
    public class EvritraWMI : ManufacturerWMI
    {
        public EvritraWMI(ILog log = null) : base(log) { }

        public override bool ReadSupervisorPasswordState(out bool isSvpInstalled)
        {
            string result;
            if (Query(@"root\WMI", "Evritra_BiosPasswordSettings", "PasswordState", out result))
            {
                if (uint.TryParse(result, out var state))
                {
                    // Bit value 2 marks the supervisor password: a state of 3 gives 3 & 2 = 2, so
                    // true, while 1 gives 0, so false.
                    isSvpInstalled = (state & 2U) != 0U;
                    return true;
                }

                Log?.W("[EvritraWMI] ReadSupervisorPasswordState: Can't cast to uint");
            }

            // Reached when the query fails or the text is not a uint; the flag is cleared and
            // false reports no answer.
            isSvpInstalled = false;
            return false;
        }

        /// <summary>
        /// Check id the platform is an Intel vPro platform.
        /// </summary>
        /// <param name="isIntelvProPlatform"></param>
        /// <returns><see langword="true"/> if WMI is supported</returns>
        public override bool IsIntelvProPlatform(out bool isIntelvProPlatform)
        {
            isIntelvProPlatform = false;

            if (!Query(@"root\WMI", "Evritra_GetBiosSelections", "InstanceName", out string result))
                return false;

            try
            {
                // The instance path keys the class by the InstanceName read above.
                using (var classInstance = new ManagementObject(@"root\WMI", $"Evritra_GetBiosSelections='{result}'", null))
                using (var inParams = classInstance.GetMethodParameters("GetBiosSelections"))
                {
                    inParams["Item"] = "AMTControl";
                    using (var outParams = classInstance.InvokeMethod("GetBiosSelections", inParams, null))
                    foreach(PropertyData data in outParams.Properties)
                    {
                        // Only the first output property is inspected; any non-empty text for the
                        // AMTControl selection counts as vPro.
                        isIntelvProPlatform = !string.IsNullOrEmpty($"{data.Value}");
                        return true;
                    }
                }

                Log?.W("WMI Evritra_GetBiosSelections Method: Function not implemented");
            }
            catch (Exception e)
            {
                Log?.E("WMI Evritra_GetBiosSelections Method:", e);
            }

            return false;
        }
    }
}
