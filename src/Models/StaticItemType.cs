/*
 * Kinds of static page item, each shown with fixed or localized description text.
 */
using System.ComponentModel;
using TouchDesigner.Properties;

namespace TouchDesigner.Models
{
    public enum StaticItemType
    {
        /// <summary>
        /// StaticItemNone has value 0 and shows a fixed dash string, not a localized name.
        /// </summary>
        [Description("-----")]                                          StaticItemNone,
        [TypeConverter.LocalizedDescription("Image", typeof(EnumResources))]      StaticItemImage,              
        [TypeConverter.LocalizedDescription("Line", typeof(EnumResources))]      StaticItemLine,               
        /// <summary>
        /// Border and Text take explicit values 4 and 8, while Image and Line get 1 and 2, so the
        /// values are not consecutive.
        /// </summary>
        [TypeConverter.LocalizedDescription("Rectangle", typeof(EnumResources))]      StaticItemBorder = 4,         
        [TypeConverter.LocalizedDescription("Text", typeof(EnumResources))]      StaticItemText = 8,
    }
}
