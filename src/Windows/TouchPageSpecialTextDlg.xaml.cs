/*
 * Edits a page's special-mode text. The text colour is chosen through a modal colour picker and
 * stored on the view model's PageSpecialModeTextInfo. OK closes the dialog with a result that
 * depends on the DataContext type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using TouchDesigner.ViewModels;
using TouchDesigner.CustomControls;
using TouchDesigner.Helper;

namespace TouchDesigner.Windows
{
    public partial class TouchPageSpecialTextDlg : Window
    {
        public TouchPageSpecialTextDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing opens when the view model or its PageSpecialModeTextInfo is null. The text
        /// colour is written back only on OK.
        /// </summary>
        private void TextColor_Button_Click(object sender, RoutedEventArgs e)
        {
            PageSpecialModeTextEditViewModel vm = this.DataContext as PageSpecialModeTextEditViewModel;
            if (vm == null || vm.PageSpecialModeTextInfo == null)
                return;

            ColorPickerDialog dlg = new ColorPickerDialog();
            dlg.StartingColorName = vm.PageSpecialModeTextInfo.TextColorName;
            // The picker is owned by this dialog's owner, not by this dialog.
            dlg.Owner = this.Owner;

            var res = dlg.ShowDialog();
            if (res.HasValue && res.Value)
            {
                vm.PageSpecialModeTextInfo.TextColorName = dlg.SelectedColorName;
            }
        }

        /// <summary>
        /// The result is true only when the DataContext is a PageSpecialModeTextEditViewModel; any
        /// other DataContext closes with false.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext as PageSpecialModeTextEditViewModel == null)
            {
                this.DialogResult = false;
            }
            else
            {
                this.DialogResult = true;
            }
            
            this.Close();
        }
    }
}
