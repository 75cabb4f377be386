namespace BiosUpdateTool.Enums
{
    /// <summary>
    /// Values follow declaration order, Init 0 to Completed 15, so inserting a member shifts every
    /// later value.
    /// </summary>
    public enum BiosUpdateProgress
    {
        Init,
        RuntimeEnvChecking,
        ReadingBiosInformation,
        CheckingMachineSupport,
        FixingBiosConfig,
        CheckingFirmwareImage,
        WaitingSvp,
        SupervisorPasswordAuthentication,
        PowerStatusChecking,
        CheckingBeforeUpdatingBackup,
        CheckingBeforeUpdatingMain,
        BiosPartFlashing,
        EcFlashing,
        MtmFlashing,
        SingleCapsuleFlashing,
        Completed,
    }
}
