/*
 * Edits the background color of the static item selected in the enclosing TouchStaticItemView. The
 * handler finds that view and its TouchStaticItemViewModel. It returns if no item is selected or
 * the current color name is null or empty. Otherwise it opens a modal ColorPickerDialog seeded
 * with that name and writes the pick back to the selected item's ModelItem only on a true result.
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
    /// Interaction logic for LineItemView.xaml
    /// </summary>
    public partial class LineItemView : UserControl
    {
        public LineItemView()
        {
            this.InitializeComponent();
        }

        // BgColor_Button_Click
        private void BgColor_Button_Click(object sender, RoutedEventArgs e)
        {
            #region Obtain TouchStaticItemView Parent
            // The ancestor sought here is a TouchStaticItemView, not a TouchControlItemView, and
            // the color is read from and written to its selected item's ModelItem.
            TouchStaticItemView touchStaticItemView = MyLogicalTreeHelper.FindAncestor<TouchStaticItemView>(this);
            #endregion Obtain TouchStaticItemView Parent
            #region Obtain TouchStaticItemView DataContext
            TouchStaticItemViewModel touchStaticItemViewModel = null;
            if (null != touchStaticItemView)
            {
                touchStaticItemViewModel = touchStaticItemView.DataContext as TouchStaticItemViewModel;
            }
            #endregion Obtain TouchStaticItemView DataContext
            #region Assert
            if (null == touchStaticItemViewModel)
            {
                return;
            }
            // Unlike the button-down color handlers, an empty name also returns here, so an item
            // whose name is empty never opens the picker.
            if ((null == touchStaticItemViewModel.SelectedItemVm)
                || (String.IsNullOrEmpty(touchStaticItemViewModel.SelectedItemVm.ModelItem.BgColorName))
            )
            {
                return;
            }
            #endregion Assert
            #region Bring up the color picker dialog
            ColorPickerDialog ColorDlg = new ColorPickerDialog();
            ColorDlg.StartingColorName = touchStaticItemViewModel.SelectedItemVm.ModelItem.BgColorName;
            // The view is non-null here, since a null view leaves the view model null and returns
            // above.
            ColorDlg.Owner = MyLogicalTreeHelper.FindAncestor<Window>(touchStaticItemView);
            bool? result = ColorDlg.ShowDialog();
            // Only a true result changes the color; false or null from closing the dialog leave it
            // as it was.
            if (true.Equals(result))
            {
                touchStaticItemViewModel.SelectedItemVm.ModelItem.BgColorName = ColorDlg.SelectedColorName;
            }
            #endregion Bring up the color picker dialog
        }
        // BgColor_Button_Click
    }
}
