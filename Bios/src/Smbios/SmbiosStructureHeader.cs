using Bios.Interfaces.Smbios;

using System;

namespace Bios.Smbios
{
    /// <summary>
    /// A structure that represents the information shared in all SMBIOS tables.
    /// </summary>
    public class SmbiosStructureHeader : SmbiosStructure, IComparable<SmbiosStructureHeader>
    {
        /// <summary>
        /// The type is set here by each derived class, before any parsing.
        /// </summary>
        public SmbiosStructureHeader(byte type)
        {
            Type = type;
        }

        /// <summary>
        /// Indicates the associated SMBIOS table.
        /// </summary>
        public byte Type { get; set; }

        /// <summary>
        /// The length of the formatted area of the SMBIOS structure.
        /// </summary>
        /// <remarks>
        /// The length is limited to a maximum of 256 bytes.
        /// </remarks>
        public byte Length { get; set; }

        /// <summary>
        /// Gets or sets the structures handle.
        /// </summary>
        public ushort Handle { get; set; }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        public int CompareTo(SmbiosStructureHeader other)
        {
            // A null header sorts before every header, following the IComparable convention.
            if (other == null)
            {
                return 1;
            }

            return Type.CompareTo(other.Type);
        }

        /// <summary>
        /// Parses a SMBIOS structure table.
        /// </summary>
        /// <param name="smbiosTable">An instance of <see cref="ISmbiosTable"/> interface.</param>
        public virtual void Parse(ISmbiosTable smbiosTable)
        {
            // Reads continue after the type byte that the parser already consumed; the order must
            // match the table layout.
            Length = smbiosTable.GetByte();
            Handle = smbiosTable.GetWord();
        }
    }
}
