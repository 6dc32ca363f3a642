/*
 * Holds an editable copy of the auto-save settings. The constructor loads them from
 * Settings.Default and the view edits the two properties. SaveSettings copies them back into
 * Settings.Default without calling Save on it.
 */
using TouchDesigner.Properties;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels {
  internal class EditAutoSaveSettingsViewModel : ViewModelBase {
    #region Variables

    private bool _autoSaveEnabled;
    private int _autoSaveCycle;

    #endregion Variables

    #region Properties

    public bool AutoSaveEnabled {
      get {
        return _autoSaveEnabled;
      }
      set { SetProperty(ref _autoSaveEnabled, value); }
    }

    public int AutoSaveCycle {
      get { return _autoSaveCycle; }
      set {
        // Out-of-range cycles are clamped rather than rejected: 0 becomes 1 and 15 becomes 10. The
        // change test runs before clamping, so 15 with 10 stored still reaches SetProperty.
        if (value != _autoSaveCycle) {
          if (value < 1)
            value = 1;
          else if (value > 10)
            value = 10;

          SetProperty(ref _autoSaveCycle, value);
        }
      }
    }

    #endregion Properties

    #region Methods

    public EditAutoSaveSettingsViewModel() {
      LoadSettings();
    }

    public void Init() {
    }

    public void LoadSettings() {
      AutoSaveEnabled = Settings.Default.AutoSaveEnabled;
      AutoSaveCycle = Settings.Default.AutoSaveCycle;
    }

    public void SaveSettings() {
      Settings.Default.AutoSaveEnabled = AutoSaveEnabled;
      Settings.Default.AutoSaveCycle = AutoSaveCycle;
    }

    /// <summary>
    /// Resets the cycle to the upper limit of 10 but re-reads the enabled flag from
    /// Settings.Default.
    /// </summary>
    public void ResetStoredSettings() {
      AutoSaveEnabled = Settings.Default.AutoSaveEnabled;
      AutoSaveCycle = 10;
    }
    #endregion Methods
  }
}
