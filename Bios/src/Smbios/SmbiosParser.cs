using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

using Bios.Interfaces.Smbios;

using SwissArmyKnife.Exceptions;

namespace Bios.Smbios
{
    /// <summary>
    /// Represents an SMBIOS parser.
    /// </summary>
    public sealed class SmbiosParser : IEnumerable<SmbiosStructureHeader>
    {
        #region
        /// <summary>
        /// Returns information about the firmware table provider.
        /// </summary>
        /// <param name="firmwareTableProviderSignature">The firware table provider.</param>
        /// <param name="firmwareTableID">identifier for the firmware table.</param>
        /// <param name="firmwareTableBufferPointer">A pointer to a buffer that receives the firmware table. If the firmware table does not exist, this parameter can be <code>IntPtr.Zero</code>.</param>
        /// <param name="bufferSize">The size of the buffer pointed to by the <code>FirmwareTableBufferPointer</code>. If this value is too small, the function returns the required buffer size, and the contents of the buffer pointed to by the <code>FirmwareTableBufferPointer</code> parameter are undefined.</param>
        /// <returns>System.UInt32.</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetSystemFirmwareTable(uint firmwareTableProviderSignature, uint firmwareTableID, IntPtr firmwareTableBufferPointer, uint bufferSize);

        /// <summary>
        /// The 'RSMB' ACPI signature.
        /// </summary>
        private const uint ACPI_SIGNATURE = ((uint)'R' << 24) | ((uint)'S' << 16) | ((uint)'M' << 8) | (uint)'B';
        #endregion

        #region Class SmbiosStructureCollection
        /// <summary>
        /// Used to store multiple <see cref="SmbiosStructureHeader"/> objects.
        /// </summary>
        private class SmbiosStructureCollection : List<SmbiosStructureHeader>, IComparable<SmbiosStructureCollection>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SmbiosParser.SmbiosStructureCollection"/> class.
            /// </summary>
            public SmbiosStructureCollection()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SmbiosParser.SmbiosStructureCollection"/> class.
            /// </summary>
            /// <param name="smbiosStructureType">The SMBIOS structure type.</param>
            public SmbiosStructureCollection(byte smbiosStructureType)
            {
                // Instances built with only a type serve as search keys for BinarySearch, which
                // compares by type alone.
                SmbiosStructureType = smbiosStructureType;
            }

            /// <summary>
            /// Gets or sets the SMBIOS structure type.
            /// </summary>
            public byte SmbiosStructureType { get; set; }

            /// <summary>
            /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
            /// </summary>
            /// <param name="other">An object to compare with this instance.</param>
            public int CompareTo(SmbiosStructureCollection other)
            {
                // A null collection sorts before every collection, following the IComparable
                // convention.
                if (other == null)
                {
                    return 1;
                }

                return SmbiosStructureType.CompareTo(other.SmbiosStructureType);
            }
        }
        #endregion

        #region Structure RawSMBIOSData
        /// <summary>
        /// Represents raw SMBIOS data.
        /// </summary>
        private struct RawSMBIOSData
        {
            /// <summary>
            /// Field order and sizes mirror the header that GetSystemFirmwareTable places before
            /// the table data: four bytes, then a 32-bit length, eight bytes in all with default
            /// layout.
            /// </summary>
            public byte Used20CallingMethod;

            public byte SMBIOSMajorVersion;

            public byte SMBIOSMinorVersion;

            public byte DmiRevision;

            public UInt32 Length;
        }
        #endregion

        #region Field
        /// <summary>
        /// Filled by ReadRawSmbiosData; the version properties read zero until Parse has run.
        /// </summary>
        private RawSMBIOSData _rawData;

        /// <summary>
        /// Kept sorted by structure type so BinarySearch can both find and insert collections; each
        /// type has at most one collection.
        /// </summary>
        private readonly List<SmbiosStructureCollection> _smbiosStructures = new List<SmbiosStructureCollection>();
        #endregion

        #region Property
        /// <summary>
        /// Gets the SMBIOS major version.
        /// </summary>
        public byte SmbiosMajorVersion => _rawData.SMBIOSMajorVersion;

        /// <summary>
        /// Gets the SMBIOS minor version.
        /// </summary>
        public byte SmbiosMinorVersion => _rawData.SMBIOSMinorVersion;
        #endregion

        #region Method
        /// <summary>
        /// Call <see cref="Parse(IEnumerable{byte}, Func{byte, SmbiosStructureHeader})"/> method.
        /// </summary>
        public void Parse() => Parse(null, null);

        /// <summary>
        /// Call <see cref="Parse(IEnumerable{byte}, Func{byte, SmbiosStructureHeader})"/> method.
        /// </summary>
        /// <param name="oemCallback">A delegate to parse OEM-specific SMBIOS structures.</param>
        public void Parse(Func<byte, SmbiosStructureHeader> oemCallback) => Parse(null, oemCallback);

