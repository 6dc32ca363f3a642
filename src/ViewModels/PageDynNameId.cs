namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// Page numbers of the panel's built-in link targets, listed before the project's pages.
    /// </summary>
    public enum PageDynNameId : byte
    {
        SaveMark = 233,
        BlindPage = 241,
        Isyglt = 247,
        RotateDisplay = 248,
        HomePage = 252,
        ResetUniversal = 253,
        SepItem = 255,
    }

    /// <summary>
    /// How a page background image is fitted to the panel; 0 is the default of a new page.
    /// </summary>
    public enum PageBackgroundImageScaleMode
    {
        ScaleModeCrop,
        ScaleModeStretch,
    }
}
