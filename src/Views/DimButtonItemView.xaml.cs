/*
 * Edits the selected TouchPageControlItem of the dim-button panel through modal dialogs. The image
 * handler reads a slot index from the digits in the clicked button's name. It then walks up to the
 * enclosing TouchControlItemView, its view model, the project window and that window's
 * ProjectViewModel, fills a ControlImageAndTextEditDlg view model and shows the dialog. On
 * acceptance it stores the last external image path on the project, merges the control's
 * background image for that slot and raises change notifications so bindings refresh. The color
 * handler opens a ColorPickerDialog for the pressed-state effect color and writes the pick back
 * only on a true result.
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
    /// Interaction logic for DimButtonItemView.xaml
    /// </summary>
    public partial class DimButtonItemView : UserControl
    {
        public DimButtonItemView()
        {
            this.InitializeComponent();
        }

        // Button_Click_Image
        private void Button_Click_Image(object sender, RoutedEventArgs e)
        {
            #region Obatin index
            // Only a Button sender carries the Name the index is read from; any other sender ends
            // the handler.
            Button button = sender as Button;
            if (null == button) { return; }
            String strIdx = button.Name;
            #region Find the first number in the Button.Name
            // Everything from the first digit on must parse as an int. For example, ImgBtn2 finds
            // the digit at position 6 and the substring "2", giving slot 2. Img2Btn gives "2Btn",
            // which fails TryParse and returns. A name with no digit returns at once, and so does
            // one whose digits overflow an int.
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
            TouchPageControlItem tpci = null;
            if (null != tcimView)
            {
                tcimvm = tcimView.DataContext as TouchControlItemViewModel;
            }
            if ((null != tcimvm)
                && (null != tcimvm.SelectedItemVm)
            )
            {
                tpci = tcimvm.SelectedItemVm.ModelItem as TouchPageControlItem;
            }
            if (null != tpci)
            {
                // The project window is looked up only after a model item was found. A non-null
                // prjvm below therefore also guarantees that tpci and tcimvm are non-null.
                if (null != (prjWnd = MyLogicalTreeHelper.FindAncestor<ProjectWindow>(tcimView)))
                {
                    prjvm = prjWnd.DataContext as ProjectViewModel;
                }
            }
            #endregion Obtain EditDlg's Owner
            #region Assert
            if (null == prjvm) { return; }
            // The parsed index is never negative, because the parsed text starts with a digit. It
            // must be below the count: with two entries, slots 0 and 1 pass and slot 2 returns
            // here.
            if (tpci.ImageAndTextInfoList.Count <= ControlImageAndTextInfoIdx)
            {
                return;
            }
            ControlImageAndTextInfo ImgAndTextInfo = tpci.ImageAndTextInfoList[ControlImageAndTextInfoIdx];
            if (null == ImgAndTextInfo) { return; }
            #endregion Assert
            #region Create and Show the EditDlg
            // Every click that passes the checks makes this call before the dialog exists,
            // including clicks the user then cancels.
            prjvm.BuildMergedCurrentPageBkImageToCompile();
            ControlImageAndTextEditDlg EditDlg = new ControlImageAndTextEditDlg();
            EditDlg.Owner = prjWnd;
            ControlImageAndTextEditViewModel EditDlgViewModel = EditDlg.DataContext as ControlImageAndTextEditViewModel;
            if (null == EditDlgViewModel) { return; }
            EditDlgViewModel.InternalImagePath = prjvm.GetInternalImagePath();
            // A null or empty project path falls back to the control view model's image resource
            // path, so the dialog is always seeded with one of the two.
            EditDlgViewModel.LastExternalImagePath = String.IsNullOrEmpty(prjvm.LastExternalImagePath) ?
                tcimvm.ImageResourcePath :
                prjvm.LastExternalImagePath;
            EditDlgViewModel.PageBgImageStretchMode = System.Windows.Media.Stretch.None;
            EditDlgViewModel.PrjVm = prjvm;
            EditDlgViewModel.CurrentPage = tcimvm.SelectedPage;
            EditDlgViewModel.ControlImageAndTextInfoIdx = ControlImageAndTextInfoIdx;
            EditDlgViewModel.ControlImageAndTextInfo = ImgAndTextInfo;
            EditDlgViewModel.ResourcePath = tcimvm.ImageResourcePath;
            EditDlgViewModel.ModelItem = tpci;
            // PostInit comes only after every property above is assigned, so whatever it reads is
            // already in place.
            EditDlgViewModel.PostInit();
            EditDlg.ShowDialog();
            #endregion Create and Show the EditDlg
            #region Handle the result.
            // Only a DialogResult of true sets bHandle. False and null both leave it false, so the
            // project path and the model stay untouched.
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
                // Copying the path back matters because each image handler seeds the dialog from
                // prjvm.LastExternalImagePath. The next dialog therefore starts where this one
                // ended.
                prjvm.LastExternalImagePath = EditDlgViewModel.LastExternalImagePath;
                #region Call prjvm.MergeControlBkImageToCompile(...)
                // The merge runs before the log line and the notifications, which read the
                // InternalMergedBkImageFile of this same slot.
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
            // Detaches the edit view model from the closed dialog once its values have been read
            // back.
            EditDlg.DataContext = null;
            EditDlg = null;
        }
        // Button_Click_Image

        // BtnDownEffectColor_Button_Click
        private void BtnDownEffectColor_Button_Click(object sender, RoutedEventArgs e)
        {
            #region Obtain TouchControlItemView Parent
            // A missing ancestor, a missing view model or selected item, or a model that is not a
            // TouchPageControlItem all leave modelitem null and return below.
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
            // Only null stops here; an empty name still opens the picker.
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
