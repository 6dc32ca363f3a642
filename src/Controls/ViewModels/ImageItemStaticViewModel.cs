/*
 * Keeps a static image item's view state in step with its model: it turns the model's background
 * image file into a fill brush and, while the aspect ratio is locked, carries a change of one
 * dimension over to the other. The constructor locks the ratio, stores the image folder and
 * subscribes to its own and the model's change events before assigning ModelItem, so the self
 * handler sees that assignment and computes the ratio and the brush. After that, model changes are
 * routed by property name: DimX recomputes DimY from the stored ratio, DimY recomputes DimX, and
 * names starting with Internal reload the brush.
 */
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
    class ImageItemStaticViewModel : ItemViewModelBase
    {
        #region Properties

        /// <summary>
        /// Filled from the model's background image by RefreshBkBrush; it keeps its old value when
        /// no file is set or loading fails.
        /// </summary>
        private Brush bkBrush;
        public Brush BkBrush
        {
            get { return bkBrush; }
            set { SetProperty(ref this.bkBrush, value); }
        }

        private bool lockAspectRatio;
        /// <summary>
        /// Turning the lock on captures the model's current DimX/DimY ratio, so later edits keep
        /// the proportions the item had at that moment; turning it off leaves the stored ratio as
        /// it is.
        /// </summary>
        public bool LockAspectRatio
        {
            get { return lockAspectRatio; }
            set {
                SetProperty(ref this.lockAspectRatio, value);
                if (value)
                    UpdateAspectRatio();
            }
        }

        private double aspectRatio;
        /// <summary>
        /// Width divided by height, e.g. 200 by 100 gives 2.0; the setter raises no change
        /// notification.
        /// </summary>
        public double AspectRatio
        {
            get { return aspectRatio; }
            set { this.aspectRatio = value; }
        }

        #endregion

        #region Constructor

        internal ImageItemStaticViewModel(TouchPageImageItem modelItem, Size containerSize, string internalImagePath) : base(containerSize)
        {
            // If ModelItem is still unset here, UpdateAspectRatio returns early; the ratio is then
            // taken when ModelItem is assigned below.
            LockAspectRatio = true;
            this.InternalImagePath = internalImagePath;
            // Subscribing before ModelItem is assigned lets a ModelItem change notification reach
            // Self_PropertyChanged.
            PropertyChanged += new PropertyChangedEventHandler(Self_PropertyChanged);
            this.ModelItem = modelItem;
            this.ModelItem.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Model_PropertyChanged);
        }

        #endregion

        #region AspectRatio, DimX, DimY

        private void UpdateAspectRatio()
        {
                if (ModelItem == null)
                    return;
                // A DimY of 0 makes the ratio infinite or NaN; UpdateDimX and UpdateDimY then
                // leave the size alone.
                AspectRatio = (double)ModelItem.DimX / (double)ModelItem.DimY;
            }

        private void UpdateDimX()
        {
                if (ModelItem == null)
                    return;
                if (!LockAspectRatio || !double.IsFinite(AspectRatio) || AspectRatio <= 0)
                    return;
                // Example: ratio 2.0 and DimY 50 give DimX 100; Convert.ToInt32 rounds to the
                // nearest integer, with halves going to the even one.
                ModelItem.DimX = Convert.ToInt32(AspectRatio * ModelItem.DimY);
            }

        private void UpdateDimY()
        {
                if (ModelItem == null)
                    return;
                if (!LockAspectRatio || !double.IsFinite(AspectRatio) || AspectRatio <= 0)
                    return;
                // Example: ratio 1.5 and DimX 100 give 66.67, rounded to 67.
                ModelItem.DimY = Convert.ToInt32(ModelItem.DimX / AspectRatio);
            }

        #endregion

        #region Background picture implementation

        /// <summary>
        /// Only a TouchPageStaticItem has a background file; for other items BkBrush is left
        /// untouched.
        /// </summary>
        internal void RefreshBkBrush()
        {
            String str = null;
            BitmapImage bitmapSource = null;
            ImageBrush imageBrush;
            TouchPageStaticItem item;

            item = ModelItem as TouchPageStaticItem;
            if (item == null)
                return;
            str = item.InternalBkImageFile;
            // Resolves the stored file name against the image folder given at construction.
            str = AppHelper.BuildFullFilePathWithPath(str, this.InternalImagePath);
            if (!String.IsNullOrEmpty(str))
            {
                try
                {
                    // OnLoad caching decodes the whole image during EndInit, so the stream can
                    // close at the end of the using block without leaving the file open, and
                    // Freeze makes the bitmap immutable so it can be shared across threads.
                    using (var stream = new FileStream(str, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        bitmapSource = new BitmapImage();
                        bitmapSource.BeginInit();
                        bitmapSource.StreamSource = stream;
                        bitmapSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bitmapSource.EndInit();
                        bitmapSource.Freeze();
                    }

                    imageBrush = new ImageBrush();
                    // Fill stretches the image to the element's size, ignoring the image's own
                    // proportions.
                    imageBrush.Stretch = Stretch.Fill;
                    imageBrush.ImageSource = bitmapSource;
                    this.BkBrush = imageBrush;
                }
                catch (Exception ex)
                {
                    // Any failure to open or decode is only logged, and the previous brush
                    // remains.
                    Console.Error.WriteLine("Can't open image file: " + ex.Message);
                }
            }
        }

        #endregion

        #region Event Handlers

        protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new model matters here: the ratio is recaptured from its size and its brush
            // is loaded.
            if (e.PropertyName.Equals("ModelItem"))
            {
                UpdateAspectRatio();
                RefreshBkBrush();
            }
        }

        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            String PropName = e.PropertyName;
            // A change of the BkImageFile name only recomputes the ratio from the model's current
            // size; the brush reloads only for names starting with Internal.
            if (PropName.Equals("BkImageFile"))
            {
                UpdateAspectRatio();
                return;
            }
            if (PropName.StartsWith("Internal"))
            {
                RefreshBkBrush();
                return;
            }
            // Width edits drive the height and height edits drive the width; both do nothing when
            // the lock is off or the ratio is not a positive finite number.
            if (PropName.Equals("DimX"))
            {
                UpdateDimY();
                return;
            }
            if (PropName.Equals("DimY"))
            {
                UpdateDimX();
                return;
            }
        }

        #endregion
    }
}
