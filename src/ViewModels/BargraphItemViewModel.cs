/*
 * View model for a bargraph control item; it reports ControlItemBargraph as its model type and
 * otherwise relies on the base class.
 */
using TouchDesigner.DocumentManagement;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModelCore;
using TouchDesigner.Views;

namespace TouchDesigner.ViewModels
{
  internal class BargraphItemViewModel : ControlItemBaseViewModel
  {
    public override ControlItemType ControlModelType { get { return ControlItemType.ControlItemBargraph; } }

    public BargraphItemViewModel() : base()
    {
    }

  }
}
