using TouchDesigner.Controls.ViewModels;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// Base for the per-type control view models of the control editor panel. Each kind reports
    /// its control type; SelectedItemVm is the selected item that the panel edits.
    /// </summary>
    public class ControlItemBaseViewModel : ViewModelBase
    {
        private ItemViewModelBase selectedItemVm;

        public virtual ControlItemType ControlModelType { get { return ControlItemType.ControlItemNone; } }

        public ItemViewModelBase SelectedItemVm
        {
            get { return selectedItemVm; }
            set { SetProperty(ref selectedItemVm, value); }
        }
    }
}
