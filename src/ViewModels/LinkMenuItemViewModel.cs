/*
 * Control item view model whose only own behaviour is reporting its type as ControlItemLinkMenu.
 */
namespace TouchDesigner.ViewModels {
  internal class LinkMenuItemViewModel : ControlItemBaseViewModel {
    public override ControlItemType ControlModelType {
      get {
        return ControlItemType.ControlItemLinkMenu;
      }
    }
    #region Methods

    public LinkMenuItemViewModel() {
    }

    #endregion Methods

  }
}
