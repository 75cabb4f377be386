namespace BiosUpdateTool.Enums
{
    /// <summary>
    /// Acknowledged through the argument-less IBios.NotifyOnConfirmation.
    /// </summary>
    public enum BiosUpdateInformation
    {
        FirmwareInSystemUnderFlashingIsSameAsBiosInRomImage,
    }
}
