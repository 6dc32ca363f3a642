/*
 * Backs an editor for one control item's visual parts: a background image, a text image and a
 * symbol image, each placed at an X/Y offset inside the control. Each position property validates
 * a new value against the control's size and writes only accepted values to the shared
 * ControlImageAndTextInfo model, which the project view model renders from. PostInit must run
 * after PrjVm, ModelItem and ControlImageAndTextInfo are set; it subscribes to model changes,
 * copies the stored positions in, builds the text and symbol bitmaps and computes the page crop
 * shown around the control. Mouse handlers keep a selection of parts, and arrow keys, drag offsets
 * and the centering commands reposition them. Model property changes rebuild bitmaps or brushes,
 * chosen by the prefix of the property name.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.ComponentModel;

using System.IO;
using System.Xml.Serialization;
using System.Windows.Input;

using TouchDesigner.ViewModelCore;

using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.Validation;
using System.Windows.Threading;

namespace TouchDesigner.ViewModels {
    class ControlImageAndTextEditViewModel : ViewModelBase {
        #region Members
        /// <summary>
        /// Project view model that supplies the page size and creates the text, symbol and
        /// background images.
        /// </summary>
        private  ProjectViewModel    prjVm = null;
        private  PageContainer       currentPage = null;
        private  TouchPageControlItem    modelItem       = null; // reference to actual item which will be modified via binding
              /// <summary>
              /// Slot index of this info within the control item, passed to
              /// RecreateControlItemBgImages when the background image changes.
              /// </summary>
              int                        controlImageAndTextInfoIdx;
        /// <summary>
        /// Shared model for the parts; position setters write accepted values into it, and after
        /// PostInit Model_PropertyChanged listens to it.
        /// </summary>
        private  ControlImageAndTextInfo controlImageAndTextInfo  = null;
        /// <summary>
        /// Holds either a full external path chosen by the user, which triggers a copy into the
        /// project, or the bare file name stored in the model.
        /// </summary>
        private  string                  userBgImageFilePath       = null;

        /// <summary>
        /// Project resource folder that external images are copied into; UpdateUserBgImageFilePath
        /// does nothing while it is null or empty.
        /// </summary>
        private  string resourcePath = null;
        /// <summary>
        /// Folder combined with InternalBkImageFile to find the background image on disk, both for
        /// centering and for the background brush.
        /// </summary>
        private  string internalImagePath = null;
        private  string lastExternalImagePath = null;

        private  Stretch                 pageBgImageStretchMode;
        private  Int32Rect               pageBgCropRect;

        /// <summary>
        /// Bitmaps from the project view model; their pixel sizes drive centering, and they are
        /// wrapped into TextBrush and SymbolBrush.
        /// </summary>
        private BitmapSource textImage   = null;
        private BitmapSource symbolImage = null;

        private int      borderWith;
        private int      borderHeight;
        private int      borderThickness;

        private int      bkImagePosX             = 0;   // X-position of control bg image related to canvas
        private int      bkImagePosY             = 0;
        /// <summary>
        /// These view-side positions can hold a value the validator rejected while the model keeps
        /// the last accepted one; see the setters below.
        /// </summary>
        private int      controlTextImagePosX    = 0;
        private int      controlTextImagePosY    = 0;
        private int      controlSymbolImagePosX  = 0;
        private int      controlSymbolImagePosY  = 0;


        /// <summary>
        /// True only inside the ControlImageAndTextInfo setter, so that loading the stored file
        /// name is not treated as a user choice and copied.
        /// </summary>
        private  bool                   initialSelItemLoad          = false;
        /// <summary>
        /// Brushes that paint the three parts, rebuilt by the Refresh methods.
        /// </summary>
        private  Brush                  bkBrush                     = null;
        private  Brush                  textBrush                   = null;
        private  Brush                  symbolBrush                 = null;

        /// <summary>
        /// Size of the page crop shown behind the control, and the control's offset inside it; all
        /// computed in PostInit.
        /// </summary>
        private int pageSectionWidth;
        private int pageSectionHeight;
        private int centeredControlPosX;
        private int centeredControlPosY;

        private Color selectedImagePosHintBkColor;
        private Color selectedTextPosHintBkColor;

        /// <summary>
        /// Which parts are selected; more than one can be true when Ctrl or Shift was held while
        /// clicking.
        /// </summary>
        private bool imageSelected = false;
        private bool symbolSelected = false;
        private bool textSelected = false;
        /// <summary>
        /// Name of the canvas most recently clicked, or null after the selection is cleared.
        /// </summary>
        private string lastSelectedCanvasName = null;

        // commands
        private DelegateCommand<int> cmdCenterControlImage  = null;
        private DelegateCommand<int> cmdCenterControlText   = null;
        private DelegateCommand<int> cmdCenterControlSymbol = null;
        #endregion Members


        public ProjectViewModel PrjVm                        { get => prjVm;                    set => prjVm = value; }

        /// <summary>
        /// A new value makes Self_PropertyChanged rebuild all brushes, which reads
        /// ControlImageAndTextInfo, so that property should be set first.
        /// </summary>
        public TouchPageControlItem ModelItem {
            get => modelItem;
            set => SetProperty(ref modelItem, value);
        }

        public string InternalImagePath {
            get => internalImagePath;
            set => SetProperty(ref internalImagePath, value);
        }

        public string LastExternalImagePath {
            get => lastExternalImagePath;
            set => SetProperty(ref lastExternalImagePath, value);
        }
        public Stretch PageBgImageStretchMode {
            get => pageBgImageStretchMode;
            set => SetProperty(ref pageBgImageStretchMode, value);
        }

        /// <summary>
        /// Region of the page background shown behind the control, set in PostInit.
        /// </summary>
        public Int32Rect PageBgCropRect {
            get => pageBgCropRect;
            set => SetProperty(ref pageBgCropRect, value);
        }


        public int ControlImageAndTextInfoIdx {
            get => controlImageAndTextInfoIdx;
            set => SetProperty(ref controlImageAndTextInfoIdx, value);
        }

        /// <summary>
        /// The assigned value must not be null, because its BkImageFile is read right away. The
        /// flag is raised around that write so the UserBgImageFilePath change stops in
        /// Self_PropertyChanged and the stored file name is not copied again.
        /// </summary>
        public ControlImageAndTextInfo ControlImageAndTextInfo {
            get => controlImageAndTextInfo;
            set {
                SetProperty(ref controlImageAndTextInfo, value);
                initialSelItemLoad = true;
                UserBgImageFilePath = ControlImageAndTextInfo.BkImageFile;
                initialSelItemLoad = false;
            }
        }


        /// <summary>
        /// A change made outside initial loading reaches UpdateUserBgImageFilePath through
        /// Self_PropertyChanged.
        /// </summary>
        public string UserBgImageFilePath {
            get => userBgImageFilePath;
            set => SetProperty(ref userBgImageFilePath, value);
        }


        /// <summary>
        /// Plain setter with no change notification, so setting it runs no handler.
        /// </summary>
        public string ResourcePath {
            get => resourcePath;
            set => resourcePath = value;
        }


        public Brush BkBrush {
            get => bkBrush;
            set => SetProperty(ref bkBrush, value);
        }

        public Brush TextBrush {
            get => textBrush;
            set => SetProperty(ref textBrush, value);
        }

        public Brush SymbolBrush {
            get => symbolBrush;
            set => SetProperty(ref symbolBrush, value);
        }

        public PageContainer CurrentPage {
            get => currentPage;
            set => SetProperty(ref currentPage, value);
        }

        public int PageSectionWidth {
            get => pageSectionWidth;
            set => SetProperty(ref pageSectionWidth, value);
        }

        public int PageSectionHeight {
            get => pageSectionHeight;
            set => SetProperty(ref pageSectionHeight, value);
        }

        public int CenteredControlPosX {
            get => centeredControlPosX;
            set => SetProperty(ref centeredControlPosX, value);
        }

        public int CenteredControlPosY {
            get => centeredControlPosY;
            set => SetProperty(ref centeredControlPosY, value);
        }

        public int BorderWith {
            get => borderWith;
            set => SetProperty(ref borderWith, value);
        }

        public int BorderHeight {
            get => borderHeight;
            set => SetProperty(ref borderHeight, value);
        }

        
        public Color SelectedImagePosHintBkColor {
            get => selectedImagePosHintBkColor;
            set => SetProperty(ref selectedImagePosHintBkColor, value);
        }

        public Color SelectedTextPosHintBkColor {
            get => selectedTextPosHintBkColor;
            set => SetProperty(ref selectedTextPosHintBkColor, value);
        }

        public bool ImageSelected {
            get => imageSelected;
            set => SetProperty(ref imageSelected, value);
        }

        public bool SymbolSelected {
            get => symbolSelected;
            set => SetProperty(ref symbolSelected, value);
        }

        public bool TextSelected {
            get => textSelected;
            set => SetProperty(ref textSelected, value);
        }

        public string LastSelectedCanvasName {
            get => lastSelectedCanvasName;
            set => SetProperty(ref lastSelectedCanvasName, value);
        }

        // Bg Image
        public int BkImagePosX {
            get => bkImagePosX; 
            set {
                // Validation is skipped when no model is attached or the value is unchanged.
                // ModelItem must be set whenever ControlImageAndTextInfo is, because its DimX is
                // read. With fix passed as false the validator only reports: on failure an error
                // is recorded under this property name and the model keeps its last accepted
                // position.
                if (ControlImageAndTextInfo != null) { 
                    if (value != bkImagePosX) {

                        double tmp = value;
                        ErrorInfo errorInfo = new ErrorInfo();
                        bool retVal = ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmp, ControlImageAndTextInfo.BkImageDimX, 10, ModelItem.DimX, 0, false, errorInfo);
                        if (retVal == true) {
                            RemoveError(null, nameof(BkImagePosX));
                            ControlImageAndTextInfo.BkImagePosX = value;
                        } else {
                            AddError(errorInfo.ErrorText, false, nameof(BkImagePosX));
                        }
                    }
                }
                // Runs in every case, so after a rejection this property and the model's
                // BkImagePosX differ until a valid value arrives.
                SetProperty(ref bkImagePosX, value);
            }
        }

        public int BkImagePosY {
            get => bkImagePosY;
            set {
                // Same scheme as BkImagePosX, checked vertically against the image height and the
                // control's DimY.
                if (ControlImageAndTextInfo != null) {
                    if (value != bkImagePosY) {
                        ErrorInfo errorInfo = new ErrorInfo();
                        double tmp = value;
                        bool retVal = ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmp, ControlImageAndTextInfo.BkImageDimY, 10, ModelItem.DimY, 0, false, errorInfo);
                        if (retVal == true) {
                            RemoveError(null, nameof(BkImagePosY));
                            ControlImageAndTextInfo.BkImagePosY = value;
                        } else {
                            AddError(errorInfo.ErrorText, false, nameof(BkImagePosY));
                        }
                    }
                }
                SetProperty(ref bkImagePosY, value);
            }
        }

        // Textimage
        public int ControlTextImagePosX {
            get => controlTextImagePosX;
            set {
                // Same validate-then-store scheme, using the text image's width and the control's
                // DimX.
                if (ControlImageAndTextInfo != null) {
                    if (value != controlTextImagePosX) {
                        ErrorInfo errorInfo = new ErrorInfo();
                        double tmp = value;
                        bool retVal = ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmp, ControlImageAndTextInfo.ControlTextImageDimX, 10, ModelItem.DimX, 0, false, errorInfo);
                        if (retVal == true) {
                            RemoveError(null, nameof(ControlTextImagePosX));
                            ControlImageAndTextInfo.ControlTextImagePosX = value;
                        } else {
                            AddError(errorInfo.ErrorText, false, nameof(ControlTextImagePosX));
                        }
                    }
                }
                SetProperty(ref controlTextImagePosX, value);
            }
        }

        public int ControlTextImagePosY {
            get => controlTextImagePosY;
            set {
                // Vertical counterpart for the text image, using its height and the control's
                // DimY.
                if (ControlImageAndTextInfo != null) {
                    if (value != controlTextImagePosY) {
                        ErrorInfo errorInfo = new ErrorInfo();
                        double tmp = value;
                        bool retVal = ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmp, ControlImageAndTextInfo.ControlTextImageDimY, 10, ModelItem.DimY, 0, false, errorInfo);
                        if (retVal == true) {
                            RemoveError(null, nameof(ControlTextImagePosY));
                            ControlImageAndTextInfo.ControlTextImagePosY = value;
                        } else {
                            AddError(errorInfo.ErrorText, false, nameof(ControlTextImagePosY));
                        }
                    }
                }
                SetProperty(ref controlTextImagePosY, value);
            }
        }


        // Symbol
        public int ControlSymbolImagePosX {
            get => controlSymbolImagePosX;
            set {
                // Same scheme for the symbol image's horizontal position.
                if (ControlImageAndTextInfo != null) {
                    if (value != controlSymbolImagePosX) {
                        ErrorInfo errorInfo = new ErrorInfo();
                        double tmp = value;
                        bool retVal = ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmp, ControlImageAndTextInfo.ControlSymbolImageDimX, 10, ModelItem.DimX, 0, false, errorInfo);
                        if (retVal == true) {
                            RemoveError(null, nameof(ControlSymbolImagePosX));
                            ControlImageAndTextInfo.ControlSymbolImagePosX = value;
                        } else {
                            AddError(errorInfo.ErrorText, false, nameof(ControlSymbolImagePosX));
                        }
                    }
                }
                SetProperty(ref controlSymbolImagePosX, value);
            }
        }

        public int ControlSymbolImagePosY {
            get => controlSymbolImagePosY;
            set {
                // Vertical counterpart for the symbol image.
                if (ControlImageAndTextInfo != null) {
                    if (value != controlSymbolImagePosY) {
                        ErrorInfo errorInfo = new ErrorInfo();
                        double tmp = value;
                        bool retVal = ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmp, ControlImageAndTextInfo.ControlSymbolImageDimY, 10, ModelItem.DimY, 0, false, errorInfo);
                        if (retVal == true) {
                            RemoveError(null, nameof(ControlSymbolImagePosY));
                            ControlImageAndTextInfo.ControlSymbolImagePosY = value;
                        } else {
                            AddError(errorInfo.ErrorText, false, nameof(ControlSymbolImagePosY));
                        }
                    }
                }
                SetProperty(ref controlSymbolImagePosY, value);
            }
        }


        #region CompCommands

        /// <summary>
        /// Each command is created on first access and cached; all three are always enabled,
        /// because their can-execute checks return true.
        /// </summary>
        public DelegateCommand<int> CmdCenterControlImage =>
                   cmdCenterControlImage ?? (cmdCenterControlImage = new DelegateCommand<int>(p => CenterControlImage(p),
                                             p => CanCenterControlImage()));

        public DelegateCommand<int> CmdCenterControlText =>
                   cmdCenterControlText ?? (cmdCenterControlText = new DelegateCommand<int>(p => CenterControlText(p),
                                            p => CanCenterControlText()));

        public DelegateCommand<int> CmdCenterControlSymbol =>
                   cmdCenterControlSymbol ?? (cmdCenterControlSymbol = new DelegateCommand<int>(p => CenterControlSymbol(p),
                                              p => CanCenterControlSymbol()));


        /// <summary>
        /// Reads the background image file to learn its pixel size, then centers the image in the
        /// control. A missing model, path or file name, or any failure opening or decoding the
        /// file, makes it return without changing anything.
        /// </summary>
        internal void CenterControlImage(int index) {
            if (modelItem == null || ControlImageAndTextInfo == null || InternalImagePath == null) return;
            if (string.IsNullOrEmpty(ControlImageAndTextInfo.InternalBkImageFile)) return;

            String fullImagePath = AppHelper.BuildFullFilePathWithPath(ControlImageAndTextInfo.InternalBkImageFile, InternalImagePath);
            BitmapImage bmp = null;
            try { 
                using (FileStream stream = new FileStream(fullImagePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.StreamSource = stream;
                    // OnLoad decodes the whole image during EndInit, so the using block can close
                    // the stream afterwards; Freeze then makes the bitmap read-only.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    bmp.Freeze();
                }
            } catch (Exception) { 
                return; 
            }
            // Convert.ToInt32 rounds halves to even: DimX 100 with a 45-pixel image gives 27.5,
            // which becomes 28, and with a 43-pixel image 28.5 also becomes 28. An image wider
            // than the control gets a negative offset, e.g. DimX 100 and width 150 give -25.
            int newBkImageX = Convert.ToInt32((modelItem.DimX - bmp.PixelWidth) / 2.0);
            int newBkImageY = Convert.ToInt32((modelItem.DimY - bmp.PixelHeight) / 2.0);
            // Assigned through the setters, so the new values are validated and reach the model
            // only if accepted.
            BkImagePosX = newBkImageX;
            BkImagePosY = newBkImageY;
        }


        internal bool CanCenterControlImage() {
            return true;
        }

        /// <summary>
        /// Centers the cached text bitmap the same way, using its pixel size; it does nothing until
        /// PostInit has produced a text image.
        /// </summary>
        internal void CenterControlText(int index) {
            if (modelItem == null || ControlImageAndTextInfo == null || textImage == null) return;

            int newImageX = Convert.ToInt32((modelItem.DimX - textImage.PixelWidth) / 2.0);
            int newImageY = Convert.ToInt32((modelItem.DimY - textImage.PixelHeight) / 2.0);
            ControlTextImagePosX = newImageX;
            ControlTextImagePosY = newImageY;
        }

        internal bool CanCenterControlText() {
            return true;
        }


        
        /// <summary>
        /// Same as CenterControlText, for the symbol bitmap.
        /// </summary>
        internal void CenterControlSymbol(int index) {
            if (modelItem == null || ControlImageAndTextInfo == null || symbolImage == null) return;

            int newImageX = Convert.ToInt32((modelItem.DimX - symbolImage.PixelWidth) / 2.0);
            int newImageY = Convert.ToInt32((modelItem.DimY - symbolImage.PixelHeight) / 2.0);
            ControlSymbolImagePosX = newImageX;
            ControlSymbolImagePosY = newImageY;
        }

        internal bool CanCenterControlSymbol() {
            return true;
        }

        #endregion


        /// <summary>
        /// Moves the background image by a drag offset. With fix passed as true the validator may
        /// change the ref value to keep the part within the limits it checks. The result is rounded
        /// and passed through the setter, which validates again.
        /// </summary>
        internal void OffsetImagePosition(double offsetX, double offsetY) {
            if (controlImageAndTextInfo == null) return;

            double tmpX = BkImagePosX + offsetX;
            double tmpY = BkImagePosY + offsetY;

            ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmpX, ControlImageAndTextInfo.BkImageDimX, 10, ModelItem.DimX, 0, true);
            ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmpY, ControlImageAndTextInfo.BkImageDimY, 10, ModelItem.DimY, 0, true);

          BkImagePosX = Convert.ToInt32(tmpX);
          BkImagePosY = Convert.ToInt32(tmpY);
        }

        /// <summary>
        /// Same as OffsetImagePosition, for the text image.
        /// </summary>
        internal void OffsetTextPosition(double offsetX, double offsetY) {
            if (controlImageAndTextInfo == null) return;

            double tmpX = ControlTextImagePosX + offsetX;
            double tmpY = ControlTextImagePosY + offsetY;

            ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmpX, ControlImageAndTextInfo.ControlTextImageDimX, 10, ModelItem.DimX, 0,  true);
            ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmpY, ControlImageAndTextInfo.ControlTextImageDimY, 10, ModelItem.DimY, 0, true);

            ControlTextImagePosX = Convert.ToInt32(tmpX);
            ControlTextImagePosY = Convert.ToInt32(tmpY);
        }

        /// <summary>
        /// Same as OffsetImagePosition, for the symbol image.
        /// </summary>
        internal void OffsetSymbolPosition(double offsetX, double offsetY) {
            if (controlImageAndTextInfo == null) return;

            double tmpX = ControlSymbolImagePosX + offsetX;
            double tmpY = ControlSymbolImagePosY + offsetY;

            ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmpX, ControlImageAndTextInfo.ControlSymbolImageDimX, 10, ModelItem.DimX, 0, true);
            ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmpY, ControlImageAndTextInfo.ControlSymbolImageDimY, 10, ModelItem.DimY, 0, true);

            ControlSymbolImagePosX = Convert.ToInt32(tmpX);
            ControlSymbolImagePosY = Convert.ToInt32(tmpY);
        }


        public ControlImageAndTextEditViewModel() {
            // Listens to its own changes, so ModelItem and UserBgImageFilePath updates lead to
            // brush refreshes and file copies.
            PropertyChanged += Self_PropertyChanged;
        }


        /// <summary>
        /// Pulls the six stored positions into the view properties through their setters. A setter
        /// validates only when the value differs from its current field, and then writes the same
        /// accepted value back to the model.
        /// </summary>
        private void LoadVMVars() {
            if (ControlImageAndTextInfo != null) {
                BkImagePosX             = ControlImageAndTextInfo.BkImagePosX;
                BkImagePosY             = ControlImageAndTextInfo.BkImagePosY;
                ControlTextImagePosX    = ControlImageAndTextInfo.ControlTextImagePosX;
                ControlTextImagePosY    = ControlImageAndTextInfo.ControlTextImagePosY;
                ControlSymbolImagePosX  = ControlImageAndTextInfo.ControlSymbolImagePosX;
                ControlSymbolImagePosY  = ControlImageAndTextInfo.ControlSymbolImagePosY;
            }
        }

        public void PostInit() {
            // Adding the handler again on a second PostInit call would subscribe it twice.
            controlImageAndTextInfo.PropertyChanged += Model_PropertyChanged;

            LoadVMVars();
        
            // PrjVm, ModelItem and ControlImageAndTextInfo are all dereferenced here and below, so
            // all three must be set before this call.
            textImage   = prjVm.CreateTextImage(modelItem,   controlImageAndTextInfo);
            symbolImage = prjVm.CreateSymbolImage(modelItem, controlImageAndTextInfo);

            // One pixel of border on each side: DimX 100 gives BorderWith 102.
            borderThickness = 1;
            BorderWith      = ModelItem.DimX + borderThickness * 2;
            BorderHeight    = ModelItem.DimY + borderThickness * 2;

            // Only the text and symbol brushes are built here; BkBrush is filled by the ModelItem
            // change handler or when a model property starting with Internal changes.
            RefreshTextBrush();
            RefreshSymbolBrush();

            PageBgImageStretchMode = Stretch.Fill;

            // the page section shows the control with a margin on each side,
            // near a page border the section is shifted to stay inside the page
            const int margin = 25;
            int spaceX = 0;
            int spaceY = 0;
            bool clippedLeft = false;
            bool clippedTop = false;
            bool clippedRight = false;
            bool clippedBottom = false;

            // By default the section is the control plus 25 pixels on each side. The left check
            // comes first, so at most one side per axis is adjusted. Near the left edge, PosX 10
            // and DimX 100 give rectX 0 and width 135, leaving 10 pixels on the left and 25 on the
            // right.
            Int32 rectX = modelItem.PosX - margin;
            Int32 rectWidth = 2 * margin + modelItem.DimX;
            if (rectX < 0) {
                spaceX = modelItem.PosX;
                rectWidth = modelItem.DimX + margin + spaceX;
                rectX = 0;
                clippedLeft = true;
            } else if (modelItem.PosX + modelItem.DimX + margin > prjVm.TouchSize.Width) {
                // On an 800-wide page, PosX 690 and DimX 100 give spaceX 10, width 135 and rectX
                // 665, so the section ends exactly at the page edge.
                spaceX = Convert.ToInt32(prjVm.TouchSize.Width - (modelItem.PosX + modelItem.DimX));
                rectWidth = modelItem.DimX + margin + spaceX;
                rectX = Convert.ToInt32(prjVm.TouchSize.Width) - rectWidth;
                clippedRight = true;
            }

            // The vertical pass mirrors the horizontal one, using PosY, DimY and the page height.
            Int32 rectY = modelItem.PosY - margin;
            Int32 rectHeight = 2 * margin + modelItem.DimY;
            if (rectY < 0) {
                spaceY = modelItem.PosY;
                rectHeight = modelItem.DimY + margin + spaceY;
                rectY = 0;
                clippedTop = true;
            } else if (modelItem.PosY + modelItem.DimY + margin > prjVm.TouchSize.Height) {
                spaceY = Convert.ToInt32(prjVm.TouchSize.Height - (modelItem.PosY + modelItem.DimY));
                rectHeight = modelItem.DimY + margin + spaceY;
                rectY = Convert.ToInt32(prjVm.TouchSize.Height) - rectHeight;
                clippedBottom = true;
            }

            PageBgCropRect = new Int32Rect(rectX, rectY, rectWidth, rectHeight);
            
            PageSectionWidth  = PageBgCropRect.Width;
            PageSectionHeight = PageBgCropRect.Height;

            // position of the control inside the page section
            if (clippedLeft) {
                // The control sits at its real distance from the page edge, e.g. 10 in the
                // left-edge example; in the right-edge case the full 25-pixel margin is on its
                // left.
                CenteredControlPosX = spaceX;
            } else if (clippedRight) {
                CenteredControlPosX = margin;
            } else {
                // The unclipped width is DimX + 50, so this always evaluates to 25, the same as
                // the margin.
                CenteredControlPosX = Convert.ToInt32((PageSectionWidth - ModelItem.DimX)   / 2.0);
            }

            if (clippedTop) {
                CenteredControlPosY = spaceY;
            } else if (clippedBottom) {
                CenteredControlPosY = margin;
            } else {
                CenteredControlPosY = Convert.ToInt32((PageSectionHeight - ModelItem.DimY)  / 2.0);
            }
        }


        /// <summary>
        /// Loads the background image from InternalImagePath and wraps it in a stretched brush.
        /// ControlImageAndTextInfo is read outside the try, so it must be set. A failure to open or
        /// decode is written to stderr and leaves the previous BkBrush in place.
        /// </summary>
        internal void RefreshBkBrush() {
            String fullImagePath = null;
            BitmapImage bmp = null;
            ImageBrush brush = null;

            fullImagePath = AppHelper.BuildFullFilePathWithPath(ControlImageAndTextInfo.InternalBkImageFile, InternalImagePath);
            if(!string.IsNullOrEmpty(fullImagePath)) { 
                try {
                    using (FileStream stream = new FileStream(fullImagePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                        bmp = new BitmapImage();
                        bmp.BeginInit();
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.StreamSource = stream;
                        bmp.EndInit();
                        bmp.Freeze();
                    }

                    brush = new ImageBrush();
                    brush.Stretch = Stretch.Fill;
                    brush.ImageSource = bmp;
                    BkBrush = brush;
                } catch (Exception ex) {
                    Console.Error.WriteLine("Can't open image file: " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Wraps the cached text bitmap in a brush; a null bitmap clears TextBrush instead of
        /// keeping the old brush.
        /// </summary>
        internal void RefreshTextBrush() {
            ImageBrush brush = null;

            if(textImage != null) { 
                try { 
                    brush = new ImageBrush();
                    brush.Stretch = Stretch.UniformToFill;
                    brush.ImageSource = textImage;
                    TextBrush = brush;
                } catch (Exception ex) {
                    Console.Error.WriteLine("Can't open image file: " + ex.Message);
                }
            } else {
                TextBrush = null;
            }
        }

        
        /// <summary>
        /// Symbol counterpart of RefreshTextBrush.
        /// </summary>
        internal void RefreshSymbolBrush() {
            ImageBrush brush = null;

            if(symbolImage != null) {
                try { 
                    brush = new ImageBrush();
                    brush.Stretch = Stretch.UniformToFill;
                    brush.ImageSource = symbolImage;
                    SymbolBrush = brush;
                } catch (Exception ex) {
                    Console.Error.WriteLine("Can't open image file: " + ex.Message);
                }
            } else {
                SymbolBrush = null;
            }
        }


        /// <summary>
        /// Drops every part from the selection, so arrow-key moves do nothing until a part is
        /// clicked again.
        /// </summary>
        internal void ClearSelcetion() {
            ImageSelected = false;
            TextSelected = false;
            SymbolSelected = false;
            LastSelectedCanvasName = null;
        }


        /// <summary>
        /// Clears the selection for any click this handler receives.
        /// </summary>
        public void OnCanvasNCSelect(object sender, MouseButtonEventArgs e) {
            ClearSelcetion();
        }


        /// <summary>
        /// Selects a part by the clicked canvas's Name: image_canvas, text_canvas or symbol_canvas.
        /// With Ctrl or Shift held the part is added to the selection; otherwise the other parts
        /// are deselected. An empty name or root clears everything, and any other name leaves the
        /// flags as they are but still takes focus.
        /// </summary>
        public void OnCanvasSelect(object sender, MouseButtonEventArgs e) {

            Canvas canvas = sender as Canvas;
            if (canvas == null) return;

            // Made focusable here so the Focus call below can give it keyboard focus.
            canvas.Focusable = true;

            Point mousepos = e.GetPosition(canvas);
            Console.Error.WriteLine("OnCanvasSelect: " + mousepos);

            string name = canvas.Name;
            if (string.IsNullOrEmpty(name) || name.Equals("root")) {
                ClearSelcetion();
                return;
            }

            if (name.Equals("image_canvas")) {
                ImageSelected = true;
                LastSelectedCanvasName = "image_canvas";

                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0) {
                    TextSelected = false;
                    SymbolSelected = false;
                }

            } else if (name.Equals("text_canvas")) {
                TextSelected = true;
                LastSelectedCanvasName = "text_canvas";

                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0) {
                    ImageSelected = false;
                    SymbolSelected = false;
                }

            } else if (name.Equals("symbol_canvas")) {
                SymbolSelected = true;
                LastSelectedCanvasName = "symbol_canvas";

                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == 0) {
                    ImageSelected = false;
                    TextSelected = false;
                }

            }

            canvas.Focus();
            // Marking the event handled stops it from bubbling to handlers on enclosing elements,
            // which would otherwise also react to this click.
            e.Handled = true;
        }


        /// <summary>
        /// Moves every selected part by one pixel, so several selected parts move together. A
        /// direction outside the four cases keeps the defaults and acts as Right. Each new position
        /// goes through the fixing validator first and then through the setter.
        /// </summary>
        internal void MoveSelectedItemByArrowKey(MoveDirection direction) {
            int delta = 1;
            bool isHorz = true;
            bool isDirForward = true;

            if (ControlImageAndTextInfo == null || modelItem == null) return;
            if (!(ImageSelected || TextSelected || SymbolSelected)) return;

            switch (direction) {
                case MoveDirection.Left:
                    isHorz = true;
                    isDirForward = false;
                    break;

                case MoveDirection.Right:
                    isHorz = true;
                    isDirForward = true;
                    break;

                case MoveDirection.Up:
                    isHorz = false;
                    isDirForward = false;
                    break;

                case MoveDirection.Down:
                    isHorz = false;
                    isDirForward = true;
                    break;
            }

            if (!isDirForward) { 
                delta = delta * -1;
            }

            if (isHorz) {
                double tmpX = 0;
                if (ImageSelected) {
                    // E.g. BkImagePosX 5 with Left gives 4 before the validator may adjust it.
                    tmpX = BkImagePosX + delta;
                    ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmpX, ControlImageAndTextInfo.BkImageDimX, 10, ModelItem.DimX, 0, true);
                    BkImagePosX = Convert.ToInt32(tmpX);
                }
                if (TextSelected) {
                    tmpX = ControlTextImagePosX + delta;
                    ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmpX, ControlImageAndTextInfo.ControlTextImageDimX, 10, ModelItem.DimX, 0, true);
                    ControlTextImagePosX = Convert.ToInt32(tmpX);
                }
                if (SymbolSelected) {
                    tmpX = ControlSymbolImagePosX + delta;
                    ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref tmpX, ControlImageAndTextInfo.ControlSymbolImageDimX, 10, ModelItem.DimX, 0, true);
                    ControlSymbolImagePosX = Convert.ToInt32(tmpX);
                }

            } else {

                double tmpY = 0;
                if (ImageSelected) {
                    tmpY = BkImagePosY + delta;
                    ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmpY, ControlImageAndTextInfo.BkImageDimY, 10, ModelItem.DimY, 0, true);
                    BkImagePosY = Convert.ToInt32(tmpY);
                }
                if (TextSelected) {
                    tmpY = ControlTextImagePosY + delta;
                    ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmpY, ControlImageAndTextInfo.ControlTextImageDimY, 10, ModelItem.DimY, 0, true);
                    ControlTextImagePosY = Convert.ToInt32(tmpY);
                }
                if (SymbolSelected) {
                    tmpY = ControlSymbolImagePosY + delta;
                    ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref tmpY, ControlImageAndTextInfo.ControlSymbolImageDimY, 10, ModelItem.DimY, 0, true);
                    ControlSymbolImagePosY = Convert.ToInt32(tmpY);
                }
            }
        }


        /// <summary>
        /// Applies a background image chosen by the user. A path with a directory part is copied
        /// into ResourcePath; on success the model stores only the file name and the project view
        /// model rebuilds the control's background images. An empty path removes all background
        /// image relations instead.
        /// </summary>
        internal void UpdateUserBgImageFilePath() {
            if (ControlImageAndTextInfo == null || string.IsNullOrEmpty(ResourcePath)) return;

            if (!string.IsNullOrEmpty(UserBgImageFilePath)) {
                string fileName = Path.GetFileName(UserBgImageFilePath);
                string fullDirPath = Path.GetDirectoryName(UserBgImageFilePath);

                // copy the external image into the project
                if (!string.IsNullOrEmpty(fullDirPath)) { 
                    string newInternalImagePath = AppHelper.CopyExternalImageFileToProject(UserBgImageFilePath, ResourcePath);
                    if (!string.IsNullOrEmpty(newInternalImagePath)) {
                        ControlImageAndTextInfo.BkImageFile = fileName;
                        prjVm.RecreateControlItemBgImages(modelItem, ControlImageAndTextInfoIdx, false, true);
                        // This re-enters the method through Self_PropertyChanged, but the bare
                        // file name has no directory part, so no second copy happens.
                        UserBgImageFilePath = ControlImageAndTextInfo.BkImageFile;
                        LoadVMVars(); // to update BkImagePosX, BkImagePosY, ControlTextImagePosX ...
                    }
                }

            } else {
                // remove image refs
                ControlImageAndTextInfo.ClearAllBkImageRelations();
                prjVm.RecreateControlItemBgImages(modelItem, ControlImageAndTextInfoIdx, false, true);

            }
        }
        

        /// <summary>
        /// Ignores events from other senders. A new ModelItem rebuilds all three brushes, and a new
        /// UserBgImageFilePath is applied unless it came from loading the model.
        /// </summary>
        public void Self_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            string propName = e.PropertyName;
            if (sender != this) return;
    
            if (e.PropertyName.Equals(nameof(ModelItem))) {
                RefreshBkBrush();
                RefreshTextBrush();
                RefreshSymbolBrush();

            } else if (propName.Equals(nameof(UserBgImageFilePath))) {
                if (initialSelItemLoad == true) return;

                if (ControlImageAndTextInfo != null) {
                    UpdateUserBgImageFilePath();
                }
            }
        }


        /// <summary>
        /// Dispatches model changes by name prefix. Names starting with Internal refresh all
        /// brushes; text-related names regenerate the text bitmap and symbol-related names the
        /// symbol bitmap, passing the property name on to the project view model.
        /// </summary>
        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            string propName = e.PropertyName;

            if(propName.StartsWith("Internal")) {
                RefreshBkBrush();
                RefreshTextBrush();
                RefreshSymbolBrush();
            
            } else  if(propName.StartsWith("ControlTextImagePos")) {
                // dont update image, only the position !
            
            } else  if (propName.StartsWith("ControlText") || propName.StartsWith("TextColor") || propName.StartsWith("Font") || propName.StartsWith("FontSize")) {
                // Reached only for ControlText names other than ControlTextImagePos, which the
                // earlier branch catches so that moving the text does not rebuild its bitmap.
                textImage = prjVm.CreateTextImage(modelItem, controlImageAndTextInfo, propName);
                RefreshTextBrush();

            } else  if(propName.StartsWith("ControlSymbolText") ||  propName.StartsWith("ControlSymbolImage") ||  propName.StartsWith("SymbolTextColor") || propName.StartsWith("SymbolFont") || propName.StartsWith("SymbolFontSize")) {
                symbolImage = prjVm.CreateSymbolImage(modelItem, controlImageAndTextInfo, propName);
                RefreshSymbolBrush();
            }
        }

    }
}
