/*
 * Closes a modal dialog with DialogResult true when OK is clicked; no other result is set here.
 */
using System.Windows;
using System.Windows.Controls;

namespace TouchDesigner.Windows
{
    /// <summary>
    /// Interaction logic for SetPointsEditDlg.xaml
    /// </summary>
    public partial class SetPointsEditDlg : Window
    {
        public SetPointsEditDlg()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
