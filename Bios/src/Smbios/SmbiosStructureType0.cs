using Bios.Interfaces.Smbios;

using System.Text;

namespace Bios.Smbios
{
    /// <summary>
    /// BIOS Information (Type 0) <para/> Captures general BIOS vendor and version information.
    /// </summary>
    public class SmbiosStructureType0 : SmbiosStructureHeader
    {
        public SmbiosStructureType0() : base(0)
        {
        }

        /// <summary>
        /// String number for BIOS Vendor's Name.
        /// </summary>
        public byte Vendor { get; set; }

        /// <summary>
        /// String number for BIOS Version.
        /// </summary>
        /// <remarks>The value is a free-form string that may contain Core and OEM version information.</remarks>
        public byte BIOSVersion { get; set; }

        /// <summary>
        /// Segment location of BIOS starting address (for example, 0xE800).
        /// </summary>
        /// <remarks>
        /// The size of the BIOS ROM can be calculated as (n + 1) * 64 Kb, where the value n is the variable
        /// BIOS ROM size.
        /// The maximum physical size of the ROM (determined by the <c>BIOS Characteristics Not Supported</c> bit, see below): 16 MB.
        /// Use the Extended BIOS Rom Size field to describe ROM up to 16 Mb.
        /// </remarks>
        public ushort BIOSStartingAddressSegment { get; set; }

        /// <summary>
        /// String number for BIOS Release Date.
        /// </summary>
        /// <remarks>
        /// The date string, if supplied, must be in either <c>MM/DD/YY</c> or <c>MM/DD/YYYY</c> format.
        /// If the year portion of the string is two digits, the system must interpret 00-96 as 2000-2096.
        /// </remarks>
        public byte BIOSReleaseDate { get; set; }

        /// <summary>
        /// BIOS ROM size.
        /// </summary>
        public byte BIOSROMSize { get; set; }

        /// <summary>
        /// <c>BIOS Characteristics</c>
        /// </summary>
        public byte[] BIOSCharacteristics { get; set; }

        /// <summary>
        /// BIOS Characteristic Extension Bytes.
        /// BIOS, System, and Enclosure functions are initialized using embedded options such as an
        /// embedded ROM or add-in card.
        /// </summary>
        public byte[] BIOSCharacteristicsExtensionBytes { get; set; }

        /// <summary>
        /// System BIOS Major Release.
        /// </summary>
        /// <remarks>This field is or 0xFF if undefined.</remarks>
        public byte SystemBIOSMajorRelease { get; set; }

        /// <summary>
        /// System BIOS Minor Release.
        /// </summary>
        /// <remarks>This field is or 0xFF if undefined.</remarks>
        public byte SystemBIOSMinorRelease { get; set; }

        /// <summary>
        /// Embedded Controller Firmware Major System.
        /// </summary>
        /// <remarks>This field is or 0xFF if undefined.</remarks>
        public byte ECFirmwareMajorRelease { get; set; }

        /// <summary>
        /// Embedded Controller Firmware Minor Release.
        /// </summary>
        /// <remarks>This field is or 0xFF if undefined.</remarks>
        public byte ECFirmwareMinorRelease { get; set; }

        /// <summary>
        /// Each read advances the table position, so the order of these calls must match the
        /// structure layout.
        /// </summary>
        public override void Parse(ISmbiosTable smbiosTable)
        {
            base.Parse(smbiosTable);

            Vendor = smbiosTable.GetByte();
            BIOSVersion = smbiosTable.GetByte();
            BIOSStartingAddressSegment = smbiosTable.GetWord();
            BIOSReleaseDate = smbiosTable.GetByte();
            BIOSROMSize = smbiosTable.GetByte();
            // The characteristics are eight bytes; GetBit reads this array with bit 0 in its first
            // byte.
            BIOSCharacteristics = smbiosTable.GetBytes(8);
            BIOSCharacteristicsExtensionBytes = smbiosTable.GetBytes(2);
            SystemBIOSMajorRelease = smbiosTable.GetByte();
            SystemBIOSMinorRelease = smbiosTable.GetByte();
            ECFirmwareMajorRelease = smbiosTable.GetByte();
            ECFirmwareMinorRelease = smbiosTable.GetByte();
        }

