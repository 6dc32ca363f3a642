/*
 * Handles the buttons of a slider item editor, which are of three kinds. Image buttons open a
 * ControlImageEditDlg for one ImageAndTextInfoList entry of the selected control item. One button
 * picks the button-down effect color, and two buttons pick the slider's slot up and slot down
 * colors. Every handler finds its data through the TouchControlItemView that FindAncestor returns
 * for this control and the model item of that view model's SelectedItemVm, and returns silently
 * when any part is missing. An accepted image edit resyncs the slider knob before change
 * notifications are raised, and it works with the plain, unmerged internal background file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for SliderItemView.xaml
    /// </summary>
    public partial class SliderItemView : UserControl
    {
        public SliderItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared handler for the image buttons. The ImageAndTextInfoList index is encoded as the
        /// trailing digits of the button's Name.
        /// </summary>
        private void Button_Click_Image(object sender, RoutedEventArgs e)
        {
            Windows.ControlImageEditDlg controlImageEditDlg;

            // Get the button that was clicked
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }
            // Get ImageAndTextInfo idx of button name
            string name = button.Name;
            // For a name like SliderImg10, the first digit is at position 9, the substring "10" is
            // parsed and the index is 10. Letters after the digits make TryParse fail, and the
            // click is ignored.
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
            // The handler continues only if the ancestor view, its view model and SelectedItemVm
            // exist and ModelItem is a TouchPageControlItem.
            if (selectedControlItem == null)
            {
                return;
            }

            // Check for valid VM
            rootWindow = Helper.MyLogicalTreeHelper.FindAncestor<Windows.ProjectWindow>(controlItemView);
            // controlItemView is non-null here, because selectedControlItem was reached through
            // it.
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
                // The index cannot be negative, so only the upper bound is checked. With three
                // entries, a name ending in 3 returns here.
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
            controlImageEditDlg = new Windows.ControlImageEditDlg();
            // The page background build above has already run, even if the view model check below
            // returns without showing the dialog.
            controlImageEditDlg.Owner = rootWindow;
            // Transfer data to new Dialog
            ViewModels.ControlImageEditViewModel controlImageEditVM = controlImageEditDlg.DataContext as ViewModels.ControlImageEditViewModel;
            if ( controlImageEditVM == null)
            {
                return;
            }
            // The external image folder falls back to the control's ImageResourcePath until the
            // project has a non-empty LastExternalImagePath. That project value is set from the
            // dialog on each OK.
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
            // Called last, after every input above has been assigned, so it works with the
            // complete data.
            controlImageEditVM.PostInit();

            // Start it
            controlImageEditDlg.ShowDialog();

            // Take values back to VM
            // Check or abort or ok pressed
            bool res = false;
            // Only a DialogResult of true is treated as OK; false and null both fall into the
            // empty abort branch.
            if (controlImageEditDlg.DialogResult == true)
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
                // Adjust Slider knob image to slider height
                Controls.ViewModels.SliderControlViewModel sliderVm;
                // The knob is resynced only when the selected item view model is a
                // SliderControlViewModel. For any other type the cast yields null, this step is
                // skipped, and the notifications below still run.
                sliderVm = controlItemViewModel.SelectedItemVm as Controls.ViewModels.SliderControlViewModel;
                if (sliderVm != null)
                {
                    sliderVm.SyncSloderKnob();
                }

                // No merge step runs in this handler. The log shows the plain InternalBkImageFile,
                // and the "Internal" name passed to the notification below matches that file.
                Console.Error.WriteLine("Button_Click_Image( ... with file: " + selectedControlItem.ImageAndTextInfoList[imageAndTextInfoIdx].InternalBkImageFile);

                string prop = "InternalImagePath";
                // The model item reports its changed file paths, then the item view model raises
                // InternalImagePath for its own bindings.
                selectedControlItem.FireInternalControlTextFilePathesChanged("Internal");
                controlItemViewModel.RaisePropertyChanged(prop);
            }

            controlImageEditDlg.DataContext = null; // tell 'IDataErrorInfo' to remove itself from VM
            controlImageEditDlg = null;
        }

        /// <summary>
        /// Edits the button-down effect color. Only a null color name stops it; an empty name is
        /// handed to the picker as the starting color.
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
            // controlItemView is non-null here, since modelItem could only be found through it.
            dlg.Owner = Helper.MyLogicalTreeHelper.FindAncestor<Window>(controlItemView);
            bool? result = dlg.ShowDialog();
            // The model's color name is overwritten only when the picker returns true.
            if (result.HasValue && result.Value)
            {
                modelItem.BtnDownEffectColorName = dlg.SelectedColorName;
            }
        }

        /// <summary>
        /// Shared by the two slot color handlers. slotUp chooses whether SlotUpColorName or
        /// SlotDownColorName seeds the picker and receives the result. The model item must be a
        /// TouchPageSliderItem, a narrower type than the other handlers accept.
        /// </summary>
        private void EditSlotColor(bool slotUp)
        {
            // Find parent TouchControlItemView to get data of btn click
            TouchControlItemView controlItemView = null;
            ViewModels.TouchControlItemViewModel controlItemViewModel = null;
            Models.TouchPageSliderItem sliderModelItem = null;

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
                    sliderModelItem = controlItemViewModel.SelectedItemVm.ModelItem as Models.TouchPageSliderItem;
                }
            }
            // Both slot color names must be non-empty even though only one of them is edited, so
            // if either is null or empty, neither slot can be changed here. This check is stricter
            // than the button-down one, which rejects only null.
            if (sliderModelItem == null || String.IsNullOrEmpty(sliderModelItem.SlotUpColorName) || String.IsNullOrEmpty(sliderModelItem.SlotDownColorName))
            {
                return;
            }

            // Show dialog
            CustomControls.ColorPickerDialog dlg = new CustomControls.ColorPickerDialog();
            if (slotUp)
            {
                dlg.StartingColorName = sliderModelItem.SlotUpColorName;
            }
            else
            {
                dlg.StartingColorName = sliderModelItem.SlotDownColorName;
            }
            dlg.Owner = Helper.MyLogicalTreeHelper.FindAncestor<Window>(controlItemView);
            bool? result = dlg.ShowDialog();
            // Cancelling leaves both colors untouched. On OK, only the slot chosen by slotUp is
            // overwritten.
            if (result.HasValue && result.Value)
            {
                if (slotUp)
                {
                    sliderModelItem.SlotUpColorName = dlg.SelectedColorName;
                }
                else
                {
                    sliderModelItem.SlotDownColorName = dlg.SelectedColorName;
                }
            }

        }

        /// <summary>
        /// Edits the up slot color by passing slotUp as true.
        /// </summary>
        internal void SlotColorUp_Button_Click(object sender, RoutedEventArgs e)
        {
            EditSlotColor(true);
        }

        /// <summary>
        /// Edits the down slot color by passing slotUp as false.
        /// </summary>
        internal void SlotColorDown_Button_Click(object sender, RoutedEventArgs e)
        {
            EditSlotColor(false);
        }
    }
}
