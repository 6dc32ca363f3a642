/*
 * Edits a palette of colors held by DefaultPaletteViewModel. Each color button carries a
 * ColorWrapper as its DataContext, and a picked color is written straight into that wrapper.
 */
using System.Windows;
using System.Windows.Controls;
using TouchDesigner.CustomControls;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Windows;

/// <summary>
/// Interaction logic for DefaultPaletteDlg.xaml
/// </summary>
public partial class DefaultPaletteDlg : Window
{
    public DefaultPaletteDlg()
    {
        InitializeComponent();
    }

    #region Button handling
    /// <summary>
    /// Opens the color picker without alpha support, starting from the button's color. Nothing
    /// happens unless the sender is a Button bound to a ColorWrapper and the view model has a
    /// PrjVm.
    /// </summary>
    private void Color_Button_Click(object sender, RoutedEventArgs e)
    {
        Button? button = sender as Button;
        if (button == null)
        {
            return;
        }
        DefaultPaletteViewModel? defaultPaletteVm = this.DataContext as DefaultPaletteViewModel;
        if (defaultPaletteVm == null || defaultPaletteVm.PrjVm == null)
        {
            return;
        }

        ColorWrapper? colorWrapper = button.DataContext as ColorWrapper;
        if (colorWrapper == null)
        {
            return;
        }

        ColorPickerDialog colorPicker = new ColorPickerDialog();
        colorPicker.SupportAlpha = false;
        colorPicker.StartingColorName = colorWrapper.ColorName;
        colorPicker.Owner = this.Owner;

        bool? dlgResult = colorPicker.ShowDialog();
        // Only an explicit true result stores the color; cancelling keeps the old name.
        if ((dlgResult.HasValue) && dlgResult.Value)
        {
            colorWrapper.ColorName = colorPicker.SelectedColorName;
        }
    }

    /// <summary>
    /// Nothing is copied on OK, because the wrappers were already changed; the result only reports
    /// whether the view model was present.
    /// </summary>
    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DefaultPaletteViewModel? defaultPaletteVm = this.DataContext as DefaultPaletteViewModel;
        if (defaultPaletteVm != null)
        {
            this.DialogResult = true;
        }
        else
        {
            this.DialogResult = false;
        }
        this.Close();
    }
    #endregion Button handling
}
