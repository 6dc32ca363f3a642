/*
 * Holds an editable copy of the snap-grid spacing and the selection border colour names. The
 * constructor loads them from Settings.Default and SaveSettings writes them back.
 * ResetStoredSettings only changes the view model, so the stored settings stay unchanged until
 * SaveSettings runs.
 */
using TouchDesigner.Properties;
using TouchDesigner.Validation;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels {
  internal class EditSnapGridAndSelectionSettingsViewModel : ViewModelBase {
    #region Variables

    private int snapGridSpacing;
    private string snapGridColorName;
    private string objectSelectionBorderColorName;
    private string objectActiveSelectionBorderColorName;
    private string objectGroupSelectionBorderColorName;

    #endregion Variables

    #region Properties

    public int SnapGridSpacing {
      get {
        return snapGridSpacing;
      }
      set {
        // Validation runs only when the value changes. A pass removes any earlier SnapGridSpacing
        // error and a failure adds the validator's message. The value is stored in both cases, so
        // 5 stays in place with its error shown until, say, 20 clears it.
        if (value != snapGridSpacing) {
          var eInfo = new ErrorInfo();
          if (SimpleMinMaxValidator.Validate<int>(ref value, 10, 200, false, eInfo)) {
            RemoveError(null, "SnapGridSpacing");
          }
          else {
            AddError(eInfo.ErrorText, false, "SnapGridSpacing");
          }
        }

        SetProperty(ref snapGridSpacing, value);
      }
    }

    public string SnapGridColorName { get { return snapGridColorName; } set { SetProperty(ref snapGridColorName, value); } }
    public string ObjectSelectionBorderColorName { get { return objectSelectionBorderColorName; } set { SetProperty(ref objectSelectionBorderColorName, value); } }
    public string ObjectActiveSelectionBorderColorName { get { return objectActiveSelectionBorderColorName; } set { SetProperty(ref objectActiveSelectionBorderColorName, value); } }
    public string ObjectGroupSelectionBorderColorName { get { return objectGroupSelectionBorderColorName; } set { SetProperty(ref objectGroupSelectionBorderColorName, value); } }

    #endregion Properties

    #region Methods

    public EditSnapGridAndSelectionSettingsViewModel() {
      LoadSettings();
    }

    public void Init() {
    }

    /// <summary>
    /// Goes through the setters, so a stored spacing outside 10..200 is flagged as soon as the view
    /// model is built.
    /// </summary>
    public void LoadSettings() {
      SnapGridSpacing = Settings.Default.SnapGridSpacing;
      SnapGridColorName = Settings.Default.SnapGridColorName;
      ObjectSelectionBorderColorName = Settings.Default.ObjectSelectionBorderColorName;
      ObjectActiveSelectionBorderColorName = Settings.Default.ObjectActiveSelectionBorderColorName;
      ObjectGroupSelectionBorderColorName = Settings.Default.ObjectGroupSelectionBorderColorName;
    }

    public void SaveSettings() {
      Settings.Default.SnapGridSpacing = SnapGridSpacing;
      Settings.Default.SnapGridColorName = SnapGridColorName;
      Settings.Default.ObjectSelectionBorderColorName = ObjectSelectionBorderColorName;
      Settings.Default.ObjectActiveSelectionBorderColorName = ObjectActiveSelectionBorderColorName;
      Settings.Default.ObjectGroupSelectionBorderColorName = ObjectGroupSelectionBorderColorName;
    }

    /// <summary>
    /// Spacing 20 passes the 10..200 check and clears any spacing error. The colour names are set
    /// as plain strings without any check.
    /// </summary>
    public void ResetStoredSettings() {
      SnapGridSpacing = 20;
      SnapGridColorName = "Darkgray";
      ObjectSelectionBorderColorName = "Yellow";
      ObjectActiveSelectionBorderColorName = "Red";
      ObjectGroupSelectionBorderColorName = "Green";
    }
    #endregion Methods
  }
}
