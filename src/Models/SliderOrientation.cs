namespace TouchDesigner.Models
{
    /// <summary>
    /// Stored in the slider's Orientation byte.
    /// </summary>
    public enum SliderOrientation : byte
    {
        Horizontal,
        Vertical,
    }
}
