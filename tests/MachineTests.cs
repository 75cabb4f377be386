/*
 * Checks how the machine-reading code behaves on the per-test host folder. The SMBIOS parser is
 * checked on a table built by Host: which structures it keeps, how it prints them by SMBIOS
 * version, and how it fails without a table. The brand profile is shown accepting or refusing a
 * machine by its System Information version string. The Windows wrapper is checked on power-status
 * mapping from the power file, and on the order of shutdown calls recorded in calls.log.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Bios.Phoenix;
using Bios.Smbios;
using SwissArmyKnife.Exceptions;
using WindowsHelper;
using WindowsHelper.Enums.Power;
using WindowsHelper.Enums.System;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reading the machine on the host stand-ins: SMBIOS, brand, power, shutdown.
    /// </summary>
    public class MachineTests
    {
        /// <summary>
        /// Used as the parser's factory for OEM types: returning a header keeps a structure of that
        /// type, returning null drops it.
        /// </summary>
        private static SmbiosStructureHeader Oem(byte type) => new SmbiosStructureHeader(type);

        [Fact]
        public void ParserReadsStructuresAndPrintsThem()
        {
            using (var host = new Host())
            {
                // The assertions expect "2 4" to read as major 2, minor 4.
                host.Write("smbios_version", "2 4");
                // The second type-2 structure has only three strings, and the last assertion
                // expects its missing serial number to print as empty. Type 0x86 gets no factory
                // object, so it is absent from the result.
                host.Smbios(Host.Machine0, Host.Machine1, Host.Type2(), Host.Structure(2, 3, new byte[] { 1, 2, 3, 0 }, "Evritra", "Board", "1.0"), Host.Structure(0x85, 7, new byte[] { 1, 2 }), Host.Structure(0x86, 8, new byte[0]));

                var parser = new SmbiosParser();
                parser.Parse(type => type == 0x85 ? Oem(type) : null);

                Assert.Equal(2, parser.SmbiosMajorVersion);
                Assert.Equal(4, parser.SmbiosMinorVersion);
                // The expected order follows the table. Type 0x86 and the end-of-table structure
                // are not listed.
                Assert.Equal(new byte[] { 0, 1, 2, 2, 0x85 }, parser.Select(s => s.Type).ToArray());
                Assert.Equal((ushort)7, parser.GetStructures(0x85).Single().Handle);
                Assert.False(parser.TryGetStructures(0x86, out _));

                var bios = parser.GetStructures(0).Single().ToString(2, 4);
                Assert.Contains("\tBIOS Version: N32ET75W (1.33)\r\n", bios);
                Assert.Contains("\tBIOS ROM Size: 1024K\r\n", bios);
                Assert.Contains("\t\tPCI\r\n", bios);
                Assert.Contains("\t\tBIOS is upgradeable (flash)\r\n", bios);
                Assert.Contains("\t\tUEFI Specification\r\n", bios);
                var system = parser.GetStructures(1).Single();
                Assert.Contains("\tProduct Name: 20XWCTO1WW\r\n", system.ToString(2, 4));
                Assert.Contains("\tUUID: 00112233-4455-6677-0809-0a0b0c0d0e0f\r\n", system.ToString(2, 4));
                Assert.Contains("\tFamily: Family\r\n", system.ToString(2, 4));
                // With version 2.0 the UUID line is left out, while version 2.4 prints it.
                Assert.DoesNotContain("UUID", system.ToString(2, 0));
                var board = parser.GetStructures(2).First().ToString(2, 4);
                Assert.Contains("\tLocation in Chassis: Bottom\r\n", board);
                Assert.Contains("\t\tThe board is replaceable\r\n\t\tThe board is a hosting board\r\n", board);
                Assert.Contains("\tBoard Type: Motherboard\r\n", board);
                Assert.EndsWith("\tVersion: 1.0\r\n\tSerial Number: \r\n", parser.GetStructures(2).Last().ToString(2, 4));

                // A second Parse replaces the earlier structures; with {1} the assertions expect
                // only the type-1 structure to remain.
                parser.Parse(new byte[] { 1 });
                Assert.Equal(new byte[] { 1 }, parser.Select(s => s.Type).ToArray());
                // GetStructures throws for a type not held, whereas TryGetStructures reports
                // false.
                Assert.Throws<NotFoundException>(() => parser.GetStructures(0));
            }
        }

        [Fact]
        public void ParserFailsWithoutFirmwareTable()
        {
            using (new Host())
            {
                // With no smbios.bin in the host folder the parser throws a Win32Exception.
                Assert.Throws<Win32Exception>(() => new SmbiosParser().Parse());
            }
        }

        [Fact]
        public void ShippedBrandProfileDetectsTheBrandOrRefusesTheMachine()
        {
            string profile = System.IO.Path.Combine(Host.ProgramDirectory, "Rfs", "Profiles", "PhoenixBiosBrand.xml");
            using (var host = new Host())
            {
                host.Smbios(Host.Machine0, Host.Machine1);
                var brand = new PhoenixBiosRuntimeInformation(profile);
                // Check is called explicitly here, but the constructor alone already refuses an
                // unknown machine below.
                brand.Check();
                Assert.Equal("ThinkPad", brand.BrandName);
                Assert.Equal("Japan", brand.DeveloperNation);
                Assert.True(brand.HasBuiltInBattery);

                // Only the version string changes, which is enough for the constructor to throw
                // NotSupportedException.
                host.Smbios(Host.Machine0, Host.Type1("20XWCTO1WW", "Other Notebook"));
                Assert.Throws<NotSupportedException>(() => new PhoenixBiosRuntimeInformation(profile));
            }
        }

        /// <summary>
        /// The power file holds the AC line flag, the battery flag and the percentage. For example,
        /// 10 maps to Low combined with Charging, 128 to NoSystemBattery and 255 to UnknownStatus.
        /// </summary>
        [Theory]
        [InlineData("1 10 87", ACLineStatus.Online, BatteryStatus.Low | BatteryStatus.Charging, 87)]
        [InlineData("0 5 3", ACLineStatus.Offline, BatteryStatus.High, 3)]
        [InlineData("255 128 255", ACLineStatus.UnknownStatus, BatteryStatus.NoSystemBattery, 255)]
        public void PowerStatusIsMapped(string power, ACLineStatus acLine, BatteryStatus battery, byte percent)
        {
            using (var host = new Host())
            {
                host.Write("power", power);
                var status = new SystemPowerStatus();
                Assert.True(Windows.GetSystemPowerStatus(ref status));
                Assert.Equal(acLine, status.ACLineStatus);
                Assert.Equal(battery, status.BatteryStatus);
                Assert.Equal(percent, status.BatteryLifePercent);
            }
        }

        [Fact]
        public void PowerStatusFailureLeavesTheStatus()
        {
            using (new Host())
            {
                var status = new SystemPowerStatus { BatteryLifePercent = 42 };
                // With no power file the call fails and the status passed by ref keeps its earlier
                // value of 42.
                Assert.False(Windows.GetSystemPowerStatus(ref status));
                Assert.Equal(42, status.BatteryLifePercent);
            }
        }

        [Fact]
        public void ExitEnablesTheShutdownPrivilegeThenRestarts()
        {
            using (var host = new Host())
            {
                bool closed = false;
                // The callback runs before the call returns, so closed can be asserted right
                // after.
                Windows.Exit(SystemShutdownType.Reboot, SystemShutdownReason.MinorUpgrade, () => closed = true);

                Assert.True(closed);
                // The privilege is enabled on the process token before ExitWindowsEx is called,
                // and NtShutdownSystem follows last.
                Assert.Equal(new[] { "OpenProcessToken 0x28", "AdjustTokenPrivileges 19 2", "ExitWindowsEx 2 3", "NtShutdownSystem 1" }, host.Lines("calls.log"));
            }
        }
    }
}
