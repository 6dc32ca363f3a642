/*
 * View model for an empty static slot; reports StaticItemNone as its static type.
 */
using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    class StaticNoneItemViewModel : StaticBaseViewModel
    {
        public override StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemNone; }
        }
    }
}
