namespace WpfExtension.Enums
{
    /// <summary>
    /// The animation played when a page replaces another.
    /// </summary>
    public enum PageTransitionType
    {
        None,
        Fade,
        Slide,
    }
}
