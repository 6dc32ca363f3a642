/*
 * Choices for a page's background and orientation, plus the dimensions for each orientation.
 */
using System.ComponentModel;
using TouchDesigner.Properties;

namespace TouchDesigner.ViewModels
{
    public enum PageBgOptions
    {
        [TypeConverter.LocalizedDescription("Image", typeof(EnumResources))] BkImage,
        [TypeConverter.LocalizedDescription("Color", typeof(EnumResources))] BkColor,
    };

    public enum TouchOrientationOptions
    {
        [TypeConverter.LocalizedDescription("Horizontal", typeof(EnumResources))]       Horizontal,
        [TypeConverter.LocalizedDescription("Vertical", typeof(EnumResources))]       Vertical,
    };

    /// <summary>
    /// Width and height are stored as enum values, so casting a member to int gives its size.
    /// </summary>
    public enum TouchOrientationDim
    {
        /// <summary>
        /// Horizontal is 800 wide by 480 high, and Vertical swaps these to 480 by 800.
        /// </summary>
        HorzDimWidth=800,
        HorzDimHeight=480,
        VertDimWidth=480,
        VertDimHeight=800,
    }
}
