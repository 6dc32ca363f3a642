using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// View model for a static line item.
    /// </summary>
    class LineItemViewModel : StaticBaseViewModel
    {
        public override StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemLine; }
        }
    }
}
