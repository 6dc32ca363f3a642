/*
 * Loads a button's background image from disk into an image brush, and places an inner box where
 * that image sits. RefreshBkBrush runs when the view model raises "ModelItem" (the model was
 * bound) or when the model raises a property whose name starts with "InternalMerged", provided the
 * handlers are subscribed. It asks the model for its first visible merged background image file
 * and index and joins that file name with InternalImagePath. It then copies the position and size
 * for that index into the inner box, and loads and freezes the bitmap before publishing it through
 * BkBrush.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.Controls.ViewModels
{
    public class ButtonControlViewModel : ControlViewModel
    {
        Brush bkBrush;
        public Brush BkBrush
        {
            get { return bkBrush; }
            set { SetProperty<Brush>(ref bkBrush, value, "BkBrush"); }
        }

        /// <summary>
        /// Only the image folder is kept here, for RefreshBkBrush to join with the model's file
        /// name; the container size goes to the base constructor.
        /// </summary>
        internal ButtonControlViewModel(
                TouchPageControlItem modelItem, 
                Size                 containerSize, 
                string               internalImagePath) 
            : base(containerSize)
        {
            InternalImagePath = internalImagePath;
        }

        internal virtual void RefreshBkBrush()
        {
            string               fullFilePath    = null;
            // -1 means no image index; the refresh goes on only once the lookup has set an index
            // of 0 or more.
            int                  imageIdx        = -1;
            BitmapImage          bitmapImage     = null;
            ImageBrush           imageBrush      = null;
            TouchPageControlItem controlItem     = ModelItem as TouchPageControlItem;

            // A model that is not a TouchPageControlItem, or no model at all, leaves the brush
            // unchanged.
            if (controlItem == null) return;

            fullFilePath = AppHelper.BuildFullFilePathWithPath(
                           controlItem.GetFirstVisibleMergedInternalBkImageFile(ref imageIdx), 
                           InternalImagePath);

            if (!string.IsNullOrEmpty(fullFilePath) && imageIdx > -1)
            {
                try
                {
                    // The inner box moves before the file is opened, so it follows the new image
                    // even if loading then fails.
                    UpdateInnerBoxRectangle(controlItem, imageIdx);

                    using (FileStream stream = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        // OnLoad decodes the pixels during EndInit, so the bitmap stays valid
                        // after the using block closes the stream; Freeze makes it immutable and
                        // shareable across threads.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                    }

                    imageBrush = new ImageBrush();
                    imageBrush.Stretch = Stretch.Fill;
                    imageBrush.ImageSource = bitmapImage;

                    // Clearing first makes the binding see a change even when SetProperty would
                    // treat the new value as equal.
                    BkBrush = null;
                    BkBrush = imageBrush;
                }
                catch (Exception e)
                {
                    // On failure the previous brush is kept and only a message goes to standard
                    // error.
                    Console.Error.WriteLine("Can't open image file: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Copies the merged background image's position and size for one entry of
        /// ImageAndTextInfoList into the inner box. A null item or an out-of-range index changes
        /// nothing; with three entries, for example, index 3 returns at once.
        /// </summary>
        internal void UpdateInnerBoxRectangle(TouchPageControlItem item, int imageAndTextIndex)
        {
            //do nothing
            if (item == null || imageAndTextIndex < 0 || imageAndTextIndex >= item.ImageAndTextInfoList.Count)
                return;

            InnerBoxOffsetLeft     = item.ImageAndTextInfoList[imageAndTextIndex].MergedBkImagePosX;
            InnerBoxOffsetTop      = item.ImageAndTextInfoList[imageAndTextIndex].MergedBkImagePosY;
            InnerBoxWidth          = item.ImageAndTextInfoList[imageAndTextIndex].MergedBkImageDimX;
            InnerBoxHeight         = item.ImageAndTextInfoList[imageAndTextIndex].MergedBkImageDimY;
        }

        protected override void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.Self_PropertyChanged(sender, e);

            //model has been bound
            if (e.PropertyName.Equals("ModelItem"))
            {
                RefreshBkBrush();
            }
        }

        protected override void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.Model_PropertyChanged(sender, e);

            // Any property whose name begins with "InternalMerged" triggers a reload, whichever
            // merged value changed.
            if (e.PropertyName.StartsWith("InternalMerged")) RefreshBkBrush();
        }
    }
}
