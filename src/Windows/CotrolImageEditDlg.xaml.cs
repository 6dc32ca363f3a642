/*
 * Dialog whose OK button closes it with a true DialogResult only when its DataContext is a
 * ControlImageEditViewModel, and false otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace TouchDesigner.Windows
{
    /// <summary>
    /// Interaction logic for ControlImageEditDlg.xaml
    /// </summary>
    public partial class ControlImageEditDlg : Window
    {
        public ControlImageEditDlg()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ViewModels.ControlImageEditViewModel)
            {
                // Setting DialogResult requires that the window was opened with ShowDialog.
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }

            Close();
        }

    }
}
