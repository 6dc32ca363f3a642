/*
 * Pairs a page item with a WPF Point so both can be passed as one object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    public class TouchPageItemWithPosition
    {
        public TouchPageItem item;
        public Point position;
        /// <summary>
        /// Stores both arguments as given, with no null check on item.
        /// </summary>
        public TouchPageItemWithPosition(TouchPageItem item, Point position)
        {
            this.item = item;
            this.position = position;
        }
    }
}
