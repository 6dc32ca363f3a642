using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using TouchDesigner.Models;

namespace TouchDesigner.Controls.ViewModels
{
    /// <summary>
    /// A link menu on the layout canvas: the bar of its first menu's buttons, laid out from the
    /// menu's corner along its orientation (0 horizontal, else vertical), each the menu's size.
    /// The second menu, which the panel shows instead while the status marker is set, stands on
    /// the same places. Only link menus can be collapsed to their first button.
    /// </summary>
    public class LinkMenuControlViewModel : ItemViewModelBase
    {
        private ObservableCollection<LinkMenuSubItemControlViewModel> subItemList = new ObservableCollection<LinkMenuSubItemControlViewModel>();
        private ObservableCollection<LinkMenuSubItemControlViewModel> subItemList1 = new ObservableCollection<LinkMenuSubItemControlViewModel>();

        public override bool CollapseOption { get { return true; } }

        public ObservableCollection<LinkMenuSubItemControlViewModel> SubItemList
        {
            get { return subItemList; }
        }

        public ObservableCollection<LinkMenuSubItemControlViewModel> SubItemList1
        {
            get { return subItemList1; }
        }

        internal LinkMenuControlViewModel(TouchPageControlItem modelItem, Size containerSize, string internalImagePath)
            : base(containerSize)
        {
            InternalImagePath = internalImagePath;
        }

        internal override void PostBindEnclosedModel()
        {
            RefreshSubItems();
        }

        internal override void UnbindEnclosedModel()
        {
            FillSubItems(SubItemList, null);
            FillSubItems(SubItemList1, null);
            base.UnbindEnclosedModel();
        }

        /// <summary>
        /// Rebuilds the sub-item view models from both menu lists.
        /// </summary>
        internal void RefreshSubItems()
        {
            TouchPageLinkMenuItem menu = ModelItem as TouchPageLinkMenuItem;
            FillSubItems(SubItemList, menu?.TouchPageLinkMenu0Items);
            FillSubItems(SubItemList1, menu?.TouchPageLinkMenu1Items);
            UpdateLayout();
        }

        private void FillSubItems(ObservableCollection<LinkMenuSubItemControlViewModel> list, List<TouchPageLinkMenuSubItem> subItems)
        {
            foreach (LinkMenuSubItemControlViewModel subVm in list)
                subVm.UnbindEnclosedModel();
            list.Clear();

            for (int i = 0; subItems != null && i < subItems.Count; i++)
            {
                var subVm = new LinkMenuSubItemControlViewModel(this, i, PlacementContainerSize, InternalImagePath);
                subVm.BindEnclosedModel(subItems[i]);
                list.Add(subVm);
            }
        }

        /// <summary>
        /// Places the buttons and sets the compound size: the whole bar, or the first button when
        /// collapsed.
        /// </summary>
        internal void UpdateLayout()
        {
            TouchPageLinkMenuItem menu = ModelItem as TouchPageLinkMenuItem;
            if (menu == null)
                return;

            bool horizontal = menu.LinkMenuOrientation == 0;
            int count = StateCollapsed ? 1 : SubItemList.Count;
            foreach (LinkMenuSubItemControlViewModel subVm in SubItemList.Concat(SubItemList1))
            {
                subVm.OffsetX = horizontal ? subVm.Index * menu.DimX : 0;
                subVm.OffsetY = horizontal ? 0 : subVm.Index * menu.DimY;
                subVm.IsShown = subVm.Index < count;
            }
            CompoundWidth = horizontal ? count * menu.DimX : menu.DimX;
            CompoundHeight = horizontal ? menu.DimY : count * menu.DimY;
        }

        protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Self_PropertyChanged(sender, e);
            if (e.PropertyName == "StateCollapsed")
                UpdateLayout();
        }

        protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Model_PropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "LinkMenuButtonCount":
                    // The model asks for this call after every change of the button count.
                    ((TouchPageLinkMenuItem)ModelItem).UpdateSubItemsCount();
                    RefreshSubItems();
                    break;
                case "TouchPageLinkMenu0Items":
                case "TouchPageLinkMenu1Items":
                    RefreshSubItems();
                    break;
                case "LinkMenuOrientation":
                case "DimX":
                case "DimY":
                    UpdateLayout();
                    break;
            }
        }
    }
}
