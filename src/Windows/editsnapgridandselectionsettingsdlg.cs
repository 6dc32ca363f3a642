/*
 * Code-behind for a WPF dialog that edits snap-grid and selection-border color names held by a
 * view model found in DataContext. Each color button hands a property name and a fallback color to
 * one shared helper, which reads the current value through PropertyInvokationHelper, opens a color
 * picker and writes the choice back only when the picker is confirmed. OK asks the view model to
 * save and closes with a true result, Cancel closes with false, and Reset asks the view model to
 * reset stored settings while the dialog stays open.
 */
using System.Windows;
using System.Windows.Controls;
using TouchDesigner.ViewModels;
using TouchDesigner.CustomControls;
using TouchDesigner.Helper;

namespace TouchDesigner.Windows
{
    /// <summary>
    /// Interaction logic for EditSnapGridAndSelectionSettingsDlg.xaml
    /// </summary>
    public partial class EditSnapGridAndSelectionSettingsDlg : Window
    {

        public EditSnapGridAndSelectionSettingsDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// propertyName must name a string property on the view model; if DataContext is not that
        /// view model, nothing happens. A null or empty stored value falls back to
        /// defaultColorName, so an empty SnapGridColorName opens the picker at "Darkgray".
        /// </summary>
        void EditColorProperty(string propertyName,string defaultColorName)
        {
            EditSnapGridAndSelectionSettingsViewModel viewModel = DataContext as EditSnapGridAndSelectionSettingsViewModel;
            if (viewModel == null) return;
            string colorName="";
            PropertyInvokationHelper.GetPropertyValue(propertyName, viewModel, out colorName);
            if (string.IsNullOrEmpty(colorName)) colorName = defaultColorName;
            ColorPickerDialog dlg = new ColorPickerDialog();
            dlg.StartingColorName = colorName;
            // The picker is parented to this dialog's own owner, not to this window.
            dlg.Owner = Owner;
            // ShowDialog returns a nullable bool; null or false counts as cancel and leaves the
            // property unchanged.
            if ((dlg.ShowDialog()).GetValueOrDefault())
            {
                colorName = dlg.SelectedColorName;
                PropertyInvokationHelper.SetPropertyValue(propertyName, viewModel, ref colorName);
            }
        }

        private void SnapGridColor_Button_Click(object sender, RoutedEventArgs e)
        {
            string propName = "SnapGridColorName";
            string defaultColorName = "Darkgray";
            EditColorProperty(propName,defaultColorName);
        }

        private void ObjectSelectionBorderColor_Button_Click(object sender, RoutedEventArgs e)
        {
            string propName = "ObjectSelectionBorderColorName";
            string defaultColorName = "Yellow";
            EditColorProperty(propName,defaultColorName);
        }

        private void ObjectActiveSelectionBorderColor_Button_Click(object sender, RoutedEventArgs e)
        {
            string propName = "ObjectActiveSelectionBorderColorName";
            string defaultColorName = "Red";
            EditColorProperty(propName, defaultColorName);
        }

        private void ObjectGroupSelectionBorderColor_Button_Click(object sender, RoutedEventArgs e)
        {
            string propName = "ObjectGroupSelectionBorderColorName";
            string defaultColorName = "Green";
            EditColorProperty(propName, defaultColorName);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            EditSnapGridAndSelectionSettingsViewModel viewModel = DataContext as EditSnapGridAndSelectionSettingsViewModel;
            // Without the view model, OK behaves like Cancel: nothing is saved and the result is
            // false.
            if (viewModel != null) { viewModel.SaveSettings(); this.DialogResult = true; }
            else { this.DialogResult = false; }
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Closing is left to OK or Cancel.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            EditSnapGridAndSelectionSettingsViewModel viewModel = DataContext as EditSnapGridAndSelectionSettingsViewModel;
            if (viewModel != null)
            { viewModel.ResetStoredSettings(); }
        }
    }
}
