/*
 * Shows one slot of a shared colour-name list to the view. The wrapper keeps only an index into
 * the list the caller passed in, so reading or writing ColorName goes straight to that list entry.
 */
using System.Collections.Generic;
using TouchDesigner.Helper;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels {
  public class ColorWrapper : ViewModelBase {
    #region Variables

    private int orderNum;
    private List<string> colorNameList;

    #endregion Variables

    #region Properties

    public int OrderNum { get { return orderNum; } set { SetProperty(ref orderNum, value); } }
    /// <summary>
    /// The typed text is converted by ColorHelper before it is stored, so the shared list holds the
    /// converted string rather than what the user entered.
    /// </summary>
    public string ColorName { get { return colorNameList[orderNum]; } set { var wpfColor = ColorHelper.HexStringToWpfColorString(value, false); colorNameList[orderNum] = wpfColor; RaisePropertyChanged("ColorName"); } }

    public string TextLabel {
      // Shown 1-based, so index 0 is labelled "Color 1".
      get { return string.Format("Color {0}", orderNum + 1); }
    }

    #endregion Properties

    #region Methods

    public ColorWrapper(int orderNum, List<string> colorNameList) {
      OrderNum = orderNum;
      this.colorNameList = colorNameList;
    }

    #endregion Methods
  }
}
