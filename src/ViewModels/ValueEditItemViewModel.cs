/*
 * Sub-view-model for value-edit control items; it only reports ControlItemValueEdit as its model
 * type.
 */
using TouchDesigner.Models;


namespace TouchDesigner.ViewModels
{
    internal class ValueEditItemViewModel : ControlItemBaseViewModel
    {
        public override ControlItemType ControlModelType
        {
            get
            {
                return ControlItemType.ControlItemValueEdit;
            }
        }
        public ValueEditItemViewModel()
        {
        }
    }
}
