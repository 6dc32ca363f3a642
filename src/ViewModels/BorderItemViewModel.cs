using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// View model for a static rectangle item.
    /// </summary>
    class BorderItemViewModel : StaticBaseViewModel
    {
        public override StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemBorder; }
        }
    }
}
