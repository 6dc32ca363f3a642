/*
 * Sets the background and foreground colours of the selected static item with a modal colour
 * picker. Each handler finds the enclosing TouchStaticItemView and reads its
 * TouchStaticItemViewModel. The picker is owned by the window that holds that view. The model
 * changes only when the picker closes with OK.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using TouchDesigner.CustomControls;
using TouchDesigner.Windows;
using TouchDesigner.Helper;


namespace TouchDesigner.Views
{
    public partial class BorderItemView : System.Windows.Controls.UserControl
    {
        public BorderItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing opens when the view model, the selected item or its BgColorName is missing or
        /// empty; the current name is the picker's starting colour.
        /// </summary>
        private void BgColor_Button_Click(object sender, RoutedEventArgs e)
        {
            TouchStaticItemView ancestor;
            TouchStaticItemViewModel vm = null;
            ancestor = MyLogicalTreeHelper.FindAncestor<TouchStaticItemView>(this);
            if (ancestor != null)
                vm = ancestor.DataContext as TouchStaticItemViewModel;

            if (vm == null || vm.SelectedItemVm == null || String.IsNullOrEmpty(vm.SelectedItemVm.ModelItem.BgColorName))
                return;

            ColorPickerDialog dlg = new ColorPickerDialog();
            dlg.StartingColorName = vm.SelectedItemVm.ModelItem.BgColorName;
            dlg.Owner = MyLogicalTreeHelper.FindAncestor<System.Windows.Window>(ancestor);

            var res = dlg.ShowDialog();
            if (res.HasValue && res.Value)
            {
                vm.SelectedItemVm.ModelItem.BgColorName = dlg.SelectedColorName;
            }
        }

        /// <summary>
        /// Works like the background handler, but reads and writes FgColorName.
        /// </summary>
        private void FgColor_Button_Click(object sender, RoutedEventArgs e)
        {
            TouchStaticItemView ancestor;
            TouchStaticItemViewModel vm = null;

            ancestor = MyLogicalTreeHelper.FindAncestor<TouchStaticItemView>(this);
            if (ancestor != null)
                vm = ancestor.DataContext as TouchStaticItemViewModel;

            if (vm == null || vm.SelectedItemVm == null || String.IsNullOrEmpty(vm.SelectedItemVm.ModelItem.FgColorName))
                return;

            ColorPickerDialog dlg = new ColorPickerDialog();
            dlg.StartingColorName = vm.SelectedItemVm.ModelItem.FgColorName;
            dlg.Owner = MyLogicalTreeHelper.FindAncestor<System.Windows.Window>(ancestor);

            var res = dlg.ShowDialog();
            if (res.HasValue && res.Value)
            {
                vm.SelectedItemVm.ModelItem.FgColorName = dlg.SelectedColorName;
            }
        }



    } //End of class
}
