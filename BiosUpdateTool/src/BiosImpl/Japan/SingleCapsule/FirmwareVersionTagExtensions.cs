/*
 * Classifies firmware components by exact name, "BIOS" or "EC", and applies rules for each kind.
 * Check validates a capsule's version tag. BIOS and EC versions must match caller-supplied regular
 * expressions, while any other component must parse as a System.Version. NeedUpdate reports
 * whether a component's new version differs from the installed one. It compares BIOS and EC by
 * their last two characters and everything else as System.Version.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BiosUpdateTool.SingleCapsule;

namespace BiosUpdateTool.BiosImpl.Japan.SingleCapsule
{
    internal static class FirmwareVersionTagExtensions
    {
        public static bool IsBiosFirmware(this FirmwareVersionTag tag)
        {
            return IsBiosFirmware(tag.Name);
        }

        public static bool IsBiosFirmware(this string firmwareName)
        {
            // This is an ordinal, case-sensitive comparison, so "bios" or "BIOS " is not treated
            // as BIOS firmware.
            return firmwareName == "BIOS";
        }

        public static bool IsEcFirmware(this FirmwareVersionTag tag)
        {
            return IsEcFirmware(tag.Name);
        }

        public static bool IsEcFirmware(this string firmwareName)
        {
            return firmwareName == "EC";
        }

        public static void Check(this FirmwareVersionTag tag, string biosVersionPattern, string ecVersionPattern)
        {
            if (IsBiosFirmware(tag))
            {
                // IsMatch succeeds on a match anywhere in the version unless the pattern itself is
                // anchored with ^ and $.
                Regex biosVersionRegEx = new Regex(biosVersionPattern, RegexOptions.CultureInvariant);
                if (!biosVersionRegEx.IsMatch(tag.Version))
                {
                    throw new InvalidDataException("The bios firmware of the ThinkPad System Firmware is inconsistent with the system.");
                }
            }
            else if (IsEcFirmware(tag))
            {
                Regex ecVersionRegEx = new Regex(ecVersionPattern, RegexOptions.CultureInvariant);
                if (!ecVersionRegEx.IsMatch(tag.Version))
                {
                    throw new InvalidDataException("The ec firmware of the ThinkPad System Firmware is inconsistent with the system.");
                }
            }
            else
            {
                // Version.TryParse needs two to four numeric parts, so "1.2.3" passes while "1" or
                // "v1.2" throws.
                if (!Version.TryParse(tag.Version, out Version _))
                {
                    throw new InvalidDataException($"The {tag.Name} firmware version of the ThinkPad System Firmware is incorrect.");
                }
            }
        }

        public static bool NeedUpdate(this FirmwareUpdateMessage firmwareUpdateMessage)
        {
            // With no installed version recorded, an update is always reported.
            if (String.IsNullOrEmpty(firmwareUpdateMessage.InstalledVersion))
            {
                return true;
            }

            string firmwareName = firmwareUpdateMessage.FirmwareName;
            if (firmwareName.IsBiosFirmware() || firmwareName.IsEcFirmware())
            {
                // Bios version: "Version": "01 1.33",
                // Ec version: "Version": "EC_V1.06",

                 byte newMajorVersion = (byte)firmwareUpdateMessage.NewVersion[firmwareUpdateMessage.NewVersion.Length - 2];
                 // Only the last two characters, the two digits after the point in both forms, are
                 // compared; anything else is ignored.
                 byte newMinorVersion = (byte)firmwareUpdateMessage.NewVersion[firmwareUpdateMessage.NewVersion.Length - 1];
                 // Only inequality of the combined numbers is tested, so a new version older than
                 // the installed one also counts as needing an update.
                 int newVersion = JapanBios.Decode(newMajorVersion) * 100 + JapanBios.Decode(newMinorVersion);

                 byte installedMajorVersion = (byte)firmwareUpdateMessage.InstalledVersion[firmwareUpdateMessage.InstalledVersion.Length - 2];
                 byte installedMinorVersion = (byte)firmwareUpdateMessage.InstalledVersion[firmwareUpdateMessage.InstalledVersion.Length - 1];
                 int installedVersion = JapanBios.Decode(installedMajorVersion) * 100 + JapanBios.Decode(installedMinorVersion);

                 return (newVersion != installedVersion);
            }
            else
            {
                // Version.Parse throws on anything that is not two to four numeric parts. Version
                // equality compares every component, and an unspecified part is not zero, so "1.2"
                // against "1.2.0" counts as different and triggers an update.
                Version newVersion = Version.Parse(firmwareUpdateMessage.NewVersion);
                Version installedVersion = Version.Parse(firmwareUpdateMessage.InstalledVersion);
                return (newVersion != installedVersion);
            }
        }
    }
}
