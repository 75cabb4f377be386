namespace Bios.Interfaces.Smbios
{
    /// <summary>
    /// Represents the SMBIOS table.
    /// </summary>
    public interface ISmbiosTable
    {
        /// <summary>
        /// Converts the value of the current character to an unsigned byte.
        /// </summary>
        byte GetByte();

        /// <summary>
        /// Converts the value of the current character to a byte array.
        /// </summary>
        byte[] GetBytes(int bytes);

        /// <summary>
        /// Converts the value of the current character to an unsigned 16-bit integer.
        /// </summary>
        ushort GetWord();
    }
}
