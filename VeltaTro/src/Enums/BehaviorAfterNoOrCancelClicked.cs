namespace VeltaTro.Enums
{
    /// <summary>
    /// Byte-backed, so None is 0 and is the default value.
    /// </summary>
    internal enum BehaviorAfterNoOrCancelClicked : byte
    {
        /// <summary>
        /// Do nothing and continue current page.
        /// </summary>
        None,

        /// <summary>
        /// Exit application.
        /// </summary>
        NeedExitApp,

        /// <summary>
        /// Return to the 1st page.
        /// </summary>
        NeedReturnToFirstPage,

        NeedReturnToProgressPage
    }
}
