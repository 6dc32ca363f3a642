/*
 * Edits link-menu items through modal dialogs. The image handler reads a slot index from the
 * digits in the clicked button's name. It takes the item to edit from that button's own
 * LinkMenuSubItemControlViewModel, so each sub-item button edits its own TouchPageLinkMenuSubItem.
 * The enclosing TouchControlItemView still supplies the project window, the image resource path
 * and the current page. On acceptance the handler saves the last external image path, merges the
 * sub-item's background image and raises change notifications. The color handler edits the
 * pressed-state effect color of the selected TouchPageControlItem instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TouchDesigner.ViewModels;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.Models;
using TouchDesigner.Helper;
using TouchDesigner.Windows;
using TouchDesigner.CustomControls;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for LinkMenuItemView.xaml
    /// </summary>
    public partial class LinkMenuItemView : UserControl
    {
        public LinkMenuItemView()
        {
            this.InitializeComponent();
        }

        // Button_Click_Image
        private void Button_Click_Image(object sender, RoutedEventArgs e)
        {
            #region Obatin index
            // Only a Button sender has the Name and DataContext this handler relies on; any other
            // sender ends it.
            Button button = sender as Button;
            if (null == button) { return; }
            String strIdx = button.Name;
            #region Find the first number in the Button.Name
            // The index is the text from the first digit on. For example, MenuImg1 gives "1" and
            // slot 1. Img1Btn gives "1Btn", which fails TryParse below and returns, as does a name
            // with no digit or with digits that overflow an int.
            int nIdxToFirstNum = strIdx.IndexOfAny("0123456789".ToCharArray());
            if (-1 == nIdxToFirstNum) { return; }
            strIdx = strIdx.Substring(nIdxToFirstNum);
            #endregion Find the first number in the Button.Name
            int ControlImageAndTextInfoIdx;
            if (!int.TryParse(strIdx, out ControlImageAndTextInfoIdx)) { return; }
            #endregion Obatin index
            #region Obtain EditDlg's Owner
            ProjectWindow prjWnd = null;
            ProjectViewModel prjvm = null;
            TouchControlItemView tcimView = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            TouchControlItemViewModel tcimvm = null;
            LinkMenuSubItemControlViewModel lmsivm = null;
            TouchPageLinkMenuSubItem tpci = null;
            if (null != tcimView)
            {
                tcimvm = tcimView.DataContext as TouchControlItemViewModel;
            }
            #region Obtain lmsivm and tpci
            // The model comes from the clicked button's own DataContext, not from SelectedItemVm,
            // which ties the edit to the sub-item that button is bound to.
            lmsivm = button.DataContext as LinkMenuSubItemControlViewModel;
            if (null != lmsivm)
            {
                tpci = lmsivm.ModelItem as TouchPageLinkMenuSubItem;
            }
            #endregion Obtain lmsivm and tpci
            if (null != tpci)
            {
                // This lookup runs only when tpci was found. A non-null prjvm below therefore also
                // means lmsivm and tpci are set. The window is searched from tcimView, not from
                // the button.
                if (null != (prjWnd = MyLogicalTreeHelper.FindAncestor<ProjectWindow>(tcimView)))
                {
                    prjvm = prjWnd.DataContext as ProjectViewModel;
                }
            }
            #endregion Obtain EditDlg's Owner
            #region Assert
            if (null == prjvm) { return; }
            // The index is never negative, because it was parsed from text starting with a digit.
            // With three entries, slots 0 to 2 pass and slot 3 returns.
            if (tpci.ImageAndTextInfoList.Count <= ControlImageAndTextInfoIdx)
            {
                return;
            }
            ControlImageAndTextInfo ImgAndTextInfo = tpci.ImageAndTextInfoList[ControlImageAndTextInfoIdx];
            if (null == ImgAndTextInfo) { return; }
            #endregion Assert
            #region Create and Show the EditDlg
            // Every click that passes the checks makes this call before the dialog exists, even
            // when the user then cancels.
            prjvm.BuildMergedCurrentPageBkImageToCompile();
            ControlImageAndTextEditDlg EditDlg = new ControlImageAndTextEditDlg();
            EditDlg.Owner = prjWnd;
            ControlImageAndTextEditViewModel EditDlgViewModel = EditDlg.DataContext as ControlImageAndTextEditViewModel;
            if (null == EditDlgViewModel) { return; }
            #region Verify original absolute position (and size) is set.
            // Called after all checks and before the edit view model is filled. It therefore runs
            // on every click that will show the dialog, whatever the user chooses there.
            lmsivm.AdjustAbsolutePagePositionAndSize();
            #endregion Verify original absolute position (and size) is set.
            EditDlgViewModel.InternalImagePath = prjvm.GetInternalImagePath();
            // A null or empty project path falls back to the control view model's image resource
            // path.
            EditDlgViewModel.LastExternalImagePath = String.IsNullOrEmpty(prjvm.LastExternalImagePath) ?
                tcimvm.ImageResourcePath :
                prjvm.LastExternalImagePath;
            EditDlgViewModel.PageBgImageStretchMode = System.Windows.Media.Stretch.None;
            EditDlgViewModel.PrjVm = prjvm;
            EditDlgViewModel.CurrentPage = tcimvm.SelectedPage;
            EditDlgViewModel.ControlImageAndTextInfoIdx = ControlImageAndTextInfoIdx;
            EditDlgViewModel.ControlImageAndTextInfo = ImgAndTextInfo;
            EditDlgViewModel.ResourcePath = tcimvm.ImageResourcePath;
            // ModelItem is the link sub-item here. The dialog and the merge below therefore work
            // on the sub-item's ImageAndTextInfoList, not on the selected control's list.
            EditDlgViewModel.ModelItem = tpci;
            // PostInit comes only after every property above is assigned, so what it reads is
            // already set.
            EditDlgViewModel.PostInit();
            EditDlg.ShowDialog();
            #endregion Create and Show the EditDlg
            #region Handle the result.
            // Only a DialogResult of true sets bHandle; false and null both leave the project and
            // sub-item untouched.
            bool bHandle = false;

            if (
                EditDlg.DialogResult.HasValue
            )
            {
                if (EditDlg.DialogResult.Value)
                {
                    bHandle = true;
                }
            }
            else
            {
                bHandle = false;
            }

            if (bHandle)
            {
                // The next image dialog opened from any of these panels seeds its path from this
                // value, so it starts where this one ended.
                prjvm.LastExternalImagePath = EditDlgViewModel.LastExternalImagePath;
                #region Call prjvm.MergeControlBkImageToCompile(...)
                // The merge is given the sub-item and the slot index. The log line and
                // notifications that follow read the merged file it leaves on that slot.
                prjvm.MergeControlBkImageToCompile(tpci, ControlImageAndTextInfoIdx);
                Console.Error.WriteLine("Button_Click_Image( ... with file: "
                    + tpci.ImageAndTextInfoList[ControlImageAndTextInfoIdx].InternalMergedBkImageFile
                    );
                #endregion Call prjvm.MergeControlBkImageToCompile(...)
                #region Force to re-bind InternalMergedBkImageFile DatagContext
                String pn = "InternalImagePath";
                tpci.FireInternalControlTextFilePathesChanged("InternalMerged");
                tcimvm.RaisePropertyChanged(pn);
                #endregion Force to re-bind InternalMergedBkImageFile DatagContext
            }
            #endregion Handle the result
            // Detaches the edit view model from the closed dialog once its results have been read
            // back.
            EditDlg.DataContext = null;
            EditDlg = null;
        }
        // Button_Click_Image

        // BtnDownEffectColor_Button_Click
        private void BtnDownEffectColor_Button_Click(object sender, RoutedEventArgs e)
        {
            #region Obtain TouchControlItemView Parent
            // Unlike the image handler, this one edits the control selected in the
            // TouchControlItemView, not the sub-item bound to the clicked button.
            TouchControlItemView touchControlItemView = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            #endregion Obtain TouchControlItemView Parent
            #region Obtain TouchControlItemView DataContext
            TouchControlItemViewModel touchControlItemViewModel = null;
            if (null != touchControlItemView)
            {
                touchControlItemViewModel = touchControlItemView.DataContext as TouchControlItemViewModel;
            }
            #endregion Obtain TouchControlItemView DataContext
            #region Obtain ModelItem
            TouchPageControlItem modelitem = null;
            if ((null != touchControlItemViewModel)
                && (null != touchControlItemViewModel.SelectedItemVm)
            )
            {
                modelitem = touchControlItemViewModel.SelectedItemVm.ModelItem as TouchPageControlItem;
            }
            #endregion Obtain ModelItem
            #region Assert
            if (null == modelitem)
            {
                return;
            }
            // Only a null name stops here; an empty name still opens the picker.
            if (null == modelitem.BtnDownEffectColorName)
            {
                return;
            }
            #endregion Assert
            #region Bring up the color picker dialog
            ColorPickerDialog ColorDlg = new ColorPickerDialog();
            ColorDlg.StartingColorName = modelitem.BtnDownEffectColorName;
            ColorDlg.Owner = MyLogicalTreeHelper.FindAncestor<Window>(touchControlItemView);
            bool? result = ColorDlg.ShowDialog();
            // A null result from closing the dialog counts as false, just like cancelling.
            if (true.Equals(result))
            {
                modelitem.BtnDownEffectColorName = ColorDlg.SelectedColorName;
            }
            #endregion Bring up the color picker dialog
        }
        // BtnDownEffectColor_Button_Click
    }
}
