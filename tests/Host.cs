/*
 * Gives each test its own temporary folder and publishes it through the VELTATRO_HOST_DIR
 * environment variable, so the code under test reads its machine state from files the test writes
 * there. A test opens a Host in a using block and writes inputs with Write, ExitCodes or Smbios.
 * It then runs the code and reads outputs such as calls.log back with Lines. Smbios builds
 * smbios.bin from byte arrays made by Structure and its Type0, Type1 and Type2 helpers. Dispose
 * clears the variable and deletes the folder, so no state carries over to the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A fresh folder of the host stand-ins' state (stubs/), named by VELTATRO_HOST_DIR.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's folder apart; "N" gives 32 hex digits without
        /// dashes.
        /// </summary>
        public string Directory { get; } = Path.Combine(Path.GetTempPath(), "veltatro-" + Guid.NewGuid().ToString("N"));

        public Host()
        {
            // The folder must exist before the variable points at it, since Write does not create
            // folders.
            System.IO.Directory.CreateDirectory(Directory);
            Environment.SetEnvironmentVariable("VELTATRO_HOST_DIR", Directory);
        }

        /// <summary>
        /// The test output folder, where shipped profiles are copied beside the binaries.
        /// </summary>
        public static string ProgramDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public string PathOf(string name) => Path.Combine(Directory, name);

        public void Write(string name, string text) => File.WriteAllText(PathOf(name), text);

        public void Write(string name, byte[] data) => File.WriteAllBytes(PathOf(name), data);

        /// <summary>
        /// A file the code never wrote reads as no lines instead of throwing, so tests can assert
        /// on an empty log.
        /// </summary>
        public string[] Lines(string name) => File.Exists(PathOf(name)) ? File.ReadAllLines(PathOf(name)) : new string[0];

        /// <summary>
        /// The tools' exit codes: "name arguments" or "name", then the code.
        /// </summary>
        public void ExitCodes(params string[] calls) => Write("exitcodes", string.Concat(calls.Select(c => c.Substring(0, c.LastIndexOf(' ')) + "\t" + c.Substring(c.LastIndexOf(' ') + 1) + "\n")));

        /// <summary>
        /// The SMBIOS table of the machine: the given structures, then the end-of-table structure.
        /// </summary>
        public void Smbios(params byte[][] structures)
        {
            // The end-of-table structure (type 127, handle 0xFFFF) is always appended, so callers
            // pass only the structures they want.
            var table = structures.SelectMany(s => s).Concat(Structure(127, 0xFFFF, new byte[0])).ToArray();
            Write("smbios.bin", table);
        }

        public static byte[] Structure(byte type, ushort handle, byte[] formatted, params string[] strings)
        {
            // The length byte counts the 4 header bytes plus the formatted area but not the
            // strings, and the handle is stored low byte first.
            var bytes = new List<byte> { type, (byte)(4 + formatted.Length), (byte)handle, (byte)(handle >> 8) };
            bytes.AddRange(formatted);
            foreach (var s in strings)
            {
                bytes.AddRange(Encoding.ASCII.GetBytes(s));
                bytes.Add(0);
            }
            // A structure with no strings still needs a double zero terminator: Structure(127,
            // 0xFFFF, empty) gives {127, 4, 0xFF, 0xFF, 0, 0}.
            if (strings.Length == 0)
            {
                bytes.Add(0);
            }
            // The final zero ends the string set after the last string's own terminator.
            bytes.Add(0);
            return bytes.ToArray();
        }

        /// <summary>
        /// BIOS Information: vendor, version, date, BIOS release and EC release.
        /// </summary>
        public static byte[] Type0(byte biosMajor, byte biosMinor, byte ecMajor, byte ecMinor) =>
            Structure(0, 0, new byte[] { 1, 2, 0x00, 0xE8, 3, 0x0F, 0x80, 0x08, 0, 0, 0, 0, 0, 0, 0x01, 0x08, biosMajor, biosMinor, ecMajor, ecMinor },
                "Evritra", "N32ET75W (1.33)", "04/01/2026");

        /// <summary>
        /// System Information with a product name and a version.
        /// </summary>
        public static byte[] Type1(string productName, string version) =>
            Structure(1, 1, new byte[] { 1, 2, 3, 4, 0x33, 0x22, 0x11, 0x00, 0x55, 0x44, 0x77, 0x66, 8, 9, 10, 11, 12, 13, 14, 15, 6, 5, 6 },
                "Evritra", productName, version, "PF12345", "SKU1", "Family");

        public static byte[] Type2() =>
            Structure(2, 2, new byte[] { 1, 2, 3, 4, 5, 0x09, 6, 0x03, 0x00, 10, 0 }, "Evritra", "Board", "1.0", "L1X", "Asset", "Bottom");

        /// <summary>
        /// Shared by several tests as a ready-made machine.
        /// </summary>
        public static readonly byte[] Machine0 = Type0(1, 33, 1, 6);
        public static readonly byte[] Machine1 = Type1("20XWCTO1WW", "ThinkPad X1 Carbon");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VELTATRO_HOST_DIR", null);
            System.IO.Directory.Delete(Directory, true);
        }
    }
}
