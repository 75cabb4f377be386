/*
 * Builds the per-component update report for one capsule. For each capsule tag, it finds the
 * system tag with the same name and records the installed and new versions. NeedUpdate is not
 * computed here; it stays false until set through its internal setter. ToString renders the flag
 * and every component on one line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BiosUpdateTool.SingleCapsule
{
    public sealed class SingleCapsuleUpdateMessage
    {
        public FirmwareUpdateMessage[] FirmwareUpdateMessages { get; }
        public bool NeedUpdate { get; internal set; }

        internal SingleCapsuleUpdateMessage(SingleCapsuleInformation capsuleInformation, IEnumerable<FirmwareVersionTag> systemFirmwareInformation)
        {
            // The array is sized from Count, so each capsule tag fills exactly one slot, in
            // enumeration order.
            FirmwareUpdateMessage[] firmwareUpdateMessages = new FirmwareUpdateMessage[capsuleInformation.FirmwareVersionTags.Count];

            int i = 0;
            foreach (FirmwareVersionTag fwVersionTag in capsuleInformation.FirmwareVersionTags)
            {
                string fwName = fwVersionTag.Name;
                // Names are compared by exact, case-sensitive equality; if the system lists a name
                // twice, the first match wins.
                FirmwareVersionTag installedFwVersionTag = systemFirmwareInformation.FirstOrDefault(t => t.Name == fwName);
                // A component missing from the system gets an empty installed version, which
                // FirmwareUpdateMessage accepts; passing null would throw.
                string installedFwVersion = installedFwVersionTag?.Version ?? "";
                firmwareUpdateMessages[i++] = new FirmwareUpdateMessage(fwVersionTag.Name, fwVersionTag.FriendlyName, installedFwVersion, fwVersionTag.Version);
            }

            FirmwareUpdateMessages = firmwareUpdateMessages;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append($"ThinkPad System Firmware update is {(NeedUpdate ? "" : "not ")}required");

            foreach (FirmwareUpdateMessage fwMessage in FirmwareUpdateMessages)
            {
                // For example, this appends ", X: 1.10 -> 1.12"; a component missing from the
                // system renders as ", X:  -> 1.12".
                builder.Append($", {fwMessage.FirmwareName}: {fwMessage.InstalledVersion} -> {fwMessage.NewVersion}");
            }

            return builder.ToString();
        }
    }
}
