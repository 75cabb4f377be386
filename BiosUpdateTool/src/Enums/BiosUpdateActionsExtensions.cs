/*
 * Tests which flags of a combined BiosUpdateActions value are set, so callers can branch on one
 * action mask. Each method ANDs the mask with one or more enum members and returns true when any
 * tested bit is nonzero.
 */
namespace BiosUpdateTool.Enums
{
    public static class BiosUpdateActionsExtensions
    {
        public static bool NeedUpdateBios(this BiosUpdateActions actions)
        {
            return (actions & BiosUpdateActions.BIOS) != 0;
        }

        public static bool NeedUpdateEc(this BiosUpdateActions actions)
        {
            return (actions & BiosUpdateActions.EC) != 0;
        }

        /// <summary>
        /// True when BIOS, EC or both are set; for example, an EC-only mask still returns true.
        /// </summary>
        public static bool NeedUpdateBiosOrEc(this BiosUpdateActions actions)
        {
            return (actions & (BiosUpdateActions.BIOS | BiosUpdateActions.EC)) != 0;
        }

        public static bool NeedUpdateMtm(this BiosUpdateActions actions)
        {
            return (actions & BiosUpdateActions.MTM) != 0;
        }

        public static bool IsSingleCapsuleUpdate(this BiosUpdateActions actions)
        {
            return (actions & BiosUpdateActions.SingleCapsule) != 0;
        }
    }
}
