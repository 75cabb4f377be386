/*
 * Holds a capsule's version and the firmware tags it contains. The collection is kept by
 * reference, not copied, and SingleCapsuleUpdateMessage relies on its Count matching its
 * enumeration.
 */
using System;
using System.Collections.Generic;

namespace BiosUpdateTool.SingleCapsule
{
    internal sealed class SingleCapsuleInformation
    {
        public string Version { get; }
        public ICollection<FirmwareVersionTag> FirmwareVersionTags { get; }

        public SingleCapsuleInformation(string version, ICollection<FirmwareVersionTag> fwVersionTags)
        {
            Version = version;
            FirmwareVersionTags = fwVersionTags;
        }
    }
}
