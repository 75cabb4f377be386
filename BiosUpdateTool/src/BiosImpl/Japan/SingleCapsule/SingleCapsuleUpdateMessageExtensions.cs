/*
 * Sets NeedUpdate on a capsule update message: true as soon as any firmware entry needs updating,
 * and false when none does, including when the list is empty.
 */
using BiosUpdateTool.SingleCapsule;

namespace BiosUpdateTool.BiosImpl.Japan.SingleCapsule
{
    internal static class SingleCapsuleUpdateMessageExtensions
    {
        public static void CheckIfUpdateNeeded(this SingleCapsuleUpdateMessage singleCapsuleUpdateMessage)
        {
            foreach (FirmwareUpdateMessage firmwareUpdateMessage in singleCapsuleUpdateMessage.FirmwareUpdateMessages)
            {
                // The loop stops at the first entry that needs an update, so later entries are
                // never compared and cannot throw from version parsing.
                if (firmwareUpdateMessage.NeedUpdate())
                {
                    singleCapsuleUpdateMessage.NeedUpdate = true;
                    return;
                }
            }

            singleCapsuleUpdateMessage.NeedUpdate = false;
            return;
        }
    }
}
