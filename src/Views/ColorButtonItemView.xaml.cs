/*
 * Sets the fixed colour and the button-down effect colour of the selected colour-button item. Each
 * handler finds the enclosing TouchControlItemView and its TouchControlItemViewModel. It then
 * casts the selected item's model to the type it edits. A modal colour picker is owned by the
 * containing window. The model is written only when the picker closes with OK.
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
    public partial class ColorButtonItemView : System.Windows.Controls.UserControl
    {
        public ColorButtonItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The model must be a TouchPageColorButtonItem with a non-empty FixedColorName; any other
        /// item type, or an empty name, ends the handler.
        /// </summary>
        private void FixedColor_Button_Click(object sender, RoutedEventArgs e)
        {
            TouchControlItemViewModel vm = null;
            TouchPageColorButtonItem model_item = null;
            TouchControlItemView ancestor = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            if (ancestor != null)
                vm = ancestor.DataContext as TouchControlItemViewModel;
            if (vm != null && vm.SelectedItemVm != null)
                model_item = vm.SelectedItemVm.ModelItem as TouchPageColorButtonItem;

            if (model_item == null || String.IsNullOrEmpty(model_item.FixedColorName))
                return;

            ColorPickerDialog dlg = new ColorPickerDialog();
            // The fixed colour is picked without alpha; the button-down colour picker below keeps
            // the default.
            dlg.SupportAlpha = false;
            dlg.StartingColorName = model_item.FixedColorName;
            dlg.Owner = MyLogicalTreeHelper.FindAncestor<System.Windows.Window>(ancestor);

            var res = dlg.ShowDialog();
            if (res.HasValue && res.Value)
            {
                model_item.FixedColorName = dlg.SelectedColorName;
            }
        }

        /// <summary>
        /// Any TouchPageControlItem is accepted here, not only colour-button items.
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

            // Only null is rejected here, so an empty colour name still opens the picker.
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
