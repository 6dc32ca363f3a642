/*
 * Holds the bound values for editing text placement on a page, plus the allowed range for the text
 * insert point, which comes from the project's touch layout view size. The caller sets PrjVm,
 * CurrentPage and PageSpecialModeTextInfo, then calls PostInit. PostInit subscribes to the page's
 * change notifications and computes the range. After that, page property changes starting with
 * TouchFontNo or TextAlign recompute it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.Models;
using TouchDesigner.Validation;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels {
  internal class PageSpecialModeTextEditViewModel : ViewModelBase {
    #region Variables

    private ProjectViewModel prjVm;
    private PageContainer currentPage;
    private string internalImagePath;
    private Stretch pageBgImageStretchMode;
    private Int32Rect pageBgCropRect;
    private PageSpecialModeTextInfo pageSpecialModeTextInfo;
    private int borderWith;
    private int borderHeight;
    private Brush bkBrush;
    private Brush textBrush;
    private int pageSectionWidth;
    private int pageSectionHeight;
    private int centeredControlPosX;
    private int centeredControlPosY;
    /// <summary>
    /// These limits stay 0 until LoadVMVars runs with PageSpecialModeTextInfo set.
    /// </summary>
    private int minTouchLayoutViewTextInsertX;
    private int maxTouchLayoutViewTextInsertX;
    private int minTouchLayoutViewTextInsertY;
    private int maxTouchLayoutViewTextInsertY;

    #endregion Variables

    #region Properties

    public ProjectViewModel PrjVm { get { return prjVm; } set { prjVm = value; } }
    public string InternalImagePath { get { return internalImagePath; } set { SetProperty(ref internalImagePath, value); } }
    public Stretch PageBgImageStretchMode { get { return pageBgImageStretchMode; } set { SetProperty(ref pageBgImageStretchMode, value); } }
    public Int32Rect PageBgCropRect { get { return pageBgCropRect; } set { SetProperty(ref pageBgCropRect, value); } }

    public PageSpecialModeTextInfo PageSpecialModeTextInfo { get { return pageSpecialModeTextInfo; } set { SetProperty(ref pageSpecialModeTextInfo, value); } }

    public Brush BkBrush { get { return bkBrush; } set { SetProperty(ref bkBrush, value); } }
    public Brush TextBrush { get { return textBrush; } set { SetProperty(ref textBrush, value); } }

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

    public int MinTouchLayoutViewTextInsertX { get { return minTouchLayoutViewTextInsertX; } set { SetProperty(ref minTouchLayoutViewTextInsertX, value); } }
    public int MaxTouchLayoutViewTextInsertX { get { return maxTouchLayoutViewTextInsertX; } set { SetProperty(ref maxTouchLayoutViewTextInsertX, value); } }
    public int MinTouchLayoutViewTextInsertY { get { return minTouchLayoutViewTextInsertY; } set { SetProperty(ref minTouchLayoutViewTextInsertY, value); } }
    public int MaxTouchLayoutViewTextInsertY { get { return maxTouchLayoutViewTextInsertY; } set { SetProperty(ref maxTouchLayoutViewTextInsertY, value); } }
    #endregion Properties

    #region Methods
    public PageSpecialModeTextEditViewModel() {
      PropertyChanged += Self_PropertyChanged;
    }

    /// <summary>
    /// Each axis range runs from 0 to the view size minus 10, so an 800×480 view gives X 0..790 and
    /// Y 0..470. Nothing changes while PageSpecialModeTextInfo is null. PrjVm must be set, or the
    /// size lookup throws.
    /// </summary>
    private void LoadVMVars() {
      if (PageSpecialModeTextInfo != null) {
        MinTouchLayoutViewTextInsertX = 0;
        MaxTouchLayoutViewTextInsertX = Convert.ToInt32(PrjVm.TouchLayoutViewSize.Width - 10);

        MinTouchLayoutViewTextInsertY = 0;
        MaxTouchLayoutViewTextInsertY = Convert.ToInt32(PrjVm.TouchLayoutViewSize.Height - 10);
      }
    }

    /// <summary>
    /// CurrentPage must be non-null. The handler is added on every call, so calling this twice
    /// makes each page change trigger LoadVMVars twice.
    /// </summary>
    public void PostInit() {
      CurrentPage.PropertyChanged += Model_PropertyChanged;
      LoadVMVars();
    }

    public void Self_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (sender != this) return;
    }

    /// <summary>
    /// Names are matched by prefix, and ControlTextImagePos names are tested first and ignored. A
    /// null PropertyName, which WPF uses for "all properties", would throw at StartsWith.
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
