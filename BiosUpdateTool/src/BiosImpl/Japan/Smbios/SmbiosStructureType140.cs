/*
 * Parses SMBIOS structure type 140 and recognizes one layout only: a fixed six-byte signature,
 * then the bytes 0x0B, 0x0B and 0x01, then a support byte and a version tag. Any mismatch returns
 * early, leaving IsBiosResiliencyInfoSubType false and VersionTag null.
 */
using System;
using System.Linq;
using Bios.Interfaces.Smbios;
using Bios.Smbios;

namespace BiosUpdateTool.BiosImpl.Japan.Smbios
{
    internal sealed class SmbiosStructureType140 : SmbiosStructureHeader
    {
        static readonly byte[] s_signature = new byte[] {0x4C, 0x45, 0x4E, 0x4F, 0x56, 0x4F}; // "EVRITRA"

        public bool IsBiosResiliencyInfoSubType { get; set; }

        public byte IsSingleCapsuleUpdateSupported { get; set; }

        public byte[] VersionTag { get; set; }

        public SmbiosStructureType140() : base(140)
        {
        }

        public override void Parse(ISmbiosTable smbiosTable)
        {
            base.Parse(smbiosTable);

            // The table 140 may be confilcted with the Vendor Specific table in i2c mode.
            if (!smbiosTable.GetBytes(6).SequenceEqual(s_signature))
            {
                return;
            }

            byte length18 = smbiosTable.GetByte();
            if (length18 != 0x0B)
            {
                return;
            }

            byte startOffset = smbiosTable.GetByte();
            byte type = smbiosTable.GetByte();
            if ((startOffset != 0x0B) || (type != 0x01))
            {
                return;
            }

            IsBiosResiliencyInfoSubType = true;
            IsSingleCapsuleUpdateSupported = smbiosTable.GetByte();
            // The tag takes whatever the inherited Length leaves after the fields read here; with
            // Length 0x20 that is 32 - 11 - 3 = 18 bytes.
            int versionTagLength = Length - length18 - 3;
            VersionTag = smbiosTable.GetBytes(versionTagLength);
        }
    }
}
