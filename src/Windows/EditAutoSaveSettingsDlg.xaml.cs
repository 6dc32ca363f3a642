/*
 * Edits auto-save settings through EditAutoSaveSettingsViewModel. OK saves and closes, Cancel
 * closes without saving, and Reset calls the view model's ResetStoredSettings and leaves the
 * dialog open.
 */
using System.Windows;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Windows;

/// <summary>
/// Interaction logic for EditAutoSaveSettingsDlg.xaml
/// </summary>
public partial class EditAutoSaveSettingsDlg : Window
{
    public EditAutoSaveSettingsDlg()
    {
        InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        EditAutoSaveSettingsViewModel? autoSaveSettingsVm = this.DataContext as EditAutoSaveSettingsViewModel;
        if (autoSaveSettingsVm != null)
        {
            // SaveSettings runs before the result is set, and only when the view model is present;
            // otherwise the dialog closes with false and saves nothing.
            autoSaveSettingsVm.SaveSettings();
            this.DialogResult = true;
        }
        else
        {
            this.DialogResult = false;
        }
        this.Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
        this.Close();
    }

    private void ResetButton_Click(object sender, RoutedEventArgs e)
    {
        EditAutoSaveSettingsViewModel? autoSaveSettingsVm = this.DataContext as EditAutoSaveSettingsViewModel;
        if (autoSaveSettingsVm != null)
        {
            autoSaveSettingsVm.ResetStoredSettings();
        }
    }
}
