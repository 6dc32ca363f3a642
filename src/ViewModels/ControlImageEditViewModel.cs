/*
 * Keeps the editor state for one control's background image: the image paths, the stored image
 * offsets, the brush that previews the image, and a cropped piece of the page around the control.
 * The owner sets ModelItem, PrjVm, ControlImageAndTextInfo and the paths, then calls PostInit once
 * to subscribe to model changes and work out the crop rectangle and the control's offset inside
 * it. The instance listens to its own PropertyChanged. A change of ModelItem rebuilds BkBrush, and
 * a user-set UserBgImageFilePath copies the file into the project or clears the image relations.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels
{
    internal class ControlImageEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the page size (TouchSize) used for clamping in PostInit and regenerates the
        /// control's background images after a path change.
        /// </summary>
        private ProjectViewModel prjVm;
        /// <summary>
        /// The parent widget page this item is placed on
        /// </summary>
        private PageContainer currentPage;
        public ProjectViewModel PrjVm
        {
            get { return prjVm; }
            set { prjVm = value; }
        }
        TouchPageControlItem modelItem;
        public TouchPageControlItem ModelItem
        {
            get { return modelItem; }
            set { SetProperty(ref modelItem, value); }
        }

        /// <summary>
        /// Path to the temporary reduced size image of the current user background image, stored in the internal Image directory
        /// </summary>
        private String internalImagePath;
        public String InternalImagePath
        {
            get { return internalImagePath; }
            set { SetProperty(ref internalImagePath, value); }
        }

        /// <summary>
        /// Path of the user background image indepent of beeing in the project or in a temp directory
        /// </summary>
        private String lastExternalImagePath;
        public String LastExternalImagePath
        {
            get { return lastExternalImagePath; }
            set { SetProperty(ref lastExternalImagePath, value); }
        }

        private Stretch pageBgImageStretchMode;
        public Stretch PageBgImageStretchMode
        {
            get { return pageBgImageStretchMode; }
            set { SetProperty(ref pageBgImageStretchMode, value); }
        }

        private Int32Rect  pageBgCropRect;
        public Int32Rect PageBgCropRect
        {
            get { return pageBgCropRect; }
            set { SetProperty(ref pageBgCropRect, value); }
        }

        /// <summary>
        /// Index of the edited image/text entry, passed unchanged to RecreateControlItemBgImages.
        /// </summary>
        int controlImageAndTextInfoIdx;
        public int ControlImageAndTextInfoIdx
        {
            get { return controlImageAndTextInfoIdx; }
            set { SetProperty(ref controlImageAndTextInfoIdx, value); }
        }

        private ControlImageAndTextInfo controlImageAndTextInfo;
        public ControlImageAndTextInfo ControlImageAndTextInfo
        {
            get { return controlImageAndTextInfo; }
            set {
                SetProperty(ref controlImageAndTextInfo, value);
                // avoid flag removal and writing status __changed__
                initialSelItemLoad = true;
                // BkImageFile is read from the new value; a null value clears the path.
                UserBgImageFilePath = ControlImageAndTextInfo != null ? ControlImageAndTextInfo.BkImageFile : null;
                initialSelItemLoad = false;
            }
        }

        private String userBgImageFilePath;
        public String UserBgImageFilePath
        {
            get { return userBgImageFilePath; }
            set { SetProperty(ref userBgImageFilePath, value); }
        }
        /// <summary>
        /// The project dir
        /// </summary>
        private String resourcePath;
        /// <summary>
        /// Plain setter without change notification; UpdateUserBgImageFilePath does nothing while
        /// this is null or empty.
        /// </summary>
        public String ResourcePath
        {
            get { return resourcePath; }
            set { resourcePath = value; }
        }

        private int bkImagePosX;
        public int BkImagePosX
        {
            get { return bkImagePosX; }
            set { SetProperty(ref bkImagePosX, value); }
        }

        private int bkImagePosY;
        public int BkImagePosY
        {
            get { return bkImagePosY; }
            set { SetProperty(ref bkImagePosY, value); }
        }

        /// <summary>
        /// The final BkBrush of the widget to display final size and colors
        /// </summary>
        private Brush bkBrush;
        public Brush BkBrush
        {
            get { return bkBrush; }
            set { SetProperty(ref bkBrush, value); }
        }



        public PageContainer CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                SetProperty(ref currentPage, value);
            }
        }

        private int pageSectionWidth;
        public int PageSectionWidth
        {
            get { return pageSectionWidth; }
            set { SetProperty(ref pageSectionWidth, value); }
        }

        private int pageSectionHeight;
        public int PageSectionHeight
        {
            get { return pageSectionHeight; }
            set { SetProperty(ref pageSectionHeight, value); }
        }

        private int centeredControlPosX;
        public int CenteredControlPosX
        {
            get { return centeredControlPosX; }
            set { SetProperty(ref centeredControlPosX, value); }
        }

        private int centeredControlPosY;
        public int CenteredControlPosY
        {
            get { return centeredControlPosY; }
            set { SetProperty(ref centeredControlPosY, value); }
        }

        int borderWith;
        public int BorderWith
        {
            get { return borderWith; }
            set { SetProperty(ref borderWith, value); }
        }

        int borderHeight;
        public int BorderHeight
        {
            get { return borderHeight; }
            set { SetProperty(ref borderHeight, value); }
        }
        /// <summary>
        /// Fixed at 1 in PostInit, so each border dimension is the control size plus 2, e.g. DimX
        /// 100 gives BorderWith 102.
        /// </summary>
        private int borderThickness;


        /// <summary>
        /// True only inside the ControlImageAndTextInfo setter, marking path changes that come from
        /// loading rather than from the user.
        /// </summary>
        bool initialSelItemLoad;
        public ControlImageEditViewModel()
        {
            // Self-subscription; Self_PropertyChanged ignores events from other senders.
            PropertyChanged += Self_PropertyChanged;

        }

        /// <summary>
        /// Copies the stored image offsets from the model entry into the view model; does nothing
        /// when there is no entry.
        /// </summary>
        private void LoadVMVars()
        {
            if (ControlImageAndTextInfo != null)
            {
                BkImagePosX = ControlImageAndTextInfo.BkImagePosX;
                BkImagePosY = ControlImageAndTextInfo.BkImagePosY;
            }
        }

        /// <summary>
        /// Requires ControlImageAndTextInfo, ModelItem and PrjVm to be set first, since all three
        /// are dereferenced.
        /// </summary>
        public void PostInit()
        {
            ControlImageAndTextInfo.PropertyChanged += Model_PropertyChanged;
            LoadVMVars();
            borderThickness = 1;
            BorderWith = ModelItem.DimX + (borderThickness*2);
            BorderHeight = ModelItem.DimY + (borderThickness*2);

            PageBgImageStretchMode = Stretch.Fill;
            int x, y, x2, y2;
            int moveX = 0;
            int moveY = 0;
            bool leftOver = false;
            bool topOver = false;
            bool rightOver = false;
            bool bottomOver = false;
            // Default section: a 25 px margin on each side of the control, so its width is DimX +
            // 50.
            x = modelItem.PosX - 25;
            x2 = 50 + modelItem.DimX;
            // Left edge clipped: the section starts at 0 and keeps the full 25 px margin only on
            // the right. For PosX 10, DimX 100: moveX 10, width 135, control drawn at x 10.
            if (x < 0)
            {
                moveX = modelItem.PosX;
                x2 = modelItem.DimX + 25 + moveX;
                x = 0;
                leftOver = true;
            }
            else if (modelItem.PosX + modelItem.DimX + 25 > prjVm.TouchSize.Width)
            {
                // Right edge clipped: moveX is the free space right of the control. For page width
                // 800, PosX 700, DimX 90: moveX 10, width 125, x 675, so the control sits 25 px
                // from the section's left edge.
                moveX = Convert.ToInt32(prjVm.TouchSize.Width - (modelItem.PosX + modelItem.DimX));
                x2 = modelItem.DimX + 25 + moveX;
                x = Convert.ToInt32(prjVm.TouchSize.Width) - x2;
                rightOver = true;
            }
            // Same clamping as the horizontal case, using PosY, DimY and the page height.
            y = modelItem.PosY - 25;
            y2 = 50 + modelItem.DimY;
            if (y < 0)
            {
                moveY = modelItem.PosY;
                y2 = modelItem.DimY + 25 + moveY;
                y = 0;
                topOver = true;
            }
            else if (modelItem.PosY + modelItem.DimY + 25 > prjVm.TouchSize.Height)
            {
                moveY = Convert.ToInt32(prjVm.TouchSize.Height - (modelItem.PosY + modelItem.DimY));
                y2 = modelItem.DimY + 25 + moveY;
                y = Convert.ToInt32(prjVm.TouchSize.Height) - y2;
                bottomOver = true;
            }

            // Int32Rect takes x, y, width, height, so x2 and y2 are sizes, not right and bottom
            // coordinates.
            PageBgCropRect = new Int32Rect(x, y, x2, y2);
            PageSectionWidth = PageBgCropRect.Width;
            PageSectionHeight = PageBgCropRect.Height;

            // The control's offset inside the section is its distance from the section's left
            // edge. Without clipping it is centered: width 150, DimX 100 gives 25, with halves
            // rounded to the nearest integer.
            if (leftOver)
            {
                CenteredControlPosX = moveX;
            }
            else if (rightOver)
            {
                CenteredControlPosX = 25;
            }
            else
            {
                CenteredControlPosX = Convert.ToInt32((PageSectionWidth - ModelItem.DimX) / 2d);
            }
            if (topOver)
            {
                CenteredControlPosY = moveY;
            }
            else if (bottomOver)
            {
                CenteredControlPosY = 25;
            }
            else
            {
                CenteredControlPosY = Convert.ToInt32((PageSectionHeight - ModelItem.DimY) / 2d);
            }



        }

        /// <summary>
        /// Builds BkBrush from the internal reduced image file. When the path is empty, or loading
        /// fails, the previous brush stays in place.
        /// </summary>
        internal void RefreshBkBrush()
        {
            string imagePath = null;
            BitmapImage bitmapImage = null;

            imagePath = AppHelper.BuildFullFilePathWithPath(ControlImageAndTextInfo.InternalBkImageFile, InternalImagePath);
            if (!String.IsNullOrEmpty(imagePath))
            {
                try
                {
                    using (var filestream = new System.IO.FileStream(imagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        // OnLoad reads the whole image during EndInit, so the file stream can be
                        // closed by the using block without losing the pixels.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = filestream;
                        bitmapImage.EndInit();
                        // Freezing makes the bitmap read-only and usable from threads other than
                        // the one that created it.
                        bitmapImage.Freeze();

                    }

                    ImageBrush imageBrush = new ImageBrush() { Stretch = Stretch.Fill, ImageSource = bitmapImage };
                    BkBrush = imageBrush;
                }
                catch (Exception ex)
                {
                    // Errors are only logged to stderr; callers are not told that the brush was
                    // not updated.
                    Console.Error.WriteLine("Can't open image file: " + ex.Message);
                }

            }
        }

        /// <summary>
        /// Reacts to a user-chosen background path. A path with a directory part is copied into the
        /// project, and an empty path removes every image relation of the entry.
        /// </summary>
        internal void UpdateUserBgImageFilePath()
        {
            if (ControlImageAndTextInfo == null || String.IsNullOrEmpty(ResourcePath))
            {
                return;
            }
            if (!String.IsNullOrEmpty(UserBgImageFilePath))
            {
                // A bare file name has no directory part and is treated as already in the project,
                // so nothing is copied.
                String bkImageFileName = Path.GetFileName(UserBgImageFilePath);
                String bkImageFilePath = Path.GetDirectoryName(UserBgImageFilePath);
                if (!String.IsNullOrEmpty(bkImageFilePath))
                {
                    // Source file not in project file but temp file, we need to copy it
                    String results = AppHelper.CopyExternalImageFileToProject(UserBgImageFilePath, ResourcePath);
                    if (!String.IsNullOrEmpty(results))
                    {
                        // Only the file name is stored in the model, with the project's resource
                        // directory as its base.
                        ControlImageAndTextInfo.BkImageFile = bkImageFileName;
                        prjVm.RecreateControlItemBgImages(ModelItem, controlImageAndTextInfoIdx, false, true);
                        // Reassigning the bare name raises PropertyChanged again, but the second
                        // pass finds no directory part and returns without copying.
                        UserBgImageFilePath = ControlImageAndTextInfo.BkImageFile;
                        LoadVMVars();
                    }

                }
            }
            else
            {
                // Clearing also regenerates the control's images so the removed background
                // disappears.
                ControlImageAndTextInfo.ClearAllBkImageRelations();
                prjVm.RecreateControlItemBgImages(ModelItem, controlImageAndTextInfoIdx, false, true);
            }

        }


        public void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;

            // Events from other objects that share this handler are ignored.
            if (sender != this)
            {
                return;
            }

            if (e.PropertyName.Equals("ModelItem"))
            {
                RefreshBkBrush();
            }
            if (propName.Equals("UserBgImageFilePath"))
            {
                // Skips path changes raised by the ControlImageAndTextInfo setter while it loads
                // an entry.
                if (initialSelItemLoad)
                    return;
                if (ControlImageAndTextInfo != null)
                {
                    UpdateUserBgImageFilePath();
                }
            }
        }

        /// <summary>
        /// Any model property whose name starts with "Internal", such as InternalBkImageFile,
        /// invalidates the preview brush.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.StartsWith("Internal"))
                RefreshBkBrush();
        }
    }
}
