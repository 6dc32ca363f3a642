/*
 * Reports ControlItemColorEdit as its control type and inherits everything else from
 * ControlItemBaseViewModel.
 */
using TouchDesigner.Models;
using TouchDesigner.Helper;
using System.Windows;

namespace TouchDesigner.ViewModels
{
    class ColorEditItemViewModel : ControlItemBaseViewModel
    {
        public override ControlItemType ControlModelType
        {
            get
            {
                return ControlItemType.ControlItemColorEdit;
            }
        }
    }
}
