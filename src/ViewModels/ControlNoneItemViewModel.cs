namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// View model for a control item that has no type.
    /// </summary>
    internal class ControlNoneItemViewModel : ControlItemBaseViewModel
    {
        public override ControlItemType ControlModelType { get { return ControlItemType.ControlItemNone; } }
    }
}
