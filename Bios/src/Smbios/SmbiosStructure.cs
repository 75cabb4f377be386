using System;
using System.Collections.Generic;

namespace Bios.Smbios
{
    /// <summary>
    /// Represents an SMBIOS structure.
    /// </summary>
    public class SmbiosStructure
    {
        /// <summary>
        /// Gets or sets the text strings associated with a SMBIOS structure.
        /// </summary>
        public IList<string> Strings { get; set; }
        
        /// <summary>
        /// Returns a string referenced by this <see cref="SmbiosStructure"/> object.
        /// </summary>
        /// <param name="number">An unsigned byte that references a string associated with this <see cref="SmbiosStructure"/> object.</param>
        public string GetString(byte number)
        {
            // String numbers are one-based; zero means no string and yields an empty string.
            int num = number - 1;
            if (num >= 0)
            {
                if (Strings != null)
                {
                    // A number past the end of the string set, or a missing set, yields an empty
                    // string and no exception.
                    if (num >= Strings.Count)
                    {
                        return string.Empty;
                    }

                    return Strings[num];
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the value of the specified bit.
        /// </summary>
        /// <param name="bitmap">An unsigned byte array where <paramref name="bitOrdinal">bitOrdinal</paramref> resides.</param>
        /// <param name="bitOrdinal">An index to bit in <paramref name="bitmap">bitmap</paramref> beginning at zero.</param>
        internal bool GetBit(byte[] bitmap, int bitOrdinal)
        {
            // Bit 0 lives in the first array byte, as the table stores the field little-endian; for
            // example bit 9 of an 8-byte array is bit 1 of byte 1.
            return GetBit(bitmap[bitOrdinal / 8], bitOrdinal & 7);
        }

        /// <summary>
        /// Gets the value of the specified bit.
        /// </summary>
        /// <param name="data">An unsigned byte where <paramref name="bitOrdinal">bitOrdinal</paramref> resides.</param>
        /// <param name="bitOrdinal">An index to bit in <paramref name="data">data</paramref> beginning at zero.</param>
        internal bool GetBit(byte data, int bitOrdinal)
        {
            return ((data >> bitOrdinal) & 1) == 1;
        }

        /// <summary>
        /// Returns information of this <see cref="SmbiosStructure"/>.
        /// </summary>
        /// <param name="smbiosMajorVersion">The major version of the system's SMBIOS firmware.</param>
        /// <param name="smbiosMinorVersion">The minor version of the system's SMBIOS firmware.</param>
        public virtual string ToString(byte smbiosMajorVersion, byte smbiosMinorVersion) => string.Empty;
    }
}
