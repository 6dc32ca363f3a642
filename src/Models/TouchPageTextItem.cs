/*
 * Static text item that holds a text string plus font family, size, weight, style and stretch. The
 * font settings are kept as plain strings and a double, so they serialize as simple values. The
 * constructor produces visible default text in Arial 24 on top of the transparent background set
 * by TouchPageItem.
 */
using System;
using System.Xml.Serialization;
using TouchDesigner.Helper;

namespace TouchDesigner.Models
{
    [Serializable]
    public class TouchPageTextItem : TouchPageStaticItem
    {
        private string text;
        private string fontFamilyName;
        /// <summary>
        /// No range check; any double, including 0 or a negative value, is accepted.
        /// </summary>
        private double fontSize;
        private string fontWeightName;
        private string fontStyleName;
        private string fontStretchName;

        [XmlIgnore]
        public override StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemText; }
        }
        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }
        public string FontFamilyName
        {
            get { return fontFamilyName; }
            set { SetProperty(ref fontFamilyName, value); }
        }
        public double FontSize
        {
            get { return fontSize; }
            set { SetProperty(ref fontSize, value); }
        }
        public string FontWeightName
        {
            get { return fontWeightName; }
            set { SetProperty(ref fontWeightName, value); }
        }
        public string FontStyleName
        {
            get { return fontStyleName; }
            set { SetProperty(ref fontStyleName, value); }
        }
        public string FontStretchName
        {
            get { return fontStretchName; }
            set { SetProperty(ref fontStretchName, value); }
        }

        public TouchPageTextItem() : base()
        {
            FontFamilyName = "Arial";
            // Set through the FgColorName setter, which would ignore null. The base constructor
            // leaves the foreground unset, so this gives text items a color from the start.
            FgColorName = "#FFFFFFFF";
            Text = "Text";
            FontSize = 24.0;
            FontStyleName = "Normal";
            FontWeightName = "Normal";
            FontStretchName = "Normal";
        }
    }
}
