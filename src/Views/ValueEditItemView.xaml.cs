/*
 * Handles the value-edit item's three buttons, each opening a modal dialog for the selected item.
 * Each handler climbs to the enclosing TouchControlItemView and takes its selected item's model as
 * a TouchPageValueEditItem, returning silently if any link is missing. The font dialog also needs
 * the item's ValueEditControlViewModel and the ProjectViewModel of the enclosing ProjectWindow,
 * and has the project rebuild the merged background first. The text color is replaced only on OK,
 * and the set-point dialog receives the model item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TouchDesigner.Helper;
using TouchDesigner.CustomControls;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using TouchDesigner.Windows;
using TouchDesigner.Controls.ViewModels;

namespace TouchDesigner.Views
{
    public partial class ValueEditItemView : UserControl
    {
        public ValueEditItemView()
        {
            InitializeComponent();
        }

        private void TouchFont_Button_Click(object sender, RoutedEventArgs e)
        {
            ProjectWindow projectWindow = null;
            ProjectViewModel projVm = null;
            TouchControlItemView view = null;
            TouchControlItemViewModel vmTouchControlItem = null;
            ValueEditControlViewModel vmValueEditCtrl = null;
            TouchPageValueEditItem modelValueEdit = null;

            // The selected item lives on the enclosing item view's view model, not on this
            // control.
            view = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            if (view != null)
            {
                vmTouchControlItem = view.DataContext as TouchControlItemViewModel;
            }
            if (vmTouchControlItem != null && vmTouchControlItem.SelectedItemVm != null)
            {
                // Both casts must succeed; a selected item of another control type stops the
                // handler at the check below.
                vmValueEditCtrl = vmTouchControlItem.SelectedItemVm as ValueEditControlViewModel;
                modelValueEdit = vmTouchControlItem.SelectedItemVm.ModelItem as TouchPageValueEditItem;
            }
            if (vmValueEditCtrl == null || modelValueEdit == null)
            {
                return;
            }
            // The project window is searched for upward from the item view.
            if ((projectWindow = MyLogicalTreeHelper.FindAncestor<ProjectWindow>(view)) != null)
            {
                projVm = projectWindow.DataContext as ProjectViewModel;
            }
            if (projVm == null)
            {
                return;
            }
            // The merged current-page background is rebuilt before the font dialog is configured.
            projVm.BuildMergedCurrentPageBkImageToCompile();

            TouchFontsDlg touchFontsDlg = new TouchFontsDlg();
            touchFontsDlg.Owner = projectWindow;

            TouchFontsViewModel vm = touchFontsDlg.DataContext as TouchFontsViewModel;
            // The dialog's view model receives the image path, project, page, control view model
            // and model item, and PostInit runs last, after all of them are set.
            vm.InternalImagePath = projVm.GetInternalImagePath();
            vm.PrjVm = projVm;
            vm.CurrentPage = vmTouchControlItem.SelectedPage;
            vm.ControlVm = vmValueEditCtrl;
            vm.ModelItem = modelValueEdit;
            vm.PostInit();

            touchFontsDlg.ShowDialog();
            // Once the modal dialog closes, its DataContext is cleared so it no longer refers to
            // the view model.
            touchFontsDlg.DataContext = null;
            touchFontsDlg = null;
        }

        private void TextColor_Button_Click(object sender, RoutedEventArgs e)
        {
            TouchControlItemView view = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            TouchControlItemViewModel vmTouchControlItem = null;
            TouchPageValueEditItem modelValueEdit = null;
            if (view != null)
            {
                vmTouchControlItem = view.DataContext as TouchControlItemViewModel;
            }
            if (vmTouchControlItem != null && vmTouchControlItem.SelectedItemVm != null)
            {
                modelValueEdit = vmTouchControlItem.SelectedItemVm.ModelItem as TouchPageValueEditItem;
            }
            // An item with an empty TextColorName opens no dialog, so it cannot be given a text
            // color from here.
            if (modelValueEdit == null || String.IsNullOrEmpty(modelValueEdit.TextColorName))
            {
                return;
            }
            ColorPickerDialog colorPickerDialog = new ColorPickerDialog();
            colorPickerDialog.StartingColorName = modelValueEdit.TextColorName;
            colorPickerDialog.Owner = MyLogicalTreeHelper.FindAncestor<Window>(view);
            bool? choice = colorPickerDialog.ShowDialog();
            // Only a confirmed choice replaces the item's TextColorName.
            if (choice.HasValue && choice.Value == true)
            {
                modelValueEdit.TextColorName = colorPickerDialog.SelectedColorName;
            }
        }

        /// <summary>
        /// Unlike the font button, this needs only the model item, not the project window.
        /// </summary>
        private void SetPointEdit_Button_Click(object sender, RoutedEventArgs e)
        {
            SetPointsEditDlg setPointsEditDlg ;
            TouchControlItemView view = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            TouchControlItemViewModel vmTouchControlItem = null;
            TouchPageValueEditItem modelValueEdit = null;
            if (view != null)
            {
                vmTouchControlItem = view.DataContext as TouchControlItemViewModel;
            }
            if (vmTouchControlItem != null && vmTouchControlItem.SelectedItemVm != null)
            {
                modelValueEdit = vmTouchControlItem.SelectedItemVm.ModelItem as TouchPageValueEditItem;
            }
            if (modelValueEdit == null)
            {
                return;
            }
            setPointsEditDlg = new SetPointsEditDlg();
            SetPointsEditViewModel vm = setPointsEditDlg.DataContext as SetPointsEditViewModel;
            vm.ModelItem = modelValueEdit;
            // PostInit runs after ModelItem is set.
            vm.PostInit();
            // The owner is the nearest Window above the item view.
            setPointsEditDlg.Owner = MyLogicalTreeHelper.FindAncestor<Window>(view);
            setPointsEditDlg.ShowDialog();
            setPointsEditDlg.DataContext = null;
            setPointsEditDlg = null;
        }
    }
}
