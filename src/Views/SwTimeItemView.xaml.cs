/*
 * Handles the buttons of a switch-time item editor. Image buttons open an image-and-text edit
 * dialog for one ImageAndTextInfoList entry of the selected control, and another button picks the
 * button-down effect color. Both handlers reach the selected TouchPageControlItem through the
 * TouchControlItemView that FindAncestor returns and its view model's SelectedItemVm, and return
 * silently when anything in that chain is missing. The image handler also needs the
 * ProjectViewModel of the enclosing ProjectWindow. On OK it merges the control's background image
 * through the project and then raises notifications that name the merged file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for SwTimeItemView.xaml
    /// </summary>
    public partial class SwTimeItemView : UserControl
    {
        public SwTimeItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared image button handler. The entry to edit is chosen by the digits that end the
        /// button's Name.
        /// </summary>
        private void Button_Click_Image(object sender, RoutedEventArgs e)
        {
            Windows.ControlImageAndTextEditDlg controlImageAndTextEditDlg;

            // Get the button that was clicked
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            // Get ImageAndTextInfo idx of button name
            string name = button.Name;
            // For a name like SwTimeImg1, the first digit is at position 9, "1" is parsed and the
            // index is 1. Any letters after the digits make parsing fail, and the click is
            // ignored.
            int nameNumberIdx = name.IndexOfAny("0123456789".ToCharArray());
            if (nameNumberIdx == -1)  // Not found
            {
                return;
            }
            name = name.Substring(nameNumberIdx);
            int imageAndTextInfoIdx;
            if (!Int32.TryParse(name, out imageAndTextInfoIdx))
            {
                return;
            }

            // Find parent TouchControlItemView to get data of btn click
            Windows.ProjectWindow rootWindow = null;
            TouchControlItemView controlItemView = null;
            ViewModels.TouchControlItemViewModel controlItemViewModel = null;
            Models.TouchPageControlItem selectedControlItem = null; // Item user choosed in View
            ViewModels.ProjectViewModel prjVM = null;

            // Check for still valid data
            controlItemView = Helper.MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            if (controlItemView != null)
            {
                controlItemViewModel = controlItemView.DataContext as ViewModels.TouchControlItemViewModel;
            }
            if (controlItemViewModel != null)
            {
                if (controlItemViewModel.SelectedItemVm != null)
                {
                    selectedControlItem = controlItemViewModel.SelectedItemVm.ModelItem as Models.TouchPageControlItem;
                }
            }
            // The handler goes on only if the ancestor view, its view model and SelectedItemVm
            // exist and ModelItem is a TouchPageControlItem.
            if (selectedControlItem == null)
            {
                return;
            }

            // Check for valid VM
            rootWindow = Helper.MyLogicalTreeHelper.FindAncestor<Windows.ProjectWindow>(controlItemView);
            // controlItemView is non-null here, because it was needed to reach
            // selectedControlItem.
            if (rootWindow != null)
            {
                prjVM = rootWindow.DataContext as ViewModels.ProjectViewModel;
            }
            if (prjVM == null)
            {
                return;
            }

            // Check imageandTextInfo idx against max size
            if (selectedControlItem.ImageAndTextInfoList.Count <= imageAndTextInfoIdx)
            {
                // The index is never negative, so this upper bound is the only range check. With
                // two entries, only 0 and 1 get past it.
                return;
            }

            // Check imageAndTextInfo for valid data
            Models.ControlImageAndTextInfo imageAndTextInfo = selectedControlItem.ImageAndTextInfoList[imageAndTextInfoIdx];
            if (imageAndTextInfo == null)
            {
                return;
            }

            // Set current page background to get right color
            prjVM.BuildMergedCurrentPageBkImageToCompile();

            // Init DialogWindow with current data
            controlImageAndTextEditDlg = new Windows.ControlImageAndTextEditDlg();
            // The page background build above has already run, even if the view model check below
            // ends the handler before the dialog is shown.
            controlImageAndTextEditDlg.Owner = rootWindow;
            // Transfer data to new Dialog
            ViewModels.ControlImageAndTextEditViewModel controlImageEditVM = controlImageAndTextEditDlg.DataContext as ViewModels.ControlImageAndTextEditViewModel;
            if (controlImageEditVM == null)
            {
                return;
            }
            // The external image folder falls back to the control's ImageResourcePath while the
            // project's LastExternalImagePath is null or empty. The project value is replaced from
            // the dialog on OK.
            controlImageEditVM.InternalImagePath = prjVM.GetInternalImagePath();
            // Switch between selected and global
            controlImageEditVM.LastExternalImagePath = String.IsNullOrEmpty(prjVM.LastExternalImagePath) ? controlItemViewModel.ImageResourcePath : prjVM.LastExternalImagePath;
            controlImageEditVM.PageBgImageStretchMode = Stretch.None; // Default
            controlImageEditVM.PrjVm = prjVM;
            controlImageEditVM.CurrentPage = controlItemViewModel.SelectedPage;
            controlImageEditVM.ControlImageAndTextInfoIdx = imageAndTextInfoIdx;
            controlImageEditVM.ControlImageAndTextInfo = imageAndTextInfo;
            controlImageEditVM.ResourcePath = controlItemViewModel.ImageResourcePath;
            controlImageEditVM.ModelItem = selectedControlItem;
            // Called only after all inputs above are assigned, so it works with the complete data.
            controlImageEditVM.PostInit();

            // Start it
            controlImageAndTextEditDlg.ShowDialog();

            // Take values back to VM
            // Check or abort or ok pressed
            bool res = false;
            // Only a DialogResult of true is treated as OK; false and null take the empty abort
            // branch.
            if (controlImageAndTextEditDlg.DialogResult == true)
            {
                res = true;
            }
            if (!res)
            {
                // Abort
            }
            else
            {
                // OK
                prjVM.LastExternalImagePath = controlImageEditVM.LastExternalImagePath;

                // The merged background is built before the notifications below, so whatever they
                // refresh finds the new InternalMergedBkImageFile named in the log line.
                prjVM.MergeControlBkImageToCompile(selectedControlItem, imageAndTextInfoIdx);

                Console.Error.WriteLine("Button_Click_Image( ... with file: " + selectedControlItem.ImageAndTextInfoList[imageAndTextInfoIdx].InternalMergedBkImageFile);

                string prop = "InternalImagePath";
                // "InternalMerged" matches the merged file built above. The item view model then
                // raises InternalImagePath for its own bindings.
                selectedControlItem.FireInternalControlTextFilePathesChanged("InternalMerged");
                controlItemViewModel.RaisePropertyChanged(prop);
            }

            controlImageAndTextEditDlg.DataContext = null; // tell 'IDataErrorInfo' to remove itself from VM
            controlImageAndTextEditDlg = null;
        }

        /// <summary>
        /// Picks the button-down effect color. Only a null name blocks the picker; an empty one is
        /// used as its starting color.
        /// </summary>
        private void BtnDownEffectColor_Button_Click(object sender, RoutedEventArgs e)
        {
            // Find parent TouchControlItemView to get data of btn click
            TouchControlItemView controlItemView = null;
            ViewModels.TouchControlItemViewModel controlItemViewModel = null;
            Models.TouchPageControlItem modelItem = null;

            // Check for still valid data
            controlItemView = Helper.MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            if (controlItemView != null)
            {
                controlItemViewModel = controlItemView.DataContext as ViewModels.TouchControlItemViewModel;
            }
            if (controlItemViewModel != null)
            {
                if (controlItemViewModel.SelectedItemVm != null)
                {
                    modelItem = controlItemViewModel.SelectedItemVm.ModelItem as Models.TouchPageControlItem;
                }
            }
            if (modelItem == null || modelItem.BtnDownEffectColorName == null)
            {
                return;
            }

            // Show dialog
            CustomControls.ColorPickerDialog dlg = new CustomControls.ColorPickerDialog();
            dlg.StartingColorName = modelItem.BtnDownEffectColorName;
            // controlItemView is non-null here, since modelItem was reached through it.
            dlg.Owner = Helper.MyLogicalTreeHelper.FindAncestor<Window>(controlItemView);
            bool? result = dlg.ShowDialog();
            // The model is updated only when the picker returns true; otherwise the color name
            // stays as it was.
            if (result.HasValue && result.Value)
            {
                modelItem.BtnDownEffectColorName = dlg.SelectedColorName;
            }
        }
    }
}
