/*
 * Plain data holders for drawing: a line between two points, and a rectangle with corner radii,
 * each with a line width and color names.
 */
using System.Windows;

namespace TouchDesigner.Helper
{
    public class ItemLine
    {
        public Point p1;
        public Point p2;
        public int lineWidth;
        public string bgColorName;
    }

    public class ItemRectangle
    {
        public Rect rectangle;
        public string bgColorName;
        public string fgColorName;
        public int lineWidth;
        public double cornerRadiusX;
        public double cornerRadiusY;

    }
}
