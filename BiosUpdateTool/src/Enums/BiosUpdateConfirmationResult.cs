namespace BiosUpdateTool.Enums
{
    /// <summary>
    /// Yes is declared first, so a default value means Yes.
    /// </summary>
    public enum BiosUpdateConfirmationResult
    {
        Yes,
        No,
    }
}
