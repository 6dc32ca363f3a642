/*
 * Lays out a slider's parts for display: a knob brush loaded from the first visible background
 * image, a sensitive zone at each end of the slider, and the track between them. Layout follows a
 * fixed order. The knob image is reloaded first, which sets the private knob pixel size; the zones
 * are computed from that size; the track is derived from the zones. A new model runs the whole
 * chain, and model changes to position, length, width, orientation, slot width or Internal
 * properties rerun the matching part. AdjustSliderViewWidth and SyncSloderKnob adjust the model's
 * width and knob image entry from its image list.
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
    public class SliderViewControlViewModel: ControlViewModel
    {
        #region Properties

        /// <summary>
        /// Hides the base PosX and holds the last known model position, so SetControlPosition can
        /// tell how far the control moved.
        /// </summary>
        private int posX;
        public new int PosX
        {
            get { return posX; }
            set { SetProperty(ref this.posX, value); }
        }

        private int posY;
        public new int PosY
        {
            get { return posY; }
            set { SetProperty(ref this.posY, value); }
        }

        /// <summary>
        /// Knob offset, shifted by the same amount as the control whenever the model position
        /// changes.
        /// </summary>
        private int knobPosX;
        public int KnobPosX
        {
            get { return knobPosX; }
            set { SetProperty(ref this.knobPosX, value); }
        }

        private int knobPosY;
        public int KnobPosY
        {
            get { return knobPosY; }
            set { SetProperty(ref this.knobPosY, value); }
        }

        /// <summary>
        /// Pixel width of the knob image, set by RefreshKnobBkBrush; it is 0 when no image file is
        /// set, and a failed load leaves the previous value.
        /// </summary>
        private int knobDimX;

        /// <summary>
        /// Pixel height of the knob image, kept in the same way as knobDimX.
        /// </summary>
        private int knobDimY;

        private Brush knobBrush;
        public Brush KnobBrush
        {
            get { return knobBrush; }
            set { SetProperty(ref this.knobBrush, value); }
        }

        /// <summary>
        /// UpdateControlDimension writes the start zone's position and size together, and along the
        /// slider axis the zone's size equals its offset.
        /// </summary>
        private int startTrackSensitivePosX;
        public int StartTrackSensitivePosX
        {
            get { return startTrackSensitivePosX; }
            set { SetProperty(ref this.startTrackSensitivePosX, value); }
        }

        private int startTrackSensitivePosY;
        public int StartTrackSensitivePosY
        {
            get { return startTrackSensitivePosY; }
            set { SetProperty(ref this.startTrackSensitivePosY, value); }
        }

        private int startTrackSensitiveDimX;
        public int StartTrackSensitiveDimX
        {
            get { return startTrackSensitiveDimX; }
            set { SetProperty(ref this.startTrackSensitiveDimX, value); }
        }

        private int startTrackSensitiveDimY;
        public int StartTrackSensitiveDimY
        {
            get { return startTrackSensitiveDimY; }
            set { SetProperty(ref this.startTrackSensitiveDimY, value); }
        }

        /// <summary>
        /// The end zone starts at SliderLength minus the zone size, and along the axis its size is
        /// also set equal to that offset.
        /// </summary>
        private int endTrackSensitivePosX;
        public int EndTrackSensitivePosX
        {
            get { return endTrackSensitivePosX; }
            set { SetProperty(ref this.endTrackSensitivePosX, value); }
        }

        private int endTrackSensitivePosY;
        public int EndTrackSensitivePosY
        {
            get { return endTrackSensitivePosY; }
            set { SetProperty(ref this.endTrackSensitivePosY, value); }
        }

        private int endTrackSensitiveDimX;
        public int EndTrackSensitiveDimX
        {
            get { return endTrackSensitiveDimX; }
            set { SetProperty(ref this.endTrackSensitiveDimX, value); }
        }

        private int endTrackSensitiveDimY;
        public int EndTrackSensitiveDimY
        {
            get { return endTrackSensitiveDimY; }
            set { SetProperty(ref this.endTrackSensitiveDimY, value); }
        }

        /// <summary>
        /// Track rectangle between the two zones, computed by UpdateTrackArea from the zone values.
        /// </summary>
        private int trackPosX;
        public int TrackPosX
        {
            get { return trackPosX; }
            set { SetProperty(ref this.trackPosX, value); }
        }

        private int trackPosY;
        public int TrackPosY
        {
            get { return trackPosY; }
            set { SetProperty(ref this.trackPosY, value); }
        }

        private int trackDimX;
        public int TrackDimX
        {
            get { return trackDimX; }
            set { SetProperty(ref this.trackDimX, value); }
        }

        private int trackDimY;
        public int TrackDimY
        {
            get { return trackDimY; }
            set { SetProperty(ref this.trackDimY, value); }
        }

        #endregion

        /// <summary>
        /// Keeps the folder used to resolve knob image file names.
        /// </summary>
        internal SliderViewControlViewModel(TouchPageControlItem modelItem, Size containerSize, string internalImagePath) : base(containerSize)
        {
            this.InternalImagePath = internalImagePath;
        }

        #region Calculations

        internal void CalculateKnobPosition (TouchPageSliderViewItem item)
        {
        }

        #endregion

        #region Positions and Sizes

        internal void SetControlPosition(TouchPageSliderViewItem item, bool initial)
        {
            if (item == null)
                return;
            // On a non-initial call the knob moves by the same amount as the model; e.g. a control
            // moving from PosX 10 to 30 shifts KnobPosX by 20. Initial calls only take over the
            // model position.
            if (!initial)
            {
                int deltaX, deltaY;
                deltaX = item.PosX - this.PosX;
                deltaY = item.PosY - this.PosY;
                this.KnobPosX += deltaX;
                this.KnobPosY += deltaY;
            }
            PosX = item.PosX;
            PosY = item.PosY;
        }

        /// <summary>
        /// Checks if one dimension is too small and considers knob
        /// </summary>
        /// <param name="item"></param>
        internal void UpdateControlDimension(TouchPageSliderViewItem item, string triggerProperty)
        {
            int sensitiveTrackAreaHeight;

            int requiredMinWidth;


            if (item == null)
                return;

            // The zone size is half the knob along the slider: its width for Orientation 0 and its
            // height otherwise. This applies only to the Initial, Orientation, SliderLength and
            // Internal triggers; for Initial and Orientation, an orientation other than 0 or 1
            // gives 0, and any other trigger, or none, also gives 0.
            if (!String.IsNullOrEmpty(triggerProperty))
            {
                if (triggerProperty.Equals("Initial") || triggerProperty.Equals("Orientation"))
                {
                    if (item.Orientation == 0)
                        sensitiveTrackAreaHeight = Convert.ToInt32(knobDimX / 2.0);
                    else if (item.Orientation == 1)
                        sensitiveTrackAreaHeight = Convert.ToInt32(knobDimY / 2.0);
                    else
                        sensitiveTrackAreaHeight = 0;
                }
                else if (triggerProperty.Equals("SliderLength"))
                {
                    if (item.Orientation == 0)
                        sensitiveTrackAreaHeight = Convert.ToInt32(knobDimX / 2.0);
                    else
                        sensitiveTrackAreaHeight = Convert.ToInt32(knobDimY / 2.0);
                }
                else if (triggerProperty.StartsWith("Internal"))
                {
                    if (item.Orientation == 0)
                        sensitiveTrackAreaHeight = Convert.ToInt32(knobDimX / 2.0);
                    else
                        sensitiveTrackAreaHeight = Convert.ToInt32(knobDimY / 2.0);
                }
                else
                    sensitiveTrackAreaHeight = 0;
            }
            else
                sensitiveTrackAreaHeight = 0;

            if (sensitiveTrackAreaHeight > 0)
            {
                if (item.ControlModelType == TouchDesigner.ViewModels.ControlItemType.ControlItemSlider)
                {
                    // A plain slider, unlike a slider view, gets zones of at least 50 pixels.
                    if (sensitiveTrackAreaHeight < 50)
                        sensitiveTrackAreaHeight = 50;
                }
                // The slider must fit both zones plus 5. A 60 pixel wide knob gives zones of 30,
                // which a slider raises to 50, so SliderLength is raised to at least 105.
                requiredMinWidth = (sensitiveTrackAreaHeight * 2) + 5;

                if (item.SliderLength < requiredMinWidth)
                    item.SliderLength = requiredMinWidth;
            }

            if (sensitiveTrackAreaHeight > 0)
            {
                // Orientation 0 places the zones along X, each spanning the full SliderWidth; e.g.
                // SliderLength 200 and zone 50 put the start zone at 50 and the end zone at 150.
                // Other orientations do the same along Y.
                if (item.Orientation == 0)
                {
                    this.StartTrackSensitivePosX = sensitiveTrackAreaHeight;
                    this.StartTrackSensitivePosY = 0;
                    this.StartTrackSensitiveDimX = this.StartTrackSensitivePosX;
                    this.StartTrackSensitiveDimY = item.SliderWidth;
                    this.EndTrackSensitivePosX = item.SliderLength - sensitiveTrackAreaHeight;
                    this.EndTrackSensitivePosY = 0;
                    this.EndTrackSensitiveDimX = this.EndTrackSensitivePosX;
                    this.EndTrackSensitiveDimY = item.SliderWidth;
                }
                else
                {
                    this.StartTrackSensitivePosX = 0;
                    this.StartTrackSensitivePosY = sensitiveTrackAreaHeight;
                    this.StartTrackSensitiveDimX = item.SliderWidth;
                    this.StartTrackSensitiveDimY = this.StartTrackSensitivePosY;
                    this.EndTrackSensitivePosX = 0;
                    this.EndTrackSensitivePosY = item.SliderLength - sensitiveTrackAreaHeight;
                    this.EndTrackSensitiveDimX = item.SliderWidth;
                    this.EndTrackSensitiveDimY = this.EndTrackSensitivePosY;
                }
            }
            else
            {
                // With a zone size of 0, a SliderWidth change while a knob image size is known
                // only stretches the zones across the new width; every other case clears both
                // zones to zero.
                if (triggerProperty!=null && triggerProperty.Equals("SliderWidth") && this.knobDimX > 0 && this.knobDimY > 0)
                {
                    if (item.Orientation == 0)
                    {
                        StartTrackSensitiveDimY = item.SliderWidth;
                        EndTrackSensitiveDimY = item.SliderWidth;
                    }
                    else
                    {
                        StartTrackSensitiveDimX = item.SliderWidth;
                        EndTrackSensitiveDimX = item.SliderWidth;
                    }
                }
                else
                {
                    this.StartTrackSensitivePosX = 0;
                    this.StartTrackSensitivePosY = 0;
                    this.StartTrackSensitiveDimX = 0;
                    this.StartTrackSensitiveDimY = 0;
                    this.EndTrackSensitivePosX = 0;
                    this.EndTrackSensitivePosY = 0;
                    this.EndTrackSensitiveDimX = 0;
                    this.EndTrackSensitiveDimY = 0;
                }
            }
        }

        /// <summary>
        /// The track runs from the start zone's size to the end zone's position and is centred
        /// across the slider, so it must run after UpdateControlDimension. Example for Orientation
        /// 0: start size 50, end position 150, SliderWidth 40 and SlotWidth 10 give TrackPosX 50,
        /// TrackDimX 100, TrackPosY 15 and TrackDimY 10. Callers cast the item with as, so an item
        /// that is not a TouchPageSliderItem returns here and the track keeps its old values.
        /// </summary>
        private void UpdateTrackArea (TouchPageSliderItem item)
        {
            if (item == null)
                return;

            if (item.Orientation == 0)
            {
                TrackPosX = StartTrackSensitiveDimX;
                TrackPosY = Convert.ToInt32((item.SliderWidth - item.SlotWidth) / 2.0);
                TrackDimX = (EndTrackSensitivePosX - StartTrackSensitiveDimX);
                TrackDimY = item.SlotWidth;
            }
            else
            {
                TrackPosX = Convert.ToInt32((item.SliderWidth - item.SlotWidth) / 2.0);
                TrackPosY = StartTrackSensitiveDimY;
                TrackDimX = item.SlotWidth;
                TrackDimY = (EndTrackSensitivePosY - StartTrackSensitiveDimY);
            }
        }

        /// <summary>
        /// Loads the knob image from the first visible background image file of ModelItem, taken as
        /// a TouchPageControlItem.
        /// </summary>
        internal void RefreshKnobBkBrush (TouchPageSliderViewItem item)
        {
            String fileName = null;
            BitmapImage bitmapSource = null;
            ImageBrush imageBrush;
            TouchPageControlItem controlItem;

            controlItem = ModelItem as TouchPageControlItem;
            if (controlItem == null)
                return;

            fileName = AppHelper.BuildFullFilePathWithPath(controlItem.GetFirstVisibleInternalBkImageFile(), this.InternalImagePath);
            if (!String.IsNullOrEmpty(fileName))
            {
                try
                {
                    using (var stream = new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        bitmapSource = new BitmapImage();
                        bitmapSource.BeginInit();
                        bitmapSource.StreamSource = stream;
                        bitmapSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bitmapSource.EndInit();
                        bitmapSource.Freeze();
                    }

                    // UpdateControlDimension halves this pixel size to get the zone size.
                    this.knobDimY = bitmapSource.PixelHeight;
                    this.knobDimX = bitmapSource.PixelWidth;

                    imageBrush = new ImageBrush();
                    imageBrush.Stretch = Stretch.Fill;
                    imageBrush.ImageSource = bitmapSource
                        ;
                    this.KnobBrush = null;
                    this.KnobBrush = imageBrush;
                }
                catch (Exception ex)
                {
                    // On failure only a log line is written, and the knob size and brush keep
                    // their previous values.
                    Console.Error.WriteLine("Can't open image file: " + ex.Message);
                }
            }
            else
            {
                // With no file the knob size becomes 0, so UpdateControlDimension produces no
                // zones; the brush is left as it was.
                this.knobDimY = 0;
                this.knobDimX = 0;
            }
        }

        /// <summary>
        /// Applies only to a slider view whose first image entry has an internal background file.
        /// It shrinks SliderWidth to that image's extent across the slider, its height for
        /// Orientation 0 and its width otherwise, when that extent is positive and smaller, and it
        /// never widens the slider.
        /// </summary>
        public void AdjustSliderViewWidth ()
        {
            TouchPageSliderViewItem item;
            ControlImageAndTextInfo info;

            item = ModelItem as TouchPageSliderViewItem;
            if (item == null)
                return;
            if (item.ControlModelType != TouchDesigner.ViewModels.ControlItemType.ControlItemSliderView)
                return;
            info = item.ImageAndTextInfoList[0] as ControlImageAndTextInfo;
            if (info == null || String.IsNullOrEmpty(info.InternalBkImageFile))
                return;
            if (item.Orientation == 0)
            {
                if (info.BkImageDimY > 0 && info.BkImageDimY < item.SliderWidth)
                    item.SliderWidth = info.BkImageDimY;
            }
            else
            {
                if (info.BkImageDimX > 0 && info.BkImageDimX < item.SliderWidth)
                    item.SliderWidth = info.BkImageDimX;
            }
        }

        /// <summary>
        /// Keeps the knob entry at list index 1 in line with the background entry at index 0. With
        /// no background file the knob's files are cleared; with a background but no knob file, the
        /// knob copies the background's files, position and size; an existing knob file is left
        /// alone.
        /// </summary>
        public void SyncSloderKnob()
        {
            TouchPageSliderViewItem item = null;
            ControlImageAndTextInfo backgroundInfo;
            ControlImageAndTextInfo knobInfo;

            item = base.ModelItem as TouchPageSliderViewItem;
            if (item == null)
                return;
            if ((backgroundInfo = item.ImageAndTextInfoList[0] as ControlImageAndTextInfo) == null)
                return;
            knobInfo = item.ImageAndTextInfoList[1] as ControlImageAndTextInfo;
            if (String.IsNullOrEmpty(backgroundInfo.InternalBkImageFile))
            {
                if (knobInfo != null)
                {
                    knobInfo.InternalBkImageFile = null;
                    knobInfo.BkImageFile = null;
                }
                return;
            }
            if (knobInfo == null)
                return;
            if (String.IsNullOrEmpty(knobInfo.InternalBkImageFile))
            {
                knobInfo.InternalBkImageFile = backgroundInfo.InternalBkImageFile;
                knobInfo.BkImageFile = backgroundInfo.BkImageFile;
                knobInfo.BkImagePosX = backgroundInfo.BkImagePosX;
                knobInfo.BkImagePosY = backgroundInfo.BkImagePosY;
                knobInfo.BkImageDimX = backgroundInfo.BkImageDimX;
                knobInfo.BkImageDimY = backgroundInfo.BkImageDimY;
            }
        }

        #endregion

        #region Event Handlers

        internal override void FinalAdjust()
        {
            // Only in the case of a SliderView: Adjust the view height to a smaller Internal Bk image size
            // as this would bloat the control and would look unusual
            AdjustSliderViewWidth();
        }

        protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchPageSliderViewItem item = null;

            base.Self_PropertyChanged(sender, e);

            if (sender == this)
            {
                item = ModelItem as TouchPageSliderViewItem;
            }
            if (item != null)
            {
                // SetControlPosition runs with initial false, so the knob is shifted by the
                // difference between the new model position and the one held before.
                if (e.PropertyName.Equals("ModelItem"))
                {
                    RefreshKnobBkBrush(item);
                    SetControlPosition(item, false);
                    UpdateControlDimension(item, "Initial");
                    UpdateTrackArea(item as TouchPageSliderItem);
                }
            }
        }

        // to communicate the changes back to model on new values
        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchPageSliderViewItem item = sender as TouchPageSliderViewItem;
            base.Model_PropertyChanged(sender, e);
            if (item != null)
            {
                String propName = e.PropertyName;
                // A move only shifts the stored position and the knob; zones and track are not
                // recomputed.
                if (propName.Equals("PosX")| propName.Equals("PosY"))
                {
                    SetControlPosition(item, false);
                    return;
                }
                // Length, width and orientation changes rerun the whole chain, since they change
                // which knob axis is halved and where the end zone lies.
                if (propName.Equals("SliderLength") | propName.Equals("SliderWidth") | propName.Equals("Orientation"))
                {
                    RefreshKnobBkBrush(item);
                    UpdateControlDimension(item, propName);
                    CalculateKnobPosition(item);
                    UpdateTrackArea(item as TouchPageSliderItem);
                    return;
                }
                if (propName.StartsWith("Internal"))
                {
                    RefreshKnobBkBrush(item);
                    UpdateControlDimension(item, propName);
                    CalculateKnobPosition(item);
                    UpdateTrackArea(item as TouchPageSliderItem);
                    return;
                }
                // Slot width only affects the track, so the zones are kept.
                if (propName.Equals("SlotWidth"))
                {
                    UpdateTrackArea(item as TouchPageSliderItem);
                    return;
                }
            }
        }

        #endregion
    }
}
