/*
 * Prepares a value edit control for display: it picks the touch font image that matches the item's
 * font number and text alignment, measures it and places it inside the control according to that
 * alignment. It also maps the item's set point code and font number to display names from Globals
 * lists, and shows the input mode area only for DisplayMode 1. HandleTouchFontChange does the main
 * work. It builds the file name and reads the image size into touchFontImageSize before
 * AlignControlText and ConvertTouchTextInsertToFontImagePositionX use that size. Font, alignment
 * and size changes rerun it with reset, which rewrites the model's TextPosX.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Controls.ViewModels
{
    public class ValueEditControlViewModel : ControlViewModel
    {
        #region Properties

        /// <summary>
        /// Display name for SpActivePairsCode, or "Error" when the code is out of range.
        /// </summary>
        private String activeSetPointCodeText;
        public String ActiveSetPointCodeText
        {
            get { return activeSetPointCodeText; }
            set { SetProperty(ref this.activeSetPointCodeText, value); }
        }

        /// <summary>
        /// File name of the current font image; it is null when the font number has no entry.
        /// </summary>
        private String touchFontFile;
        public String TouchFontFile
        {
            get { return touchFontFile; }
            set { SetProperty(ref this.touchFontFile, value); }
        }

        private String touchFontName;
        public String TouchFontName
        {
            get { return touchFontName; }
            set { SetProperty(ref this.touchFontName, value); }
        }

        /// <summary>
        /// Placement of the font image inside the control, set by HandleTouchFontChange.
        /// </summary>
        private int controlTextImagePosX;
        public int ControlTextImagePosX
        {
            get { return controlTextImagePosX; }
            set { SetProperty(ref this.controlTextImagePosX, value); }
        }

        private int controlTextImagePosY;
        public int ControlTextImagePosY
        {
            get { return controlTextImagePosY; }
            set { SetProperty(ref this.controlTextImagePosY, value); }
        }

        private int controlTextImageDimX;
        public int ControlTextImageDimX
        {
            get { return controlTextImageDimX; }
            set { SetProperty(ref this.controlTextImageDimX, value); }
        }

        private int controlTextImageDimY;
        public int ControlTextImageDimY
        {
            get { return controlTextImageDimY; }
            set { SetProperty(ref this.controlTextImageDimY, value); }
        }

        private String fontImageFile;
        public String FontImageFile
        {
            get { return fontImageFile; }
            set { SetProperty(ref this.fontImageFile, value); }
        }

        /// <summary>
        /// Pixel size of the current font image; both alignment methods read it, so positions
        /// follow the last image measured by HandleTouchFontChange.
        /// </summary>
        private Size touchFontImageSize;

        private Visibility inputModeVisibility;
        public Visibility InputModeVisibility
        {
            get { return inputModeVisibility; }
            set { SetProperty(ref this.inputModeVisibility, value); }
        }

        #endregion

        #region Initialization and Post Load

        internal ValueEditControlViewModel(TouchPageControlItem modelItem, Size containerSize, string internalImagePath) : base(containerSize)
        {
            this.InternalImagePath = internalImagePath;
        }

        /// <summary>
        /// Runs with reset false, so the stored TextPosX is kept and only the vertical position and
        /// the image placement are refreshed.
        /// </summary>
        protected override void PostInit()
        {
            // Just to establish image for TouchFont
            HandleTouchFontChange(false);
        }

        /// <summary>
        /// This uses the text size to center the editbox control 
        /// </summary>
        /// <param name="item"></param>
        internal Point AlignControlText(TouchPageValueEditItem item)
        {
            // Example: DimX 120, DimY 40, image height 16 and center alignment give (60, 12); an
            // image taller than the control clamps Y to 0. A TextAlign outside 0 to 2 throws
            // ArgumentException.
            Point insertPoint = new Point(0,0);
                if (item == null)
                    return insertPoint;
                switch (item.TextAlign)
                {
                    case 0: // align center
                        insertPoint.X = Convert.ToInt32(ModelItem.DimX/2.0);
                        break;
                    case 1: // left align
                        insertPoint.X = 0;
                        break;
                    case 2: // right align
                        insertPoint.X = ModelItem.DimX;
                        break;
                    default:
                        throw new ArgumentException();
                }
                insertPoint.Y = (ModelItem.DimY - touchFontImageSize.Height)/2.0;
                if (insertPoint.Y < 0)
                    insertPoint.Y = 0;
            return insertPoint;
        }

        private void HandleTouchFontChange (bool reset)
        {
            TouchPageValueEditItem item;
            String fontFile;
            Uri uri;
            int fontImagePosX = 0;
            Boolean touchFontTextNeedsAdjustment = false;

            item = ModelItem as TouchPageValueEditItem;
            if (item == null)
                return;
            fontFile = BuildTouchFontFileName();
            this.TouchFontFile = fontFile;
            // The file name is appended to the application's TouchFontsImages pack folder; a null
            // name leaves only the folder.
            uri = new Uri(Path.Combine("pack://application:,,,/TouchFontsImages/", fontFile ?? String.Empty));
            try
            {
                // If measuring or aligning throws, the catch only logs it and none of the later
                // positions are updated.
                touchFontImageSize = ImageHelper.GetImageSize(uri);

                // Check if Insert position is still valid for the new fonts
                Point newPosition = AlignControlText(item);
                // TextPosX follows the alignment only when reset is true; otherwise the model's
                // stored value stays.
                if (touchFontTextNeedsAdjustment || reset)
                    item.TextPosX = Convert.ToInt32(newPosition.X);
                // Is ok in all cases, as it is independent from Align options
                item.TextPosY = Convert.ToInt32 (newPosition.Y);

                // We create a virtual Editbox and position the text image within by aligning the text
                fontImagePosX = Convert.ToInt32(this.ConvertTouchTextInsertToFontImagePositionX (item.TextPosX, item.TextAlign));
                // The image takes the same vertical position as the text.
                ControlTextImagePosX = fontImagePosX;
                ControlTextImagePosY = Convert.ToInt32(newPosition.Y);
                ControlTextImageDimX = Convert.ToInt32(touchFontImageSize.Width);
                ControlTextImageDimY = Convert.ToInt32(touchFontImageSize.Height);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("PostInit failed: " + e.Message);
            }
        }

        /// <summary>
        /// Used to position fontImage in its control
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal double ConvertTouchTextInsertToFontImagePositionX (int textInsertPosX, byte textAlign)
        {
            // Turns the text anchor into the image's left edge: center subtracts half the image
            // width, right subtracts all of it, left keeps the anchor. E.g. anchor 60, center
            // alignment and width 40 give 40; other alignments throw.
            double posX = 0;

            switch (textAlign)
            {
                case 0: // Center
                    posX = textInsertPosX - (touchFontImageSize.Width / 2.0);
                    break;
                case 1: // Left Align
                    posX = textInsertPosX;
                    break;
                case 2: // Right Align
                    posX = textInsertPosX - touchFontImageSize.Width;
                    break;
                default:
                    throw new ArgumentException();
            }
            return posX;
        }

        internal String BuildTouchFontFileName()
        {
            // The name is the core name for TouchFontNo, then the alignment word, then .png.
            // Unknown alignments fall back to CENTER, and a font number past the end of the list
            // gives null.
            String fileNamePath = null;
            String alignStr;
            String fileExt = ".png";
            TouchPageValueEditItem item;

            item = ModelItem as TouchPageValueEditItem;
            if (item != null)
            {
                switch (item.TextAlign)
                {
                    case 0:
                        alignStr = "CENTER";
                        break;
                    case 1:
                        alignStr = "LEFT";
                        break;
                    case 2:
                        alignStr = "RIGHT";
                        break;
                    default:
                        alignStr = "CENTER";
                        break;
                }
                if (item.TouchFontNo < Globals.TouchFontCoreFileNames.Count)
                {
                    fileNamePath = Globals.TouchFontCoreFileNames[(int)item.TouchFontNo] + alignStr;
                    fileNamePath += fileExt;
                }
            }
            return fileNamePath;
        }

        internal void UpdateSpActivePairsCodeName(int activeSetPointCode)
        {
            // Codes outside the list show "Error" instead of failing on the list lookup.
            if (activeSetPointCode < 0 || activeSetPointCode >= Globals.ValueEditSpOptions.Count)
            {
                this.ActiveSetPointCodeText = "Error";
                return;
            }
            this.ActiveSetPointCodeText = Globals.ValueEditSpOptions[activeSetPointCode];
        }

        internal void UpdateTouchFontName (int touchFontCode)
        {
            if (touchFontCode < 0 || touchFontCode >= Globals.TouchFontOptions.Count)
            {
                this.TouchFontName = "Error";
                return;
            }
            this.TouchFontName = Globals.TouchFontOptions[touchFontCode];
        }

        /// <summary>
        /// DisplayMode 1 shows the input mode area and any other value collapses it; a null item
        /// leaves it unchanged.
        /// </summary>
        private void UpdateInputModeVisibilty (TouchPageValueEditItem item)
        {
            if (item != null)
            {
                if (item.DisplayMode == 1)  // AfterClick
                {
                    InputModeVisibility = Visibility.Visible;
                    return;
                }
                InputModeVisibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Event Handlers

        protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ValueEditControlViewModel viewModel = null;
            TouchPageValueEditItem item = null;

            base.Self_PropertyChanged(sender, e);

            // Only notifications whose sender is a ValueEditControlViewModel are handled.
            viewModel = sender as ValueEditControlViewModel;
            if (viewModel != null)
            {
                item = viewModel.ModelItem as TouchPageValueEditItem;
            }
            if (item != null)
            {
                // A new model refreshes the layout without reset, keeping its stored TextPosX, and
                // then all display names and the visibility.
                if (e.PropertyName.Equals("ModelItem"))
                {
                    HandleTouchFontChange(false);
                    UpdateSpActivePairsCodeName(item.SpActivePairsCode);
                    UpdateTouchFontName(item.TouchFontNo);
                    UpdateInputModeVisibilty(item);
                }
            }
        }

        // to communicate the changes back to model on new values
        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchPageValueEditItem item = sender as TouchPageValueEditItem;
            base.Model_PropertyChanged(sender, e);
            if (item != null)
            {
                String propName = e.PropertyName;
                // Font, alignment and size changes rerun the layout with reset, so TextPosX moves
                // to the new alignment anchor; e.g. switching to right alignment sets it to DimX.
                if (propName.Equals("TouchFontNo"))
                {
                    HandleTouchFontChange(true);
                    UpdateTouchFontName(item.TouchFontNo);
                    return;
                }
                if (propName.Equals("TextAlign"))
                {
                    HandleTouchFontChange(true);
                    return;
                }
                if (propName.Equals("DimX") || propName.Equals("DimY"))
                {
                    HandleTouchFontChange(true);
                    return;
                }
                if (propName.Equals("SpActivePairsCode"))
                {
                    UpdateSpActivePairsCodeName(item.SpActivePairsCode);
                    return;
                }
                if (propName.Equals("DisplayMode"))
                {
                    UpdateInputModeVisibilty(item);
                    return;
                }
            }
        }

        #endregion
    }
}