        /// <summary>
        /// Parse SMBIOS.
        /// </summary>
        /// <param name="restrictedTypeCollection">Restrict the SMBIOS structure type to be parsed.</param>
        /// <param name="oemCallback">A delegate to parse OEM-specific SMBIOS structures.</param>
        public void Parse(IEnumerable<byte> restrictedTypeCollection, Func<byte, SmbiosStructureHeader> oemCallback = null)
        {
            // A null or empty restriction means every type is parsed; a non-empty one is sorted so
            // BinarySearch can test membership.
            List<byte> restrictedTypes = null;
            if (restrictedTypeCollection != null)
            {
                restrictedTypes = new List<byte>(restrictedTypeCollection);
                if (restrictedTypes.Count == 0)
                {
                    restrictedTypes = null;
                }
                else
                {
                    restrictedTypes.Sort();
                }
            }

            // Each call rereads the firmware table, so Parse can be repeated and always reflects
            // the current table.
            SmbiosTable smbiosTable = new SmbiosTable(ReadRawSmbiosData());

            SmbiosStructureCollection searchKey = new SmbiosStructureCollection();
            _smbiosStructures.Clear();
            while (!smbiosTable.Eof)
            {
                SmbiosStructureHeader structureHeader = null;

                byte smbiosStructureType = smbiosTable.GetStructureType();
                // Skipped structures still have to be walked: GetByte reads the length, and
                // GetStrings jumps past the formatted area and its string set to the next
                // structure.
                if (restrictedTypes != null && restrictedTypes.BinarySearch(smbiosStructureType) < 0)
                {
                    smbiosTable.GetStrings(smbiosTable.GetByte());
                    continue;
                }

                switch (smbiosStructureType)
                {
                    case 0:
                        structureHeader = new SmbiosStructureType0();
                        break;
                    case 1:
                        structureHeader = new SmbiosStructureType1();
                        break;
                    case 2:
                        structureHeader = new SmbiosStructureType2();
                        break;
                    default:
                        // Types above 127 are OEM-specific; they are handled only when the
                        // callback returns a header, otherwise they are skipped like unknown
                        // types.
                        if (smbiosStructureType > 127 && oemCallback != null)
                        {
                            structureHeader = oemCallback(smbiosStructureType);
                            if (structureHeader != null)
                            {
                                break;
                            }
                        }
                        smbiosTable.GetStrings(smbiosTable.GetByte());
                        continue;
                }

                try
                {
                    // The formatted area must be parsed before the strings, because the strings
                    // start at the structure start plus the Length read here.
                    structureHeader.Parse(smbiosTable);

                    // GetStrings moves the read position to the next structure, so a structure
                    // whose formatted area is longer than the fields parsed is still left behind
                    // correctly.
                    structureHeader.Strings = smbiosTable.GetStrings(structureHeader.Length);

                    // One reusable key object is retargeted to each type rather than allocating a
                    // key per structure.
                    searchKey.SmbiosStructureType = structureHeader.Type;
                    int index = _smbiosStructures.BinarySearch(searchKey);
                    if (index >= 0)
                    {
                        _smbiosStructures[index].Add(structureHeader);
                    }
                    else
                    {
                        // ~index is the insertion point from a failed BinarySearch, which keeps
                        // the list sorted by type.
                        _smbiosStructures.Insert(~index, new SmbiosStructureCollection(structureHeader.Type) { structureHeader });
                    }
                }
                catch (EndOfStreamException)
                {
                }
            }
        }

        /// <summary>
        /// Read SMBIOS data via the <see cref="GetSystemFirmwareTable"/> function.
        /// </summary>
        private byte[] ReadRawSmbiosData()
        {
            // The first call with a zero-size buffer only returns the needed size; zero means
            // failure and the last Win32 error describes it.
            uint bufferSize = GetSystemFirmwareTable(ACPI_SIGNATURE, 0, IntPtr.Zero, 0);
            if (bufferSize == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            IntPtr pBuffer = Marshal.AllocHGlobal((int)bufferSize);
            try
            {
                if (GetSystemFirmwareTable(ACPI_SIGNATURE, 0, pBuffer, bufferSize) == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // The copied length is the buffer size minus the eight-byte header; for example a
                // 4104-byte buffer yields 4096 bytes of structure data.
                _rawData = (RawSMBIOSData)Marshal.PtrToStructure(pBuffer, typeof(RawSMBIOSData));

                byte[] rawData = new byte[_rawData.Length];
                Marshal.Copy(IntPtr.Add(pBuffer, Marshal.SizeOf(typeof(RawSMBIOSData))), rawData, 0, (int)bufferSize - Marshal.SizeOf(typeof(RawSMBIOSData)));

                return rawData;
            }
            finally
            {
                // The native buffer is freed on every path, including when the second call throws.
                Marshal.FreeHGlobal(pBuffer);
            }
        }

        /// <summary>
        /// Throws when no structure of the type was parsed, including types excluded by a
        /// restriction passed to Parse.
        /// </summary>
        public IEnumerable<SmbiosStructureHeader> GetStructures(byte type)
        {
            if (TryGetStructures(type, out IEnumerable<SmbiosStructureHeader> structures))
            {
                return structures;
            }
            throw new NotFoundException("Smbios Structure Type" + type + " does not exist.");
        }

        public bool TryGetStructures(byte type, out IEnumerable<SmbiosStructureHeader> structures)
        {
            // A type-only key is enough because collections compare by type alone.
            int index = _smbiosStructures.BinarySearch(new SmbiosStructureCollection(type));
            if (index < 0)
            {
                structures = null;
                return false;
            }

            structures = _smbiosStructures[index];
            return true;
        }
        #endregion

        #region
        /// <summary>
        /// Structures come out grouped by ascending type, in table order within each type.
        /// </summary>
        public IEnumerator<SmbiosStructureHeader> GetEnumerator()
        {
            foreach (var structures in _smbiosStructures)
            {
                foreach (var structure in structures)
                {
                    yield return structure;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        #endregion
    }
}
