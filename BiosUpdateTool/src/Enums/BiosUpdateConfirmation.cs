namespace BiosUpdateTool.Enums
{
    /// <summary>
    /// Each one needs a Yes or No passed to IBios.NotifyOnConfirmation(result).
    /// </summary>
    public enum BiosUpdateConfirmation
    {
        BiosRomIsSameAsFirmwareImageUnderFlashing,
        BiosRomIsNewerThanFirmwareImageUnderFlashing,
        CustomStartupImageFound,
        CustomStartupImageApplied,
        AcPowerAttachedAndSystemBatteryIsNotChargedEnough,
        CheckingBeforeUpdatingBackup,
        CheckingBeforeUpdatingMain,
        StartupNoneOptionShouldBeConfigured,
    }
}
