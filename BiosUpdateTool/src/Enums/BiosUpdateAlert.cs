namespace BiosUpdateTool.Enums
{
    /// <summary>
    /// Alerts only need acknowledging, through the argument-less IBios.NotifyOnConfirmation.
    /// </summary>
    public enum BiosUpdateAlert
    {
        NotAdminAccount,
        MachineNotSupported,
        BiosImgNotMatchSystemMachine,
        BiosImageNotSupported,
        EcImageNotSupported,
        BiosImgAndEcImgNotFound,
        BiosUpdateNotAllowed,
        NeedMemoryTraining,
        BiosRomAndFirmwareImagesAreSame,
        StartupImageInfoInBiosRomIsConfused,
    }
}
