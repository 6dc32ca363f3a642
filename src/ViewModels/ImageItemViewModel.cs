using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// View model for a static image item.
    /// </summary>
    class ImageItemViewModel : StaticBaseViewModel
    {
        public override StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemImage; }
        }
    }
}
