namespace TouchDesigner.ViewModels {
  /// <summary>
  /// View model for a switch time control; only its type differs from the base.
  /// </summary>
  internal class SwTimeItemViewModel : ControlItemBaseViewModel {
    public override ControlItemType ControlModelType {
      get {
        return ControlItemType.ControlItemSwTime;
      }
    }
    #region Methods

    public SwTimeItemViewModel() {
    }

    #endregion Methods

  }
}
