/*
 * Declares the view model for a dim button, which only reports ControlItemDimButton as its control
 * type.
 */
using TouchDesigner.Models;

namespace TouchDesigner.ViewModels
{
    public class DimButtonItemViewModel : ControlItemBaseViewModel
    {
        // Public
        public override ControlItemType ControlModelType
        {
            get
            {
                return ControlItemType.ControlItemDimButton;
            }
        }
    }
}
