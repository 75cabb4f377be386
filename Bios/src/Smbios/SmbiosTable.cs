using Bios.Interfaces.Smbios;

using System;
using System.Collections.Generic;
using System.IO;

namespace Bios.Smbios
{
    /// <summary>
    /// Represents an SMBIOS table.
    /// </summary>
    internal sealed class SmbiosTable : ISmbiosTable
    {
        #region Field
        /// <summary>
        /// Raw SMBIOS data.
        /// </summary>
        private readonly byte[] _rawData;

        /// <summary>
        /// Offset of the type byte of the structure being read; string offsets are measured from
        /// here.
        /// </summary>
        private int _currentStructure;

        /// <summary>
        /// Read position in the data; GetStrings moves it to the start of the next structure.
        /// </summary>
        private int _current;
        #endregion

        #region Property
        /// <summary>
        /// Gets a value indicating whether the end of the SMBIOS table has been reached.
        /// </summary>
        public bool Eof => _current == _rawData.Length;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SmbiosTable"/> class with the specified raw SMBIOS data.
        /// </summary>
        /// <param name="rawData">Raw SMBIOS data.</param>
        public SmbiosTable(byte[] rawData)
        {
            _rawData = rawData;
        }
        #endregion

        #region Method
        /// <summary>
        /// Gets a structure type.
        /// </summary>
        public byte GetStructureType()
        {
            // Records the structure start before reading its type, so GetStrings can measure from
            // it.
            _currentStructure = _current;
            return GetByte();
        }

        /// <summary>
        /// Converts the value of the current character to an unsigned byte.
        /// </summary>
        /// <exception cref="EndOfStreamException"></exception>
        public byte GetByte()
        {
            return Convert(1, (rawData, startIndex) => rawData[startIndex]);
        }

        /// <summary>
        /// Converts the value of the current character to a byte array.
        /// </summary>
        /// <exception cref="EndOfStreamException"></exception>
        public byte[] GetBytes(int bytes)
        {
            return Convert(bytes, (rawData, startIndex) =>
            {
                byte[] result = new byte[bytes];
                Buffer.BlockCopy(rawData, startIndex, result, 0, bytes);
                return result;
            });
        }

        /// <summary>
        /// Converts the value of the current character to an unsigned 16-bit integer.
        /// </summary>
        /// <exception cref="EndOfStreamException"></exception>
        public ushort GetWord()
        {
            // Words are little-endian; for example bytes 0x34, 0x12 give 0x1234.
            return Convert(2, (data, offset) => (ushort)(data[offset] | (data[offset + 1] << 8)));
        }

        /// <summary>
        /// Converts the current position of the file input stream to a value of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of value to return.</typeparam>
        /// <param name="bytesToConvert">The length of the current character that needs to be converted.</param>
        /// <param name="convert">A delegate that realizes the conversion of the current character.</param>
        /// <exception cref="EndOfStreamException"></exception>
        private T Convert<T>(int bytesToConvert, Func<byte[], int, T> convert)
        {
            // Reading past the end throws and leaves the position unchanged.
            if (bytesToConvert > _rawData.Length - _current)
            {
                throw new EndOfStreamException();
            }
            var result = convert(_rawData, _current);
            _current += bytesToConvert;
            return result;
        }

        /// <summary>
        /// Converts the current position of the file input stream to a string.
        /// </summary>
        /// <param name="offset">If this structure has any text strings associated with it,
        /// this element will contain the first byte of the first string. <c>0x00</c> if no strings follow.
        /// If no text strings are provided for this structure, the structure’s formatted area is immediately
        /// followed by two <c>0x00</c> bytes. This element will contain the offset of the first text string, which in turn will contain
        /// the first byte of the second text string, then the second text string, and so on, until the last byte of
        /// the last text string is followed by the two <c>0x00</c> bytes terminator.
        /// </param>
        public IList<string> GetStrings(int offset)
        {
            var results = new List<string>();

            // offset is the formatted-area Length, counted from the type byte.
            int start = _currentStructure + offset;
            int end = start;
            for (; end < _rawData.Length; end++)
            {
                if (_rawData[end] == 0x00)
                {
                    // A zero right after a previous terminator ends the set. An empty set is two
                    // zeros, read as one empty string; this still keeps the position correct.
                    if (end == start && results.Count != 0)
                    {
                        ++end;
                        break;
                    }
                    else
                    {
                        // Strings are decoded as ASCII, so bytes above 0x7F decode as '?'.
                        results.Add(System.Text.Encoding.ASCII.GetString(_rawData, start, end - start));
                        start = end + 1;
                    }
                }
            }
            // If the data ends before a double zero, the position is the end of the data and Eof
            // becomes true.
            _current = end;

            return results;
        }
        #endregion
    }
}
