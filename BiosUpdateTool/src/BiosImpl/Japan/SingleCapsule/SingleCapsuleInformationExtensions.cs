/*
 * Validates a capsule's description against the running system. The overall version must equal the
 * expected string exactly. Then each firmware tag is checked against the BIOS and EC patterns,
 * stopping at the first failure with InvalidDataException.
 */
using System;
using System.IO;
using BiosUpdateTool.SingleCapsule;

namespace BiosUpdateTool.BiosImpl.Japan.SingleCapsule
{
    internal static class SingleCapsuleInformationExtensions
    {
        public static void Check(this SingleCapsuleInformation singleCapsuleInfo, string systemFirmwareVersion, string biosVersionPattern, string ecVersionPattern)
        {
            if (singleCapsuleInfo.Version != systemFirmwareVersion)
            {
                throw new InvalidDataException($"The system firmware version of the ThinkPad System Firmware is incorrect; it should be {systemFirmwareVersion}.");
            }

            // Once the version matches, an empty tag list passes.
            foreach (FirmwareVersionTag firmwareVersionTag in singleCapsuleInfo.FirmwareVersionTags)
            {
                firmwareVersionTag.Check(biosVersionPattern, ecVersionPattern);
            }
        }
    }
}
