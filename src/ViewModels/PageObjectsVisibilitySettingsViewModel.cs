/*
 * Declares a class with no state or behaviour beyond a parameterless constructor.
 */
namespace TouchDesigner.ViewModels {
  internal class PageObjectsVisibilitySettingsViewModel {
    #region Methods

    public PageObjectsVisibilitySettingsViewModel() {
    }
    #endregion Methods
  }
}
