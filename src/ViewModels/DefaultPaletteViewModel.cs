/*
 * Lets the view reset the project's default palette through a command, then shows the palette
 * colours the project holds after the reset.
 */
using System.Collections.ObjectModel;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels {
  internal class DefaultPaletteViewModel : ViewModelBase {
    #region Variables

    private ProjectViewModel prjVm;
    private ObservableCollection<ColorWrapper> colorList;
    private DelegateCommand<string> cmdResetDefaultPalette;

    #endregion Variables

    #region Properties

    /// <summary>
    /// Plain setter with no change notification. A caller must set it before the command can do
    /// anything.
    /// </summary>
    public ProjectViewModel PrjVm { get { return prjVm; } set { prjVm = value; } }
    public ObservableCollection<ColorWrapper> ColorList { get { return colorList; } set { SetProperty(ref colorList, value); } }

    /// <summary>
    /// Built on first read and reused. The string parameter is ignored and can-execute returns
    /// true, so the command is never disabled.
    /// </summary>
    public DelegateCommand<string> CmdResetDefaultPalette {
      get {
        if (cmdResetDefaultPalette == null) {
          cmdResetDefaultPalette = new DelegateCommand<string>(
              p => ResetDefaultPalette(),
              p => true);
        }
        return cmdResetDefaultPalette;
      }
    }

    #endregion Properties

    #region Methods

    private void ResetDefaultPalette() {
      // With no project attached, the reset is skipped and the current colours stay shown.
      if (PrjVm == null) { return; }

      PrjVm.ResetDefaultPalette();
      // The reset made a new palette: show its colours, not the old ones.
      ColorList = PrjVm.DefaultPaletteColorNameList;
    }

    #endregion Methods
  }
}
