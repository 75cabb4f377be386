using System;
using BiosUpdateTool.Enums;

namespace BiosUpdateTool
{
    public sealed class MtmUpdateSpecification
    {
        public MtmUpdateAbility Ability { get; set; }

        public byte MachineTypeLength { get; set; }

        public byte ModelNumberLength { get; set; }

        /// <exception cref="ArgumentException"></exception>
        public void Check()
        {
            // With no MTM update ability the lengths are never used, so zero values are accepted.
            if (Ability == MtmUpdateAbility.Unsupported)
            {
                return;
            }

            // Every ability other than Unsupported needs a model number length; only Full also needs a
            // machine type length.
            if (ModelNumberLength == 0)
            {
                throw new ArgumentException("Model number length cannot be zero.", nameof(ModelNumberLength));
            }

            if (Ability == MtmUpdateAbility.Full && MachineTypeLength == 0)
            {
                throw new ArgumentException("Machine type length cannot be zero.", nameof(MachineTypeLength));
            }
        }
    }
}
