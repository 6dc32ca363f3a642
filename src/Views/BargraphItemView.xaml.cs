/*
 * Lets the user pick the three colours of the selected bargraph item through a modal colour
 * picker. Each of the three button handlers calls one shared editor with a code that chooses the
 * colour. The editor walks up the logical tree to the enclosing TouchControlItemView and takes its
 * selected item model. A new colour is written only when the dialog closes with OK.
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
    public partial class BargraphItemView : System.Windows.Controls.UserControl
    {
        public BargraphItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// colorCode 0 edits ValidColorName, 1 edits UnderFlowColorName, and any other value, such
        /// as 2, edits OverFlowColorName; the same mapping picks both the starting colour and the
        /// property written back.
        /// </summary>
        private void EditBargraphColor(int colorCode)
        {
            TouchControlItemViewModel vm = null;
            TouchPageBargraphItem model_item = null;
            TouchControlItemView ancestor = MyLogicalTreeHelper.FindAncestor<TouchControlItemView>(this);
            if (ancestor != null)
                vm = ancestor.DataContext as TouchControlItemViewModel;
            if (vm != null && vm.SelectedItemVm != null)
                model_item = vm.SelectedItemVm.ModelItem as TouchPageBargraphItem;

            // All three colour names must be non-empty, even though only one is edited; if any is
            // empty, no dialog opens.
            if ((model_item == null) ||
                 (String.IsNullOrEmpty(model_item.ValidColorName)) ||
                 (String.IsNullOrEmpty(model_item.UnderFlowColorName)) ||
                 (String.IsNullOrEmpty(model_item.OverFlowColorName))
               )
            {
                return;
            }
            ColorPickerDialog dlg = new ColorPickerDialog();
            if (colorCode == 0)
                dlg.StartingColorName = model_item.ValidColorName;
            else if (colorCode == 1)
                dlg.StartingColorName = model_item.UnderFlowColorName;
            else
                dlg.StartingColorName = model_item.OverFlowColorName;

            // The ancestor is non-null here, because a null ancestor leaves model_item null and
            // returns above.
            dlg.Owner = MyLogicalTreeHelper.FindAncestor<System.Windows.Window>(ancestor);

            var res = dlg.ShowDialog();
            // ShowDialog returns a nullable bool; a cancelled or closed dialog yields false or
            // null and leaves the model unchanged.
            if (res.HasValue && res.Value)
            {
                if (colorCode == 0)
                    model_item.ValidColorName = dlg.SelectedColorName;
                else if (colorCode == 1)
                    model_item.UnderFlowColorName = dlg.SelectedColorName;
                else
                    model_item.OverFlowColorName = dlg.SelectedColorName;
            }
        }

        internal void ValidColor_Button_Click(object sender, RoutedEventArgs e)
        {
            EditBargraphColor(0);
        }
        internal void UnderFlowColor_Button_Click(object sender, RoutedEventArgs e)
        {
            EditBargraphColor(1);
        }
        internal void OverFlowColor_Button_Click(object sender, RoutedEventArgs e)
        {
            EditBargraphColor(2);
        }
    } //End of class
}
