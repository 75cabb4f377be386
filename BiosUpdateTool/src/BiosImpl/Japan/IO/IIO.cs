/*
 * Device access contract: open a handle, use it to query BIOS, SVP and capsule-hash data or read
 * and write single CMOS bytes, then close it, turning error codes into messages.
 */
using System;

namespace BiosUpdateTool.BiosImpl.Japan.IO
{
	internal interface IIO
    {
        IntPtr OpenDevice(string deviceName);
        void CloseHandle(IntPtr hObject);
        bool ReadBiosInformation(IntPtr deviceHandle, out BiosInformation biosInformation);
        bool ReadSvpInformation(IntPtr deviceHandle, out SvpInformation svpInformation);
        bool ReadCmos(IntPtr deviceHandle, byte addr, out byte value);
        bool WriteCmos(IntPtr deviceHandle, byte addr, byte value);
        bool GenerateCapsuleHash(IntPtr deviceHandle, out uint capsuleHash);
        int GetLastError();
        string GetLastErrorMessage();
        string GetLastErrorMessage(int error);
        /// <summary>
        /// Tells whether an error code means "file not found".
        /// </summary>
        bool ERROR_FILE_NOT_FOUND(int error);
    }
}
