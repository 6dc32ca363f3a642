/*
 * Plain data holder for one text item: position, font family, size, weight, style, stretch and
 * background and foreground color names.
 */
using System.Windows;

namespace TouchDesigner.Helper
{
    public class TextWithFormat
    {
        public string text;
        public Point position;
        public string fontFamilyName;
        public double emSize;
        public string fontWeightName;
        public string fontStyleName;
        public string fontStretchName;
        public string bgColorName;
        public string fgColorName;
    }
}
