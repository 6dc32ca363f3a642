/*
 * Seven alignment choices, including None, for edges and middle lines.
 */
namespace TouchDesigner.ViewModels
{
    public enum AlignOptions
    {
        None,
        Left,
        Right,
        Top,
        Bottom,
        HorizonMiddle,
        VerticalMiddle,
    };
}
