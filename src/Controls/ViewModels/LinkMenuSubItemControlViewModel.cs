using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TouchDesigner.Helper;
using TouchDesigner.Models;

namespace TouchDesigner.Controls.ViewModels
{
    /// <summary>
    /// One button of a link menu's bar, placed by its menu at OffsetX/OffsetY from the menu's
    /// corner and shown with its first visible merged background image.
    /// </summary>
    public class LinkMenuSubItemControlViewModel : ItemViewModelBase
    {
        private readonly LinkMenuControlViewModel menuVm;
        private readonly int index;
        private int offsetX;
        private int offsetY;
        private bool isShown;
        private Brush bkBrush;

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

        public Brush BkBrush
        {
            get { return bkBrush; }
            set { SetProperty(ref bkBrush, value); }
        }

        internal LinkMenuSubItemControlViewModel(LinkMenuControlViewModel menuVm, int index, Size containerSize, string internalImagePath)
            : base(containerSize)
        {
            this.menuVm = menuVm;
            this.index = index;
            InternalImagePath = internalImagePath;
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

        internal override void PostBindEnclosedModel()
        {
            RefreshBkBrush();
        }

        internal void RefreshBkBrush()
        {
            int imageIdx = -1;
            TouchPageControlItem controlItem = ModelItem as TouchPageControlItem;
            if (controlItem == null)
                return;

            string fullFilePath = AppHelper.BuildFullFilePathWithPath(
                controlItem.GetFirstVisibleMergedInternalBkImageFile(ref imageIdx), InternalImagePath);
            if (string.IsNullOrEmpty(fullFilePath) || imageIdx < 0)
            {
                BkBrush = null;
                return;
            }
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                using (FileStream stream = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                }
                BkBrush = new ImageBrush(bitmapImage) { Stretch = Stretch.Fill };
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Can't open image file: " + e.Message);
            }
        }

        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Model_PropertyChanged(sender, e);
            if (e.PropertyName.StartsWith("InternalMerged")) RefreshBkBrush();
        }
    }
}
