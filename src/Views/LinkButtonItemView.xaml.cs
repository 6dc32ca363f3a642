/*
 * Handles the buttons of a link-button item editor: image buttons open an image-and-text edit
 * dialog for one entry of the selected control item, and another button opens a color picker for
 * its button-down effect color. Both handlers reach their data the same way, through the
 * TouchControlItemView that FindAncestor returns for this control and its view model's
 * SelectedItemVm.ModelItem. The image handler also needs the ProjectViewModel of the enclosing
 * ProjectWindow. Any missing link in that chain makes a handler return without doing anything.
 * After an accepted image edit, the project merges the control's background image and change
 * notifications are raised so bindings see the new file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for LinkButtonItemView.xaml
    /// </summary>
    public partial class LinkButtonItemView : UserControl
    {
        public LinkButtonItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared click handler for the image buttons. Which entry of ImageAndTextInfoList to edit
        /// is taken from the digits in the button's Name, so a new image button only works if its
        /// name follows that pattern.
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
            // The index is the text from the first digit to the end of the name. For a name like
            // BtnImage2, the first digit is at position 8, "2" is parsed and the index is 2. A
            // name with letters after its digits, such as Btn1Image, fails TryParse and the click
            // is ignored.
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
            // The model item is reached only when the ancestor view, its view model and
            // SelectedItemVm all exist and ModelItem is a TouchPageControlItem.
            if (selectedControlItem == null)
            {
                return;
            }

            // Check for valid VM
            rootWindow = Helper.MyLogicalTreeHelper.FindAncestor<Windows.ProjectWindow>(controlItemView);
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
                // The parsed index starts with a digit and so is never negative, which makes this
                // upper bound the only range check. With two entries, Count is 2 and a button
                // whose name ends in 2 returns here, leaving 0 and 1 as the valid indices.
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
            // The page background build above has already run by this point, even when the view
            // model check below fails and no dialog is shown.
            controlImageAndTextEditDlg.Owner = rootWindow;
            // Transfer data to new Dialog
            ViewModels.ControlImageAndTextEditViewModel controlImageEditVM = controlImageAndTextEditDlg.DataContext as ViewModels.ControlImageAndTextEditViewModel;
            if (controlImageEditVM == null)
            {
                return;
            }
            // The external image folder falls back to the control's ImageResourcePath while the
            // project's LastExternalImagePath is null or empty. On OK the project value is copied
            // back from the dialog and is preferred on later clicks if it is non-empty.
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
            // Called only after every input above has been assigned, so it works with the complete
            // set of values.
            controlImageEditVM.PostInit();

            // Start it
            controlImageAndTextEditDlg.ShowDialog();

            // Take values back to VM
            // Check or abort or ok pressed
            bool res = false;
            // ShowDialog blocks until the dialog closes. Only a DialogResult of true counts as OK,
            // so false and null both take the abort branch, which changes nothing.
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
                // refresh finds the new InternalMergedBkImageFile. The "InternalMerged" name
                // passed below matches this merged file.
                prjVM.MergeControlBkImageToCompile(selectedControlItem, imageAndTextInfoIdx);

                Console.Error.WriteLine("Button_Click_Image( ... with file: " + selectedControlItem.ImageAndTextInfoList[imageAndTextInfoIdx].InternalMergedBkImageFile);

                string prop = "InternalImagePath";
                // Two separate notifications are raised: the model item reports its changed file
                // paths, and the item view model raises InternalImagePath for its own bindings.
                selectedControlItem.FireInternalControlTextFilePathesChanged("InternalMerged");
                controlItemViewModel.RaisePropertyChanged(prop);
            }

            controlImageAndTextEditDlg.DataContext = null; // tell 'IDataErrorInfo' to remove itself from VM
            controlImageAndTextEditDlg = null;
        }

        /// <summary>
        /// Lets the user pick the button-down effect color. Only a null BtnDownEffectColorName
        /// blocks the dialog; an empty name is still passed to the picker as the starting color.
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
            // controlItemView cannot be null here, since modelItem was only reached through it.
            dlg.Owner = Helper.MyLogicalTreeHelper.FindAncestor<Window>(controlItemView);
            bool? result = dlg.ShowDialog();
            // The model's color name changes only on a true result; cancelling or closing leaves
            // it as it was.
            if (result.HasValue && result.Value)
            {
                modelItem.BtnDownEffectColorName = dlg.SelectedColorName;
            }
        }
    }
}
