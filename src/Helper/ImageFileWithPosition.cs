/*
 * Pairs an image file path string with a WPF Point position.
 */
using System.Windows;

namespace TouchDesigner.Helper
{
    public class ImageFileWithPosition
    {
        public string file;
        public Point position;
    }
}
