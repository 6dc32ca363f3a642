using System.Windows;
using System.Windows.Controls;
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
        }

        /// <summary>
        /// Shows the default palette dialog with the project view model and its palette colour
        /// list. Nothing is shown unless the dialog's DataContext is a DefaultPaletteViewModel.
        /// </summary>
        private void DefaultColorPalette_Click(object sender, RoutedEventArgs e)
        {
            ProjectViewModel viewModel = this.DataContext as ProjectViewModel;
            if (viewModel == null)
            {
                return;
            }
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