        public override string ToString(byte smbiosMajorVersion, byte smbiosMinorVersion)
        {
            var sb = new StringBuilder();

            sb.Append("BIOS Information (Type 0)\r\n");

            // Structures from SMBIOS versions before 2 print only the title.
            if (smbiosMajorVersion < 2)
            {
                return sb.ToString();
            }

            sb.Append("\tHandle: " + Handle + "\r\n");
            sb.Append("\tVendor: " + GetString(Vendor) + "\r\n");
            sb.Append("\tBIOS Version: " + GetString(BIOSVersion) + "\r\n");
            sb.Append("\tBIOS Release Date: " + GetString(BIOSReleaseDate) + "\r\n");
            // The stored byte n means (n + 1) * 64 KB; for example 0x0F prints 1024K.
            sb.Append("\tBIOS ROM Size: " + (64 * (this.BIOSROMSize + 1)) + "K" + "\r\n");
            sb.Append("\tBIOS Characteristics:\r\n");
            // A set bit 3 means the characteristics are not supported, so "BIOS" is listed only
            // when that bit is clear.
            if (!GetBit(BIOSCharacteristics, 3))
            {
                sb.Append("\t\tBIOS\r\n");
            }
            if (GetBit(BIOSCharacteristics, 4))
            {
                sb.Append("\t\tISA\r\n");
            }
            if (GetBit(BIOSCharacteristics, 5))
            {
                sb.Append("\t\tMCA\r\n");
            }
            if (GetBit(BIOSCharacteristics, 6))
            {
                sb.Append("\t\tEISA\r\n");
            }
            if (GetBit(BIOSCharacteristics, 7))
            {
                sb.Append("\t\tPCI\r\n");
            }
            if (GetBit(BIOSCharacteristics, 8))
            {
                sb.Append("\t\tPC card (PCMCIA)\r\n");
            }
            if (GetBit(BIOSCharacteristics, 9))
            {
                sb.Append("\t\tPlug and Play\r\n");
            }
            if (GetBit(BIOSCharacteristics, 10))
            {
                sb.Append("\t\tAPM\r\n");
            }
            if (GetBit(BIOSCharacteristics, 11))
            {
                sb.Append("\t\tBIOS is upgradeable (flash)\r\n");
            }
            if (GetBit(BIOSCharacteristics, 12))
            {
                sb.Append("\t\tBIOS shadowing\r\n");
            }
            if (GetBit(BIOSCharacteristics, 13))
            {
                sb.Append("\t\tVL-VESA\r\n");
            }
            if (GetBit(BIOSCharacteristics, 14))
            {
                sb.Append("\t\tESCD support\r\n");
            }
            if (GetBit(BIOSCharacteristics, 15))
            {
                sb.Append("\t\tBoot from CD\r\n");
            }
            if (GetBit(BIOSCharacteristics, 16))
            {
                sb.Append("\t\tSelectable boot\r\n");
            }
            if (GetBit(BIOSCharacteristics, 17))
            {
                sb.Append("\t\tBIOS ROM is socketed\r\n");
            }
            if (GetBit(BIOSCharacteristics, 18))
            {
                sb.Append("\t\tBoot from PC card (PCMCIA)\r\n");
            }
            if (GetBit(BIOSCharacteristics, 19))
            {
                sb.Append("\t\tEDD specification\r\n");
            }
            // The extension bytes are shown only from version 2.4 on.
            if (smbiosMajorVersion == 2 && smbiosMinorVersion < 4)
            {
                return sb.ToString();
            }
            // The extension bytes are indexed by byte; byte 0 is the first byte read.
            if (GetBit(BIOSCharacteristicsExtensionBytes[0], 0))
            {
                sb.Append("\t\tACPI\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[0], 1))
            {
                sb.Append("\t\tUSB Legacy\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[0], 2))
            {
                sb.Append("\t\tAGP\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[0], 3))
            {
                sb.Append("\t\tI2O Boot\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[0], 4))
            {
                sb.Append("\t\tLS-120 SuperDisk boot\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[0], 5))
            {
                sb.Append("\t\tATAPI ZIP drive boot\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[0], 6))
            {
                sb.Append("\t\t1394 boot\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[0], 7))
            {
                sb.Append("\t\tSmart battery\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[1], 0))
            {
                sb.Append("\t\tBIOS Boot specification\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[1], 1))
            {
                sb.Append("\t\tFunction key-initiated network service boot\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[1], 2))
            {
                sb.Append("\t\tEnabled targeted content distribution\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[1], 3))
            {
                sb.Append("\t\tUEFI Specification\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[1], 4))
            {
                sb.Append("\t\tSMBIOS Table describes a virtual machine\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[1], 5))
            {
                sb.Append("\t\tManufacturing mode is supported\r\n");
            }
            if (GetBit(BIOSCharacteristicsExtensionBytes[1], 6))
            {
                sb.Append("\t\tManufacturing mode is enabled\r\n");
            }
            sb.Append("\tEmbedded Controller Firmware Major Release: " + ECFirmwareMajorRelease + "\r\n");
            sb.Append("\tEmbedded Controller Firmware Minor Release: " + ECFirmwareMinorRelease + "\r\n");

            return sb.ToString();
        }
    }
}
