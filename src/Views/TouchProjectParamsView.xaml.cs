/*
 * Shows project parameters, keeps the page combos current when pages are added or deleted, and
 * opens the default palette dialog. It follows the ProjectViewModel set as DataContext, moving its
 * PropertyChanged handler whenever that changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TouchDesigner.Helper;
using TouchDesigner.CustomControls;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using TouchDesigner.Windows;

namespace TouchDesigner.Views
{
    public partial class TouchProjectParamsView : UserControl
    {
        public TouchProjectParamsView()
        {
            InitializeComponent();
            // The old view model is unsubscribed before the new one is subscribed, so only the
            // current view model triggers refreshes.
            this.DataContextChanged += (sender, e) =>
            {
                if (e.OldValue is ProjectViewModel oldVm)
                    oldVm.PropertyChanged -= ProjectVM_PropertyChanged;
                if (e.NewValue is ProjectViewModel newVm)
                    newVm.PropertyChanged += ProjectVM_PropertyChanged;
            };
        }

        /// <summary>
        /// The page combos show Project.PageContainerList, a plain list that raises nothing when a
        /// page is added or deleted; the hub reports that, and the combos' shared view of the list
        /// is refreshed.
        /// </summary>
        private void ProjectVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property notification is ignored.
            if (e.PropertyName != "PageContainerList")
                return;
            object pages = (sender as ProjectViewModel)?.Project?.PageContainerList;
            if (pages != null)
                CollectionViewSource.GetDefaultView(pages).Refresh();
        }

        private void DefaultColorPalette_Click(object sender, RoutedEventArgs e)
        {
            ProjectViewModel viewModel = this.DataContext as ProjectViewModel;
            if (viewModel == null)
            {
                return;
            }
            // The dialog gets the project view model and its default palette color list; if the
            // dialog's DataContext is not a DefaultPaletteViewModel, it is not shown.
            DefaultPaletteDlg choiceDialog = new DefaultPaletteDlg();
            choiceDialog.Owner = MyLogicalTreeHelper.FindAncestor<Window>(this);
            DefaultPaletteViewModel vm = choiceDialog.DataContext as DefaultPaletteViewModel;
            if (vm != null)
            {
                vm.PrjVm = viewModel;
                vm.ColorList = viewModel.DefaultPaletteColorNameList;
                choiceDialog.ShowDialog();
            }
        }
    }
}
