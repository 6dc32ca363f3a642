using System.Windows;
using TouchDesigner.Models;

namespace TouchDesigner.Controls.ViewModels
{
    /// <summary>
    /// One button of a link menu's bar, placed by its menu at OffsetX/OffsetY from the menu's
    /// corner and shown, like any button, with its first visible merged background image.
    /// </summary>
    public class LinkMenuSubItemControlViewModel : ButtonControlViewModel
    {
        private readonly LinkMenuControlViewModel menuVm;
        private readonly int index;
        private int offsetX;
        private int offsetY;
        private bool isShown;

        public int Index { get { return index; } }

        public int OffsetX
        {
            get { return offsetX; }
            set { SetProperty(ref offsetX, value); }
        }

        public int OffsetY
        {
            get { return offsetY; }
            set { SetProperty(ref offsetY, value); }
        }

        public bool IsShown
        {
            get { return isShown; }
            set { SetProperty(ref isShown, value); }
        }

        internal LinkMenuSubItemControlViewModel(LinkMenuControlViewModel menuVm, int index, Size containerSize, string internalImagePath)
            : base(null, containerSize, internalImagePath)
        {
            this.menuVm = menuVm;
            this.index = index;
        }

        /// <summary>
        /// Gives the sub-item its place and size on the page, from the menu's corner and button
        /// size, so the image editor crops the page background where the button stands.
        /// </summary>
        public void AdjustAbsolutePagePositionAndSize()
        {
            TouchPageItem menu = menuVm.ModelItem;
            TouchPageItem subItem = ModelItem;
            if (menu == null || subItem == null)
                return;

            subItem.DimX = menu.DimX;
            subItem.DimY = menu.DimY;
            subItem.PosX = menu.PosX + OffsetX;
            subItem.PosY = menu.PosY + OffsetY;
        }
    }
}
