/*
 * Shows a modal about window that takes its displayed data, through bindings, from the given
 * version info object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace TouchDesigner.About
{
   /// <summary>
   /// interaction logic for AboutDlg.xaml
   /// </summary>
   public partial class AboutDlg : Window
   {
      public AboutDlg()
      {
         InitializeComponent();
      }

      public static void ShowWindow( IVersionable versionInfo, Window owner )
      {
         // ShowDialog blocks until the window closes.
         new AboutDlg
         { DataContext = versionInfo, Owner = owner }.
            ShowDialog();
      }
   }
}
