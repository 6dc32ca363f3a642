/*
 * View model for a static text item; reports StaticItemText as its static type.
 */
using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    class TextItemViewModel : StaticBaseViewModel
    {
        public override StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemText; }
        }
    }
}
