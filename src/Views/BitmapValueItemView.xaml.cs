/*
 * Edits the images and colours of the selected control item that shows a bitmap value. A click on
 * an image button opens the image-and-text edit dialog for one entry of the item's
 * ImageAndTextInfoList. The entry's index comes from the digits in the button's name. After OK,
 * the project view model merges that entry's background image, and both the model and the control
 * view model raise change notifications. A second handler sets the button-down effect colour
 * through the colour picker.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using TouchDesigner.CustomControls;
using TouchDesigner.Windows;
using TouchDesigner.Helper;


namespace TouchDesigner.Views
{
    public partial class BitmapValueItemView : System.Windows.Controls.UserControl
    {
        public BitmapValueItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every guard below returns quietly, with no message, when the index, control view model,
        /// model item, project view model or list entry cannot be found.
        /// </summary>
        private void Button_Click_Image(object sender, System.Windows.RoutedEventArgs e)
        {
            ControlImageAndTextEditDlg imageEditDlg;

            Button btnSender = sender as Button;
            if (btnSender == null)
                return;
            string tmp;
            int imageInfoIdx;

            tmp = btnSender.Name;

            //Button3, Button10
            int posDigit = tmp.IndexOfAny("0123456789".ToCharArray());
            // A button name with no digit ends the handler.
            if (posDigit == -1)
                return;
            // Everything from the first digit to the end is kept, so "Button10" gives "10" and
            // index 10. A name such as "Btn2a" gives "2a", which TryParse rejects.
            tmp = tmp.Substring(posDigit);

            if (!Int32.TryParse(tmp, out imageInfoIdx))
                return;

            ProjectWindow prjWin = null;
            ProjectViewModel prjVm = null;
            TouchControlItemView ancestorCtrl = null;
            TouchControlItemViewModel ctrlVm = null;
            TouchPageControlItem modelItem = null;

            ancestorCtrl = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            if (ancestorCtrl != null)
                ctrlVm = ancestorCtrl.DataContext as TouchControlItemViewModel;

            if (ctrlVm != null && ctrlVm.SelectedItemVm != null)
            {
                modelItem = ctrlVm.SelectedItemVm.ModelItem as TouchPageControlItem;
            }

            if (modelItem == null)
            {
                return;
            }

            // The project window is found from the control view, not from this view, and its
            // DataContext supplies the project view model.
            prjWin = MyLogicalTreeHelper.FindAncestor<ProjectWindow>(ancestorCtrl);
            if (prjWin != null)
                prjVm = prjWin.DataContext as ProjectViewModel;

            if (prjVm == null)
                return;

            // Indexes past the end are ignored; with Count 3, index 3 returns here.
            if (modelItem.ImageAndTextInfoList.Count <= imageInfoIdx)
                return;

            ControlImageAndTextInfo clickedImgInfo = modelItem.ImageAndTextInfoList[imageInfoIdx];
            if (clickedImgInfo == null)
                return;

            // The merged page background is built before the dialog is created and set up.
            prjVm.BuildMergedCurrentPageBkImageToCompile();

            imageEditDlg = new ControlImageAndTextEditDlg();
            imageEditDlg.Owner = prjWin;
            ControlImageAndTextEditViewModel vmImageEditDlg = imageEditDlg.DataContext as ControlImageAndTextEditViewModel;
            if (vmImageEditDlg == null)
                return;

            // PostInit is called only after every property below has been assigned.
            vmImageEditDlg.InternalImagePath = prjVm.GetInternalImagePath();
            // The project's last external image folder is used first; when it is null or empty,
            // the control's image resource path is used instead.
            vmImageEditDlg.LastExternalImagePath = String.IsNullOrEmpty(prjVm.LastExternalImagePath) ? ctrlVm.ImageResourcePath : prjVm.LastExternalImagePath;
            vmImageEditDlg.PageBgImageStretchMode = System.Windows.Media.Stretch.None;
            vmImageEditDlg.PrjVm = prjVm;
            vmImageEditDlg.CurrentPage = ctrlVm.SelectedPage;
            vmImageEditDlg.ControlImageAndTextInfoIdx = imageInfoIdx;
            vmImageEditDlg.ControlImageAndTextInfo = clickedImgInfo;
            vmImageEditDlg.ResourcePath = ctrlVm.ImageResourcePath;
            vmImageEditDlg.ModelItem = modelItem;
            vmImageEditDlg.PostInit();
            
            imageEditDlg.ShowDialog();

            // DialogResult is null or false when the dialog is cancelled or closed, and then
            // nothing below is written.
            Boolean bDlgResult = false;
            if (imageEditDlg.DialogResult.HasValue)
            {
                if (imageEditDlg.DialogResult.Value)
                {
                    bDlgResult = true;
                }
            }
            else
            {
                bDlgResult = false;
            }
            if (bDlgResult)
            {
                // Saving the folder chosen in the dialog back to the project means the next dialog
                // opens there.
                prjVm.LastExternalImagePath = vmImageEditDlg.LastExternalImagePath;

                // The merge runs for the single edited entry, and the log line reads the merged
                // file of that same entry.
                prjVm.MergeControlBkImageToCompile(modelItem, imageInfoIdx);

                System.Console.Error.WriteLine("Button_Click_Image( ... with file: " + modelItem.ImageAndTextInfoList[imageInfoIdx].InternalMergedBkImageFile);		 	

                String propertyName = "InternalImagePath";

                // The model notification runs first, then the control view model raises
                // InternalImagePath so bindings refresh.
                modelItem.FireInternalControlTextFilePathesChanged("InternalMerged");
                ctrlVm.RaisePropertyChanged(propertyName);
                
            }
            // The DataContext is cleared once the dialog has closed, whatever its result.
            imageEditDlg.DataContext = null;
            imageEditDlg = null;
        }

        /// <summary>
        /// Only a null BtnDownEffectColorName blocks the picker; an empty name still opens it.
        /// </summary>
        private void BtnDownEffectColor_Button_Click(object sender, RoutedEventArgs e)
        {
            TouchControlItemViewModel vm = null;
            TouchPageControlItem model_item = null;
            TouchControlItemView ancestor = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            if (ancestor != null)
                vm = ancestor.DataContext as TouchControlItemViewModel;
            if (vm != null && vm.SelectedItemVm != null)
                model_item = vm.SelectedItemVm.ModelItem as TouchPageControlItem;

            if (model_item == null || model_item.BtnDownEffectColorName == null)
                return;

            ColorPickerDialog dlg = new ColorPickerDialog();
            dlg.StartingColorName = model_item.BtnDownEffectColorName;
            dlg.Owner = MyLogicalTreeHelper.FindAncestor<System.Windows.Window>(ancestor);

            var res = dlg.ShowDialog();
            if (res.HasValue && res.Value)
            {
                model_item.BtnDownEffectColorName = dlg.SelectedColorName;
            }
        }
    } //End of class
}
