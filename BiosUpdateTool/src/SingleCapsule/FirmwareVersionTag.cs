/*
 * Names one firmware component and its version, and sorts tags by DisplayPriority in ascending
 * order, so lower numbers come first. The shorter constructors reuse the name as the friendly
 * name, and the two-argument one sets the priority to 9999.
 */
using System;

namespace BiosUpdateTool.SingleCapsule
{
    internal sealed class FirmwareVersionTag : IComparable<FirmwareVersionTag>
    {
        public string Name { get; }
        public string FriendlyName { get; }
        public string Version { get; }
        public int DisplayPriority { get; }

        public FirmwareVersionTag(string name, string version) : this(name, name, version, 9999)
        {

        }

        public FirmwareVersionTag(string name, string version, int displayPriority) : this(name, name, version, displayPriority)
        {

        }

        public FirmwareVersionTag(string name, string friendlyName, string version, int displayPriority)
        {
            Name = name;
            FriendlyName = friendlyName;
            Version = version;
            DisplayPriority = displayPriority;
        }

        public int CompareTo(FirmwareVersionTag other)
        {
            if (other == null)
            {
                // Any tag sorts after null, following the IComparable convention.
                return 1;
            }
            // The sign of the difference gives the order; priorities 3 and 10 return -7, so the
            // first tag sorts earlier.
            return DisplayPriority - other.DisplayPriority;
        }
    }
}
