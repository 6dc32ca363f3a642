/*
 * Drives a close-up editor for the text position of one value-edit control. It crops the page
 * background around the control and places the control inside that crop. It also keeps the text
 * insert X, ModelItem.TextPosX and the control's font image position in step. The caller sets
 * PrjVm, ControlVm and ModelItem, then calls PostInit. Clicking the text canvas selects the text,
 * Left/Right arrows then nudge it, and CmdCenterControlText snaps it according to TextAlign.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.Models;
using TouchDesigner.Validation;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels {
  internal class TouchFontsViewModel : ViewModelBase {
    #region Variables

    private string internalImagePath;
    private ProjectViewModel prjVm;
    private PageContainer currentPage;
    private ValueEditControlViewModel controlVm;
    private Models.TouchPageValueEditItem modelItem;
    private Stretch pageBgImageStretchMode;
    private Int32Rect pageBgCropRect;
    private int borderWith;
    private int borderHeight;
    private int borderThickness;
    private int textInsertPosX;
    private int textInsertPosY;
    private int pageSectionWidth;
    private int pageSectionHeight;
    private int centeredControlPosX;
    private int centeredControlPosY;
    private bool textSelected;
    private string lastSelectedCanvasName;
    private DelegateCommand<int> cmdCenterControlText;

    #endregion Variables

    #region Properties

    public string InternalImagePath { get { return internalImagePath; } set { SetProperty(ref internalImagePath, value); } }
    public ProjectViewModel PrjVm { get { return prjVm; } set { prjVm = value; } }
    public ValueEditControlViewModel ControlVm { get { return controlVm; } set { SetProperty(ref controlVm, value); } }
    public Models.TouchPageValueEditItem ModelItem { get { return modelItem; } set { SetProperty(ref modelItem, value); } }
    public Stretch PageBgImageStretchMode { get { return pageBgImageStretchMode; } set { SetProperty(ref pageBgImageStretchMode, value); } }
    public Int32Rect PageBgCropRect { get { return pageBgCropRect; } set { SetProperty(ref pageBgCropRect, value); } }

    public PageContainer CurrentPage {
      get {
        return currentPage;
      }
      set {
        SetProperty(ref currentPage, value);
      }
    }

    public int PageSectionWidth { get { return pageSectionWidth; } set { SetProperty(ref pageSectionWidth, value); } }
    public int PageSectionHeight { get { return pageSectionHeight; } set { SetProperty(ref pageSectionHeight, value); } }
    public int CenteredControlPosX { get { return centeredControlPosX; } set { SetProperty(ref centeredControlPosX, value); } }
    public int CenteredControlPosY { get { return centeredControlPosY; } set { SetProperty(ref centeredControlPosY, value); } }
    public int BorderWith { get { return borderWith; } set { SetProperty(ref borderWith, value); } }
    public int BorderHeight { get { return borderHeight; } set { SetProperty(ref borderHeight, value); } }
    public bool TextSelected { get { return textSelected; } set { SetProperty(ref textSelected, value); } }

    public string LastSelectedCanvasName { get { return lastSelectedCanvasName; } set { SetProperty(ref lastSelectedCanvasName, value); } }

    /// <summary>
    /// The value is stored and announced before it is checked, so an X outside 0..DimX stays
    /// visible with its error, while ModelItem keeps its last valid position. A valid X is written
    /// to ModelItem and turns into ControlTextImagePosX through ControlVm using the current
    /// TextAlign. ModelItem and ControlVm must both be set.
    /// </summary>
    public int TextInsertPosX {
      get {
        return textInsertPosX;
      }
      set {
        var eInfo = new ErrorInfo();
        double tmp = value;

        SetProperty(ref textInsertPosX, value);

        if (SimpleMinMaxValidator.Validate<Double>(ref tmp, 0, ModelItem.DimX, false, eInfo)) {
          RemoveError(null, "TextInsertPosX");
          ModelItem.TextPosX = value;
          ControlVm.ControlTextImagePosX = Convert.ToInt32(controlVm.ConvertTouchTextInsertToFontImagePositionX(ModelItem.TextPosX,ModelItem.TextAlign));
        }
        else {
          AddError(eInfo.ErrorText, false, "TextInsertPosX");
        }
      }
    }
    /// <summary>
    /// Y is only stored; it is neither validated nor written back to ModelItem.
    /// </summary>
    public int TextInsertPosY { get { return textInsertPosY; } set { SetProperty(ref textInsertPosY, value); } }

    /// <summary>
    /// Built on first read. The int parameter is ignored and the command is never disabled.
    /// </summary>
    public DelegateCommand<int> CmdCenterControlText {
      get {
        if (cmdCenterControlText == null) {
          cmdCenterControlText = new DelegateCommand<int>(
              p => AlignControlText(),
              p => true);
        }
        return cmdCenterControlText;
      }
    }
    /// <summary>
    /// TextAlign 0 gives DimX/2 (DimX 101 gives 50.5, which Convert.ToInt32 rounds to the even 50),
    /// 1 gives 0, and 2 gives DimX. Any other value throws. Going through TextInsertPosX also
    /// updates ModelItem and the image position.
    /// </summary>
    internal void AlignControlText() {
      if (ModelItem == null)
        return;

      switch (ModelItem.TextAlign) {
        case 0:
          TextInsertPosX = Convert.ToInt32(ModelItem.DimX / 2.0);
          break;

        case 1:
          TextInsertPosX = 0;
          break;

        case 2:
          TextInsertPosX = ModelItem.DimX;
          break;

        default:
          throw new ArgumentException();
      }
    }

    #endregion Properties

    #region Methods

    public TouchFontsViewModel() {
      PropertyChanged += Self_PropertyChanged;
    }
    /// <summary>
    /// Reads the position from ControlVm's model, and only when that model is a
    /// TouchPageValueEditItem. X passes through its validating setter, so it also refreshes the
    /// image position.
    /// </summary>
    private void LoadVMVars() {
      Models.TouchPageValueEditItem tmpModelItem;

      if (ControlVm != null && ControlVm.ModelItem != null) {
        tmpModelItem = ControlVm.ModelItem as Models.TouchPageValueEditItem;
       if (tmpModelItem != null) {
          TextInsertPosX = tmpModelItem.TextPosX;
          TextInsertPosY = tmpModelItem.TextPosY;
        }
      }
    }

    /// <summary>
    /// ModelItem and PrjVm must be set. With a 1-pixel line, a 100×40 control gets a 102×42 border.
    /// </summary>
    public void PostInit() {
      ModelItem.PropertyChanged += Model_PropertyChanged;
      LoadVMVars();

      borderThickness = 1;
      BorderWith = ModelItem.DimX + borderThickness * 2;
      BorderHeight = ModelItem.DimY + borderThickness * 2;

      PageBgImageStretchMode = Stretch.Fill;
      int x, y, w, h;
      int tmpPosX = 0;
      int tmpPosY = 0;
      bool specX = false, specY = false, specW = false, specH = false;
      // The crop normally adds 25 pixels on each side: PosX 100 and DimX 80 give x 75 and w 130.
      // When PosX is below 25, the crop starts at 0 and keeps only PosX pixels on the left. When
      // the right margin would pass the touch width W=800 (PosX 700, DimX 90), the crop keeps 10
      // pixels on the right: w 125, x 675.
      x = modelItem.PosX - 25;
      w = 50 + modelItem.DimX;
      if (x < 0) {
        tmpPosX = modelItem.PosX;
        w = modelItem.DimX + 25 + tmpPosX;
        x = 0;
        specX = true;
      }
      else if (modelItem.PosX + modelItem.DimX + 25 > prjVm.TouchSize.Width) {
        tmpPosX = Convert.ToInt32(prjVm.TouchSize.Width - (modelItem.PosX + modelItem.DimX));
        w = modelItem.DimX + 25 + tmpPosX;
        x = Convert.ToInt32(prjVm.TouchSize.Width) - w;
        specW = true;
      }
      // The vertical crop follows the same rules with PosY, DimY and the touch height.
      y = modelItem.PosY - 25;
      h = 50 + modelItem.DimY;
      if (y < 0) {
        tmpPosY = modelItem.PosY;
        h = modelItem.DimY + 25 + tmpPosY;
        y = 0;
        specY = true;
      }
      else if (modelItem.PosY + modelItem.DimY + 25 > prjVm.TouchSize.Height) {
        tmpPosY = Convert.ToInt32(prjVm.TouchSize.Height - (modelItem.PosY + modelItem.DimY));
        h = modelItem.DimY + 25 + tmpPosY;
        y = Convert.ToInt32(prjVm.TouchSize.Height) - h;
        specH = true;
      }
      PageBgCropRect = new Int32Rect(x, y, w, h);

      // This is the control's offset inside the crop. When clipped at the start it is the kept
      // left space, and when clipped at the end it is 25. Otherwise it is half the spare width,
      // (130 − 80) / 2 = 25.
      PageSectionWidth = PageBgCropRect.Width;
      PageSectionHeight = PageBgCropRect.Height;
      if (specX)
        CenteredControlPosX = tmpPosX;
      else if (specW)
        CenteredControlPosX = 25;
      else
        CenteredControlPosX = Convert.ToInt32((PageSectionWidth - ModelItem.DimX) / 2.0);
      
      if (specY)
        CenteredControlPosY = tmpPosY;
      else if (specH)
        CenteredControlPosY = 25;
      else
        CenteredControlPosY = Convert.ToInt32((PageSectionHeight - ModelItem.DimY) / 2.0);
    }

    internal void ClearSelcetion() {
      TextSelected = false;
      LastSelectedCanvasName = null;
    }

    public void OnCanvasNCSelect(object sender, MouseButtonEventArgs e) {
      ClearSelcetion();
    }

    /// <summary>
    /// A click on text_canvas selects the text. A click on root or an unnamed canvas clears the
    /// selection and leaves the event unhandled. Any other named canvas keeps the selection, takes
    /// focus and stops the event routing further.
    /// </summary>
    public void OnCanvasSelect(object sender, MouseButtonEventArgs e) {
      var cCanvas = sender as Canvas;
      if (cCanvas == null) return;
      cCanvas.Focusable = true;
      string name;
      Point pClick = e.GetPosition(cCanvas);

      Console.Error.WriteLine("OnCanvasSelect: " + pClick);

      name = cCanvas.Name;
      if (string.IsNullOrEmpty(name) || name.Equals("root")) {
        ClearSelcetion();
        return;
      }

      if (name.Equals("text_canvas")) {
        TextSelected = true;
        LastSelectedCanvasName = "text_canvas";
      }
      cCanvas.Focus();
      e.Handled = true;
    }

    /// <summary>
    /// Left gives −1, and Right or any unlisted direction gives +1. Up and Down clear moveX, so
    /// they move nothing. The result goes through TextInsertPosX, which updates ModelItem when it
    /// is within range.
    /// </summary>
    internal void MoveSelectedItemByArrowKey(MoveDirection direction) {
      int offset = 1;
      bool moveX = true;
      bool moveDirOp = true;

      if (ModelItem == null) {
        return;
      }

      if (!TextSelected) {
        return;
      }

      switch (direction) {
        case MoveDirection.Left:
          moveDirOp = false;
          break;

        case MoveDirection.Up:
          moveX = false;
          moveDirOp = false;
          break;

        case MoveDirection.Down:
          moveX = false;
          break;
      }

      if (!moveDirOp) {
        offset *= -1;
      }

      if (moveX && TextSelected) {
        var textPosX = TextInsertPosX + offset;
        SimpleMinMaxValidator.Validate<int>(ref textPosX, 0, ModelItem.DimX, true, null);
        TextInsertPosX = textPosX;
      }
    }

    public void Self_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (sender != this) return;
    }

    /// <summary>
    /// A TouchFontNo or TextAlign change reloads the position. That re-runs the X setter, which
    /// recomputes ControlTextImagePosX for the new alignment.
    /// </summary>
    private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      var propName = e.PropertyName;

      if (propName.StartsWith("ControlTextImagePos")) {
      }
      else if (propName.StartsWith("TouchFontNo") || propName.StartsWith("TextAlign")) {
        LoadVMVars();
      }
    }
    #endregion Methods
  }
}
