/*
 * Handles the image button of a slider-view item editor. A click opens a ControlImageEditDlg for
 * the ImageAndTextInfoList entry whose index is the digit suffix of the button's name. The
 * selected TouchPageControlItem is found through the enclosing TouchControlItemView, and the
 * ProjectViewModel through the enclosing ProjectWindow. When the dialog is accepted, the slider
 * view's width and knob are adjusted to the new image before change notifications are raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for SliderViewItemView.xaml
    /// </summary>
    public partial class SliderViewItemView : UserControl
    {
        public SliderViewItemView()
        {
            InitializeComponent();
        }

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
            // The index is everything from the first digit onward: a name like ImageBtn0 gives 0.
            // Digits followed by letters fail to parse and end the click.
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
            // The handler stops unless the ancestor view, its view model and SelectedItemVm exist
            // and ModelItem is a TouchPageControlItem.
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
                // Only the upper bound needs checking, since a parsed digit suffix is never
                // negative. With one entry, only index 0 passes.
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
            // The page background build above has already run, even if the handler returns below
            // without showing the dialog.
            controlImageEditDlg.Owner = rootWindow;
            // Transfer data to new Dialog
            ViewModels.ControlImageEditViewModel controlImageEditVM = controlImageEditDlg.DataContext as ViewModels.ControlImageEditViewModel;
            if ( controlImageEditVM == null)
            {
                return;
            }
            // The external image folder uses the project's LastExternalImagePath once it is
            // non-empty, and otherwise the control's ImageResourcePath. The project value is
            // refreshed from the dialog on OK.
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
            // Called after every input above has been set, so it works with all of them.
            controlImageEditVM.PostInit();

            // Start it
            controlImageEditDlg.ShowDialog();

            // Take values back to VM
            // Check or abort or ok pressed
            bool res = false;
            // Only true counts as OK; false and null fall into the abort branch, which does
            // nothing.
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
                // Adjust slider view width and knob to new image
                Controls.ViewModels.SliderViewControlViewModel sliderVm;
                sliderVm = controlItemViewModel.SelectedItemVm as Controls.ViewModels.SliderViewControlViewModel;
                if (sliderVm != null)
                {
                    // Runs only when SelectedItemVm is a SliderViewControlViewModel. For any other
                    // type, both the width and knob steps are skipped and the notifications below
                    // still fire.
                    sliderVm.AdjustSliderViewWidth();
                    sliderVm.SyncSloderKnob();
                }

                Console.Error.WriteLine("Button_Click_Image( ... with file: " + selectedControlItem.ImageAndTextInfoList[imageAndTextInfoIdx].InternalBkImageFile);

                string prop = "InternalImagePath";
                // "Internal" matches the unmerged InternalBkImageFile logged above, since no merge
                // runs in this handler.
                selectedControlItem.FireInternalControlTextFilePathesChanged("Internal");
                controlItemViewModel.RaisePropertyChanged(prop);
            }

            controlImageEditDlg.DataContext = null; // tell 'IDataErrorInfo' to remove itself from VM
            controlImageEditDlg = null;
        }
    }
}
