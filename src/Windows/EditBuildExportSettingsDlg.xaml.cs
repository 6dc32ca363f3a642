/*
 * Dialog for build and export settings. OK returns true only when the DataContext is an
 * EditBuildExportSettingsViewModel, and no save call is made here.
 */
using System.Windows;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Windows;

/// <summary>
/// Interaction logic for EditBuildExportSettingsDlg.xaml
/// </summary>
public partial class EditBuildExportSettingsDlg : Window
{
    public EditBuildExportSettingsDlg()
    {
        InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        EditBuildExportSettingsViewModel? editBuildExportSettingsVm = this.DataContext as EditBuildExportSettingsViewModel;
        if (editBuildExportSettingsVm != null)
        {
            this.DialogResult = true;
        }
        else
        {
            this.DialogResult = false;
        }
        this.Close();
    }
}
