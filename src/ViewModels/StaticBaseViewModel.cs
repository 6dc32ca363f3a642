/*
 * Base for static page item view models; reports no static type unless a subclass overrides
 * StaticModelType.
 */
using TouchDesigner.Models;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels
{
    class StaticBaseViewModel : ViewModelBase
    {
        public virtual StaticItemType StaticModelType
        {
            get { return StaticItemType.StaticItemNone; }
        }
    }
}
