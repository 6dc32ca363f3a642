/*
 * Lets the user pick the pressed-state effect color of the selected touch control. The one handler
 * walks up from this panel to the enclosing TouchControlItemView and takes that view's view model.
 * From its SelectedItemVm it takes the model item and returns early unless that is a
 * TouchPageControlItem with a non-null color name. Otherwise it opens a modal ColorPickerDialog
 * seeded with the current name, and it writes the chosen name back only when the dialog returns
 * true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TouchDesigner.ViewModels;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.Models;
using TouchDesigner.Helper;
using TouchDesigner.Windows;
using TouchDesigner.CustomControls;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for ColorEditItemView.xaml
    /// </summary>
    public partial class ColorEditItemView : UserControl
    {
        public ColorEditItemView()
        {
            this.InitializeComponent();
        }

        // BtnDownEffectColor_Button_Click
        private void BtnDownEffectColor_Button_Click(object sender, RoutedEventArgs e)
        {
            #region Obtain TouchControlItemView Parent
            // Null when this panel is not hosted under a TouchControlItemView; the null then
            // carries through each step below and ends in the early return.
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
            // The view cannot be null at this point, because a null view leaves modelitem null and
            // returns above.
            ColorDlg.Owner = MyLogicalTreeHelper.FindAncestor<Window>(touchControlItemView);
            bool? result = ColorDlg.ShowDialog();
            // true.Equals on a bool? is false for both a false and a null result, so cancelling or
            // closing the dialog leaves the model unchanged.
            if (true.Equals(result))
            {
                modelitem.BtnDownEffectColorName = ColorDlg.SelectedColorName;
            }
            #endregion Bring up the color picker dialog
        }
        // BtnDownEffectColor_Button_Click
    }
}
