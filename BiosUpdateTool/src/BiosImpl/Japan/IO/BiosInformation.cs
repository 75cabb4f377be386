using System.Runtime.InteropServices;

namespace BiosUpdateTool.BiosImpl.Japan.IO
{
    /// <summary>
    /// What the SMI driver reports of the BIOS in ROM.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct BiosInformation
    {
        /// <summary>
        /// An image of a model with CheckBootBlockVersion must not carry an older boot block.
        /// </summary>
        public byte BootBlockVersion;

        /// <summary>
        /// The startup image formats the BIOS can show: bit 0 BMP, bit 1 GIF, bit 2 JPEG.
        /// </summary>
        public byte StartupImageFormats;

        public override string ToString() => $"BootBlockVersion: {BootBlockVersion}, StartupImageFormats: {StartupImageFormats}";
    }

    /// <summary>
    /// What the SMI driver reports of the supervisor password.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct SvpInformation
    {
        public byte IsInstalled;
    }
}
