/*
 * Implements the device contract on Windows by sending buffered DeviceIoControl requests to a
 * handle opened with CreateFile. Each operation builds its control code from one shared device
 * type and its own function number. A caller opens the handle, passes it to each query, checks the
 * returned bool, reads the error code straight after any failure, and closes the handle when done.
 * The extern overloads differ only in buffer types, so the marshaller places results directly into
 * structs or integers.
 */
using System;
using System.Runtime.InteropServices;
using Win32Native;

namespace BiosUpdateTool.BiosImpl.Japan.IO
{
	internal class WindowsIO : IIO
    {
        /// <summary>
        /// Device type shared by every control code here. Under the standard CTL_CODE layout, the
        /// read-CMOS code is (0x8110 &lt;&lt; 16) | (0x03 &lt;&lt; 2) = 0x8110000C.
        /// </summary>
        private const ushort IOCTL_DEVICE_SMIIF = 0x8110;
        private const ushort IOCTL_FUNC_READ_CMOS = 0x03;
        private const ushort IOCTL_FUNC_WRITE_CMOS = 0x04;
        private const ushort IOCTL_FUNC_READ_BIOS_INFORMATION = 0x10;
        private const ushort IOCTL_FUNC_SECURITY_SVP_INSTALLED = 0x20;
        private const ushort IOCTL_FUNC_SECURITY_GENERATE_CAPSULE_HASH = 0x23;

        /// <summary>
        /// SetLastError = true keeps the failure code so GetLastError can read it afterwards; this
        /// overload writes the reply straight into a BiosInformation.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            out BiosInformation lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
        );

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            out SvpInformation lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
        );

        /// <summary>
        /// One byte in and one byte out, used for CMOS reads.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            ref byte lpInBuffer,
            uint nInBufferSize,
            out byte lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
        );

        /// <summary>
        /// Input of two bytes and no output buffer, used for CMOS writes.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            ref ushort lpInBuffer,
            uint nInBufferSize,
            IntPtr lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
        );

        /// <summary>
        /// Four-byte output with no input, used for the capsule hash.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            out uint lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
        );

        public IntPtr OpenDevice(string deviceName)
        {
            // Share mode 0 makes the handle exclusive while it is held. On failure CreateFile
            // returns INVALID_HANDLE_VALUE, so callers must check the result.
            return Win32.CreateFile(deviceName, Win32.GENERIC_READ | Win32.GENERIC_WRITE, 0, IntPtr.Zero, Win32.OPEN_EXISTING, Win32.FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
        }

        public void CloseHandle(IntPtr hObject)
        {
            Win32.CloseHandle(hObject);
        }

        public bool ReadBiosInformation(IntPtr deviceHandle, out BiosInformation biosInformation)
        {
            // No input is sent. The output size is the marshalled size of the struct, and the
            // count of returned bytes is discarded.
            return DeviceIoControl(deviceHandle, Win32.CTL_CODE(IOCTL_DEVICE_SMIIF, IOCTL_FUNC_READ_BIOS_INFORMATION, Win32.METHOD_BUFFERED, Win32.FILE_ANY_ACCESS), IntPtr.Zero, 0, out biosInformation, (uint)Marshal.SizeOf(typeof(BiosInformation)), out _, IntPtr.Zero);
        }

        public bool ReadSvpInformation(IntPtr deviceHandle, out SvpInformation svpInformation)
        {
            return DeviceIoControl(deviceHandle, Win32.CTL_CODE(IOCTL_DEVICE_SMIIF, IOCTL_FUNC_SECURITY_SVP_INSTALLED, Win32.METHOD_BUFFERED, Win32.FILE_ANY_ACCESS), IntPtr.Zero, 0, out svpInformation, (uint)Marshal.SizeOf(typeof(SvpInformation)), out _, IntPtr.Zero);
        }

        public bool ReadCmos(IntPtr deviceHandle, byte addr, out byte value)
        {
            // The address travels as the single input byte, and the CMOS value comes back in the
            // single output byte.
            return DeviceIoControl(deviceHandle, Win32.CTL_CODE(IOCTL_DEVICE_SMIIF, IOCTL_FUNC_READ_CMOS, Win32.METHOD_BUFFERED, Win32.FILE_ANY_ACCESS), ref addr, 1, out value, 1, out _, IntPtr.Zero);
        }

        public bool WriteCmos(IntPtr deviceHandle, byte addr, byte value)
        {

            // Packs both bytes into one ushort. Because BitConverter uses machine byte order, the
            // bytes in memory stay in the order addr, value. For example, addr 0x10 and value 0x5A
            // are sent as 10 5A.
            ushort cmos = BitConverter.ToUInt16(new byte[] { addr, value }, 0);
            return DeviceIoControl(deviceHandle, Win32.CTL_CODE(IOCTL_DEVICE_SMIIF, IOCTL_FUNC_WRITE_CMOS, Win32.METHOD_BUFFERED, Win32.FILE_ANY_ACCESS), ref cmos, 2, IntPtr.Zero, 0, out _, IntPtr.Zero);
        }

        public bool GenerateCapsuleHash(IntPtr deviceHandle, out uint capsuleHash)
        {
            // The hash fills exactly sizeof(uint), four bytes.
            return DeviceIoControl(deviceHandle, Win32.CTL_CODE(IOCTL_DEVICE_SMIIF, IOCTL_FUNC_SECURITY_GENERATE_CAPSULE_HASH, Win32.METHOD_BUFFERED, Win32.FILE_ANY_ACCESS), IntPtr.Zero, 0, out capsuleHash, sizeof(uint), out _, IntPtr.Zero);
        }

        public int GetLastError()
        {
            // Call this immediately after a failed call, before any other interop call overwrites
            // the code.
            return Marshal.GetLastWin32Error();
        }

        public string GetLastErrorMessage()
        {
            return Win32Error.ToString();
        }

        public string GetLastErrorMessage(int error)
        {
            return Win32Error.ToString(error);
        }

        public bool ERROR_FILE_NOT_FOUND(int error)
        {
            // CreateFile reports this code when the named device does not exist.
            return error == (int)Win32Error.ERROR_FILE_NOT_FOUND;
        }
    }
}
