using Bios.Interfaces.Smbios;

using System;
using System.Text;

namespace Bios.Smbios
{
    /// <summary>
    /// System Information (Type 1) <para/> Captures information about the system manufacturer.
    /// </summary>
    public class SmbiosStructureType1 : SmbiosStructureHeader
    {
        /// <summary>
        /// The type is fixed at 1 so that parsed structures are filed under System Information.
        /// </summary>
        public SmbiosStructureType1() : base(1)
        {
        }

        /// <summary>
        /// String number for Manufacturer's Name.
        /// </summary>
        public byte Manufacturer { get; set; }

        /// <summary>
        /// String number for Product Name.
        /// </summary>
        /// <remarks>
        /// May be <c>Fill by OEM</c> or <c>Default string</c>.
        /// </remarks>
        public byte ProductName { get; set; }

        /// <summary>
        /// String number for Version.
        /// </summary>
        /// <remarks>
        /// May be <c>Fill by OEM</c> or <c>Default string</c>.
        /// </remarks>
        public byte Version { get; set; }

        /// <summary>
        /// String number for Serial Number.
        /// </summary>
        /// <remarks>
        /// May be <c>Fill by OEM</c> or <c>Default string</c>.
        /// A string is required only if the system has a
        /// serial number. Refer to the UUID field description for
        /// more information.
        /// </remarks>
        public byte SerialNumber { get; set; }

        /// <summary>
        /// Universal Unique Identification.
        /// </summary>
        public byte[] UUID { get; set; }

        /// <summary>
        /// Wake-up Type.
        /// </summary>
        /// <remarks>Identifies the event that caused the system to power up.</remarks>
        public byte WakeUpType { get; set; }

        /// <summary>
        /// String number for SKU Number.
        /// </summary>
        /// <remarks>
        /// May be <c>Fill by OEM</c> or <c>Default string</c>.
        /// Would be used by OEMs. Value must be represented in
        /// ASCIIZ format, a typical value string could be SKU1.
        /// </remarks>
        public byte SKUNumber { get; set; }

        /// <summary>
        /// String number for Family.
        /// </summary>
        /// <remarks>
        /// May be <c>Fill by OEM</c> or <c>Default string</c>.
        /// Would be used by OEMs. Values must be represented in
        /// ASCIIZ format, and when appropriate, both fields must be
        /// filled or string will be <c>SMBIOS types does not 
        /// comply to the SMBIOS specification.</c>.
        /// A typical value string could be “Power”.
        /// </remarks>
        public byte Family { get; set; }

        /// <summary>
        /// Each read advances the table position, so the order of these calls must match the
        /// structure layout.
        /// </summary>
        public override void Parse(ISmbiosTable smbiosTable)
        {
            base.Parse(smbiosTable);

            Manufacturer = smbiosTable.GetByte();
            ProductName = smbiosTable.GetByte();
            Version = smbiosTable.GetByte();
            SerialNumber = smbiosTable.GetByte();
            // The UUID is sixteen bytes and is later passed whole to the Guid constructor.
            UUID = smbiosTable.GetBytes(16);
            WakeUpType = smbiosTable.GetByte();
            SKUNumber = smbiosTable.GetByte();
            Family = smbiosTable.GetByte();
        }

        public override string ToString(byte smbiosMajorVersion, byte smbiosMinorVersion)
        {
            var sb = new StringBuilder();

            sb.Append("System Information (Type 1)\r\n");

            if (smbiosMajorVersion < 2)
            {
                return sb.ToString();
            }

            sb.Append("\tHandle: " + Handle + "\r\n");
            sb.Append("\tManufacturer: " + GetString(Manufacturer) + "\r\n");
            sb.Append("\tProduct Name: " + GetString(ProductName) + "\r\n");
            sb.Append("\tVersion: " + GetString(Version) + "\r\n");
            sb.Append("\tSerial Number: " + GetString(SerialNumber) + "\r\n");

            // The UUID and wake-up type are printed only from version 2.1, and SKU and family only
            // from 2.4.
            if (smbiosMajorVersion == 2 && smbiosMinorVersion < 1)
            {
                return sb.ToString();
            }

            // The Guid constructor reads the first three fields little-endian, which sets the
            // printed byte order.
            sb.Append("\tUUID: " + new Guid(UUID) + "\r\n");
            sb.Append("\tWake-up Type: " + GetWakeUpType(WakeUpType) + "\r\n");

            if (smbiosMajorVersion == 2 && smbiosMinorVersion < 4)
            {
                return sb.ToString();
            }

            sb.Append("\tSKU Number: " + GetString(SKUNumber) + "\r\n");
            sb.Append("\tFamily: " + GetString(Family) + "\r\n");

            return sb.ToString();
        }

        /// <summary>
        /// Values past 8 map to "Other", the same text as value 1.
        /// </summary>
        public string GetWakeUpType(byte wakeUpType)
        {
            switch (wakeUpType)
            {
                case 0:
                    return "Reserved";
                case 1:
                    return "Other";
                case 2:
                    return "Unkown";
                case 3:
                    return "APM Timer";
                case 4:
                    return "Modem Ring";
                case 5:
                    return "LAN Remote";
                case 6:
                    return "Power Switch";
                case 7:
                    return "PCI PME#";
                case 8:
                    return "AC Power Restored";
                default:
                    return "Other";
            }
        }
    }
}
