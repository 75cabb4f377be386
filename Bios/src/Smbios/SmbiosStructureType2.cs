using Bios.Interfaces.Smbios;

using System.Text;

namespace Bios.Smbios
{
    /// <summary>
    /// Baseboard (or Module) Information (Type 2) <para/> Captures baseboard Information (Module Information for SMBIOS versions earlier than 2.6).
    /// </summary>
    public class SmbiosStructureType2 : SmbiosStructureHeader
    {
        /// <summary>
        /// The type is fixed at 2 so that parsed structures are filed under Baseboard Information.
        /// </summary>
        public SmbiosStructureType2() : base(2)
        {
        }

        /// <summary>
        /// String number for Baseboard’s Manufacturer.
        /// </summary>
        public byte Manufacturer { get; set; }

        /// <summary>
        /// String number for Baseboard Product name.
        /// </summary>
        public byte Product { get; set; }

        /// <summary>
        /// String number for Baseboard Version.
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        /// String number for Baseboard Product Serial Number.
        /// </summary>
        public byte SerialNumber { get; set; }

        /// <summary>
        /// String number for Baseboard Asset Tag.
        /// </summary>
        public byte AssetTag { get; set; }

        /// <summary>
        /// Feature Flags for Baseboard.
        /// </summary>
        public byte FeatureFlags { get; set; }

        /// <summary>
        /// <c>Location in Chassis</c>。
        /// </summary>
        public byte LocationInChassis { get; set; }

        /// <summary>
        /// Chassis Handle
        /// </summary>
        public ushort ChassisHandle { get; set; }

        /// <summary>
        /// <c>Board Type</c>。
        /// </summary>
        public byte BoardType { get; set; }

        /// <summary>
        /// Number of contained object handles.
        /// </summary>
        public byte NumberOfContainedObjectHandles { get; set; }

        /// <summary>
        /// A list of handles of other structures - (for example, embedded controllers) that are physically contained by this baseboard.
        /// </summary>
        public ushort[] ContainedObjectHandles { get; set; }

        /// <summary>
        /// Each read advances the table position, so the order of these calls must match the
        /// structure layout.
        /// </summary>
        public override void Parse(ISmbiosTable smbiosTable)
        {
            base.Parse(smbiosTable);

            Manufacturer = smbiosTable.GetByte();
            Product = smbiosTable.GetByte();
            Version = smbiosTable.GetByte();
            SerialNumber = smbiosTable.GetByte();
            // Firmware may declare a length of 8, which ends the formatted area after the serial
            // number; below 0x0F the later fields are absent, and reading them would take bytes of
            // the string set.
            if (Length < 0x0F)
            {
                ContainedObjectHandles = new ushort[0];
                return;
            }
            AssetTag = smbiosTable.GetByte();
            FeatureFlags = smbiosTable.GetByte();
            LocationInChassis = smbiosTable.GetByte();
            ChassisHandle = smbiosTable.GetWord();
            BoardType = smbiosTable.GetByte();
            NumberOfContainedObjectHandles = smbiosTable.GetByte();
            // A count of zero gives an empty array; each handle takes two bytes, so a count of 3
            // reads 6 more bytes.
            ContainedObjectHandles = new ushort[NumberOfContainedObjectHandles];
            for (int i = 0; i < NumberOfContainedObjectHandles; ++i)
            {
                ContainedObjectHandles[i] = smbiosTable.GetWord();
            }
        }

        public override string ToString(byte smbiosMajorVersion, byte smbiosMinorVersion)
        {
            var sb = new StringBuilder();

            sb.Append("Baseboard Information (Type 2)\r\n");

            sb.Append("\tHandle: " + Handle + "\r\n");
            sb.Append("\tManufacturer: " + GetString(Manufacturer) + "\r\n");
            sb.Append("\tProduct: " + GetString(Product) + "\r\n");
            sb.Append("\tVersion: " + GetString(Version) + "\r\n");
            sb.Append("\tSerial Number: " + GetString(SerialNumber) + "\r\n");
            // A structure without the later fields (see Parse) prints only the fields above.
            if (Length < 0x0F)
            {
                return sb.ToString();
            }
            sb.Append("\tAsset Tag: " + GetString(AssetTag) + "\r\n");
            sb.Append("\tFeatures:\r\n");
            // The flags are printed from bit 4 down to bit 0; higher bits are not reported.
            if (GetBit(FeatureFlags, 4))
            {
                sb.Append("\t\tThe board is hot swappable\r\n");
            }
            if (GetBit(FeatureFlags, 3))
            {
                sb.Append("\t\tThe board is replaceable\r\n");
            }
            if (GetBit(FeatureFlags, 2))
            {
                sb.Append("\t\tThe board is removable\r\n");
            }
            if (GetBit(FeatureFlags, 1))
            {
                sb.Append("\t\tThe board requires at least one daughter board\r\n");
            }
            if (GetBit(FeatureFlags, 0))
            {
                sb.Append("\t\tThe board is a hosting board\r\n");
            }
            // This field is read as a string number and resolved through the string set.
            sb.Append("\tLocation in Chassis: " + GetString(LocationInChassis) + "\r\n");
            sb.Append("\tChassis Handle: " + ChassisHandle + "\r\n");
            sb.Append("\tBoard Type: " + GetBoardType(BoardType) + "\r\n");

            return sb.ToString();
        }

        /// <summary>
        /// Zero and values past 13 both map to "Other", the same text as value 2.
        /// </summary>
        public string GetBoardType(byte boardType)
        {
            switch (boardType)
            {
                case 1:
                    return "Unknown";
                case 2:
                    return "Other";
                case 3:
                    return "Server Blade";
                case 4:
                    return "Connectivity Switch";
                case 5:
                    return "System Management Module";
                case 6:
                    return "Processor Module";
                case 7:
                    return "I/O Module";
                case 8:
                    return "Memory Module";
                case 9:
                    return "Daughter Board";
                case 10:
                    return "Motherboard";
                case 11:
                    return "Processor/Memory Module";
                case 12:
                    return "Processor/IO Module";
                case 13:
                    return "Interconnect Board";
                default:
                    return "Other";
            }
        }
    }
}
