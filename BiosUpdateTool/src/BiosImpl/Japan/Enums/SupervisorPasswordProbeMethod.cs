namespace BiosUpdateTool.BiosImpl.Japan.Enums
{
    /// <summary>
    /// How a model tells whether a supervisor password is set.
    /// </summary>
    public enum SupervisorPasswordProbeMethod : byte
    {
        /// <summary>
        /// The SMI driver's SVP information.
        /// </summary>
        Driver = 0,

        /// <summary>
        /// The manufacturer's WMI class.
        /// </summary>
        Wmi = 1,

        /// <summary>
        /// The pwdchk tool.
        /// </summary>
        Pwdchk = 2,
    }
}
