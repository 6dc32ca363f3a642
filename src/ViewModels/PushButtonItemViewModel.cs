namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// View model for a push button control.
    /// </summary>
    internal class PushButtonItemViewModel : ControlItemBaseViewModel
    {
        public override ControlItemType ControlModelType { get { return ControlItemType.ControlItemPushButton; } }
    }
}
