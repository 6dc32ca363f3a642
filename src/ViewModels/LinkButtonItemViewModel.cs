namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// View model for a link button control.
    /// </summary>
    internal class LinkButtonItemViewModel : ControlItemBaseViewModel
    {
        public override ControlItemType ControlModelType { get { return ControlItemType.ControlItemLinkButton; } }
    }
}
