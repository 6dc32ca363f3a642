/*
 * Handles the page editor's buttons, each of which opens a modal dialog for the selected page. The
 * color button lets the user pick the page background color, which is written back only when
 * confirmed. The special-text button finds the ProjectViewModel through the enclosing
 * ProjectWindow and has it rebuild the merged background image. It then fills the special-text
 * dialog's view model with the page and the text entry before showing it. Both handlers do nothing
 * when no page is selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TouchDesigner.Helper;
using TouchDesigner.CustomControls;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using TouchDesigner.Properties;
using TouchDesigner.Windows;

namespace TouchDesigner.Views
{
    public partial class TouchPageView : UserControl
    {
        public TouchPageView()
        {
            InitializeComponent();
        }

        private void LoadedCommand(object sender, EventArgs e)
        {
        }

        private void Color_Button_Click(object sender, RoutedEventArgs e)
        {
            TouchPageViewModel viewModel = this.DataContext as TouchPageViewModel;
            if (viewModel == null || viewModel.SelectedPage == null)
            {
                return;
            }
            ColorPickerDialog colorPickerDialog = new ColorPickerDialog();
            colorPickerDialog.StartingColorName = viewModel.SelectedPage.BgColorName;
            colorPickerDialog.Owner = MyLogicalTreeHelper.FindAncestor<Window>(this);
            // ShowDialog gives null or false when the dialog is cancelled; only true applies the
            // chosen color.
            bool? choice = colorPickerDialog.ShowDialog();
            if (choice.HasValue && choice.Value == true)
            {
                viewModel.SelectedPage.BgColorName = colorPickerDialog.SelectedColorName;
            }
        }

        private void SpecialText_Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender must be the Button whose DataContext is the special-text entry it edits.
            if (!(sender is Button button))
            {
                return;
            }
            ProjectWindow projectWindow = null;
            ProjectViewModel projVm = null;
            TouchPageView view = this;
            TouchPageViewModel viewModel = null;
            viewModel = view.DataContext as TouchPageViewModel;
            if (viewModel.SelectedPage == null)
            {
                return;
            }
            if ((projectWindow = MyLogicalTreeHelper.FindAncestor<ProjectWindow>(view)) != null)
            {
                projVm = projectWindow.DataContext as ProjectViewModel;
            }
            if (projVm == null)
            {
                return;
            }
            PageSpecialModeTextInfo textInfo = button.DataContext as PageSpecialModeTextInfo;
            if (textInfo == null)
            {
                return;
            }
            // The project's merged current-page background is rebuilt before the dialog is created
            // and configured.
            projVm.BuildMergedCurrentPageBkImageToCompile();

            TouchPageSpecialTextDlg pageSpecialModeTextDlg = new TouchPageSpecialTextDlg();
            pageSpecialModeTextDlg.Owner = projectWindow;
            
            PageSpecialModeTextEditViewModel vm = pageSpecialModeTextDlg.DataContext as PageSpecialModeTextEditViewModel;
            if (vm == null)
            {
                return;
            }
            vm.InternalImagePath = projVm.GetInternalImagePath();
            // Stretch.None shows the page background at its own size inside the dialog.
            vm.PageBgImageStretchMode = Stretch.None;
            vm.PrjVm = projVm;
            vm.CurrentPage = viewModel.SelectedPage;
            vm.PageSpecialModeTextInfo = textInfo;
            // PostInit runs only after every property above is set.
            vm.PostInit();

            pageSpecialModeTextDlg.ShowDialog();
            // Once the modal dialog closes, its DataContext is cleared so it no longer refers to
            // the view model.
            pageSpecialModeTextDlg.DataContext = null;
            pageSpecialModeTextDlg = null;
        }
    }
}
