namespace ManufacturerWMI.Interfaces
{
    /// <summary>
    /// Implementations return false when the data can't be read. The out value is only meaningful
    /// when true is returned.
    /// </summary>
    public interface IManufacturerWMI
    {
        /// <summary>
        /// Read WMI state of SVP.
        /// </summary>
        /// <param name="isSvpInstalled">True if SVP is installed.</param>
        /// <returns><see langword="true"/> if WMI is supported</returns>
        bool ReadSupervisorPasswordState(out bool isSvpInstalled);

        /// <summary>
        /// Check id the platform is an Intel vPro platform.
        /// </summary>
        /// <param name="isIntelvProPlatform"></param>
        /// <returns><see langword="true"/> if WMI is supported</returns>
        bool IsIntelvProPlatform(out bool isIntelvProPlatform);
    }
}
