using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using TouchDesigner.Models;

namespace TouchDesigner.Controls.ViewModels
{
    /// <summary>
    /// A link menu on the layout canvas: the bar of its first menu's buttons, laid out from the
    /// menu's corner along its orientation (0 horizontal, else vertical), each the menu's size.
    /// Only link menus can be collapsed to their first button.
    /// </summary>
    public class LinkMenuControlViewModel : ItemViewModelBase
    {
        private ObservableCollection<LinkMenuSubItemControlViewModel> subItemList = new ObservableCollection<LinkMenuSubItemControlViewModel>();

        public override bool CollapseOption { get { return true; } }

        public ObservableCollection<LinkMenuSubItemControlViewModel> SubItemList
        {
            get { return subItemList; }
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
            foreach (LinkMenuSubItemControlViewModel subVm in SubItemList)
                subVm.UnbindEnclosedModel();
            base.UnbindEnclosedModel();
        }

        /// <summary>
        /// Rebuilds the sub-item view models from the first menu list.
        /// </summary>
        internal void RefreshSubItems()
        {
            foreach (LinkMenuSubItemControlViewModel subVm in SubItemList)
                subVm.UnbindEnclosedModel();
            SubItemList.Clear();

            TouchPageLinkMenuItem menu = ModelItem as TouchPageLinkMenuItem;
            if (menu == null || menu.TouchPageLinkMenu0Items == null)
                return;

            for (int i = 0; i < menu.TouchPageLinkMenu0Items.Count; i++)
            {
                var subVm = new LinkMenuSubItemControlViewModel(this, i, PlacementContainerSize, InternalImagePath);
                subVm.BindEnclosedModel(menu.TouchPageLinkMenu0Items[i]);
                SubItemList.Add(subVm);
            }
            UpdateLayout();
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
            foreach (LinkMenuSubItemControlViewModel subVm in SubItemList)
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
