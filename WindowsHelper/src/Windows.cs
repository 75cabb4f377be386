/*
 * Wraps Win32 and WMI calls for ending the Windows session, checking the current user's role,
 * reading the processor architecture and reading power status. Exit enables the shutdown privilege
 * on the process token, runs the caller's callback, then calls ExitWindowsEx and, in a 64-bit
 * process, NtShutdownSystem too. The other methods translate native or WMI codes into managed
 * enums, falling back to defaults for unknown values.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;

using WindowsHelper.Enums.Power;
using WindowsHelper.Enums.System;

using static Win32Native.Win32;

namespace WindowsHelper
{
    public static class Windows
    {
        /// <summary>
        /// Exit Windows. Initialize "beforeExit" delegate to close different applications before shutdown of Windows.
        /// </summary>
        /// <param name="shutdownType">Shutdown type (system logoff/shutdown/restart).</param>
        /// <param name="shutdownReason">Windows shutdown reason.</param>
        /// <param name="beforeExit">Action before shutdown.</param>
        public static void Exit(SystemShutdownType shutdownType, SystemShutdownReason shutdownReason, System.Action beforeExit = null)
        {
            // One privilege entry with attribute 0x2 (enabled); the lookup below fills in its
            // LUID.
            Win32Native.TOKEN_PRIVILEGES tokenPrivileges = new Win32Native.TOKEN_PRIVILEGES()
            {
                PrivilegeCount = 1,
                Attributes = 0x00000002
            };

            // TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY
            if (!OpenProcessToken(GetCurrentProcess(), 0x00000020 | 0x00000008, out IntPtr hToken))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            // The token handle is closed even on failure; a thrown exception means neither the
            // callback nor any exit call runs.
            try
            {
                // Short-circuit order: the LUID must be resolved before the adjust call uses it.
                if (!LookupPrivilegeValue(null, "SeShutdownPrivilege", ref tokenPrivileges.Luid) ||
                    !AdjustTokenPrivileges(hToken, false, ref tokenPrivileges, 0, IntPtr.Zero, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                CloseHandle(hToken);
            }

            // Runs only after the privilege is enabled and before Windows is asked to exit.
            beforeExit?.Invoke();

            ExitWindowsEx((uint)shutdownType, (uint)shutdownReason);

            // In a 64-bit process only, NtShutdownSystem also runs; the first set flag in the
            // order Shutdown, Reboot, PowerOff picks 0, 1 or 2, so Reboot | PowerOff gives 1, and
            // LogOff matches none.
            if (IntPtr.Size == sizeof(long))
            {
                if ((shutdownType & SystemShutdownType.Shutdown) != 0)
                    NtShutdownSystem(0);
                else if ((shutdownType & SystemShutdownType.Reboot) != 0)
                    NtShutdownSystem(1);
                else if ((shutdownType & SystemShutdownType.PowerOff) != 0)
                    NtShutdownSystem(2);
            }
        }

        /// <summary>
        /// Is current user [process] have rights?
        /// </summary>
        /// <param name="role"><see cref="WindowsBuiltInRole"/></param>
        public static bool IsInRole(WindowsBuiltInRole role)
        {
            // The identity is disposed once the role check returns.
            using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(wi).IsInRole(role);
        }

        /// <summary>
        /// Gets Windows processor architecture.
        /// </summary>
        /// <returns><see cref="Architecture"/></returns>
        public static Architecture GetProcessorArchitecture()
        {
            // The first processor with a non-null Architecture decides; null breaks to the next
            // processor, and none at all falls back to the OS architecture.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Processor"))
                using (ManagementObjectCollection processors = searcher.Get())
                    foreach (ManagementObject processor in processors)
                        using (processor)
                            foreach (PropertyData property in processor.Properties)
                                if (property.Name == "Architecture")
                                {
                                    if (property.Value == null)
                                        break;

                                    // Unboxes the WMI uint16 code; 0, 5, 9 and 12 map to X86, Arm,
                                    // X64 and Arm64, any other code returns the OS architecture.
                                    switch ((ushort)property.Value)
                                    {
                                        case 0: return Architecture.X86;
                                        case 5: return Architecture.Arm;
                                        case 9: return Architecture.X64;
                                        case 12: return Architecture.Arm64;
                                        default: return RuntimeInformation.OSArchitecture;
                                    }
                                }

            return RuntimeInformation.OSArchitecture;
        }

        /// <summary>
        /// You can use the <see cref="GetSystemPowerStatus(ref SystemPowerStatus)"/> method to determine the current status of battery (if the system is running on battery power or AC power), how much battery charge is currently available, if it is charging, etc.
        /// </summary>
        /// <param name="systemPowerStatus">A reference of <see cref="SystemPowerStatus"/> object.</param>
        public static bool GetSystemPowerStatus(ref SystemPowerStatus systemPowerStatus)
        {
            Win32Native.SYSTEM_POWER_STATUS nativePowerStatus = new Win32Native.SYSTEM_POWER_STATUS();
            // On failure returns false and leaves the caller's struct unchanged.
            if (!Win32Native.Win32.GetSystemPowerStatus(ref nativePowerStatus))
                return false;

            // Any byte other than 0 or 1, e.g. 255, becomes UnknownStatus.
            switch (nativePowerStatus.ACLineStatus)
            {
                case 0x00: systemPowerStatus.ACLineStatus = ACLineStatus.Offline; break;
                case 0x01: systemPowerStatus.ACLineStatus = ACLineStatus.Online; break;
                default: systemPowerStatus.ACLineStatus = ACLineStatus.UnknownStatus; break;
            }

            int batteryFlag = nativePowerStatus.BatteryFlag;
            switch (batteryFlag)
            {
                // 0x80 and 0xFF equal NoSystemBattery and UnknownStatus and are copied whole, not
                // decomposed.
                case 0x80:
                case 0xFF:
                    systemPowerStatus.BatteryStatus = (BatteryStatus)batteryFlag; break;
                default:
                    systemPowerStatus.BatteryStatus = 0;
                    // Only one level bit survives, High over Low over Critical, so 0x06 yields Low
                    // alone.
                    if ((batteryFlag & (int)BatteryStatus.High) != 0)
                        systemPowerStatus.BatteryStatus |= BatteryStatus.High;
                    else if ((batteryFlag & (int)BatteryStatus.Low) != 0)
                        systemPowerStatus.BatteryStatus |= BatteryStatus.Low;
                    else if ((batteryFlag & (int)BatteryStatus.Critical) != 0)
                        systemPowerStatus.BatteryStatus |= BatteryStatus.Critical;
                    // Charging is added independently, so 0x0A yields Low | Charging.
                    if ((batteryFlag & (int)BatteryStatus.Charging) != 0)
                        systemPowerStatus.BatteryStatus |= BatteryStatus.Charging;
                    break;
            }

            // Copied unchanged, with no range check.
            systemPowerStatus.BatteryLifePercent = nativePowerStatus.BatteryLifePercent;
            return true;
        }
    }
}
