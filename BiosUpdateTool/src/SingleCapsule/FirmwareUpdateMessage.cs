/*
 * Records one firmware component's update as an immutable object, pairing the installed version
 * with the new one. The constructor requires a non-empty name and new version, and a non-null
 * installed version.
 */
using System;

namespace BiosUpdateTool.SingleCapsule
{
    public sealed class FirmwareUpdateMessage
    {
        public string FirmwareName { get; }
        public string FirmwareFriendlyName { get; }
        public string InstalledVersion { get; }
        public string NewVersion { get; }

        public FirmwareUpdateMessage(string firmwareName, string firmwareFriendlyName, string installedVersion, string newVersion)
        {
            if (string.IsNullOrEmpty(firmwareName))
            {
                throw new ArgumentException("String cannot be empty or null.", nameof(firmwareName));
            }
            if (string.IsNullOrEmpty(newVersion))
            {
                throw new ArgumentException("String cannot be empty or null.", nameof(newVersion));
            }

            FirmwareName = firmwareName;
            // A null or empty friendly name falls back to the firmware name, so the display text
            // still has a label.
            FirmwareFriendlyName = string.IsNullOrEmpty(firmwareFriendlyName) ? firmwareName : firmwareFriendlyName;
            // An empty installed version is accepted here, unlike the other strings;
            // SingleCapsuleUpdateMessage passes an empty string for a component it cannot find on
            // the system.
            InstalledVersion = installedVersion ?? throw new ArgumentNullException(nameof(installedVersion));
            NewVersion = newVersion;
        }
    }
}
