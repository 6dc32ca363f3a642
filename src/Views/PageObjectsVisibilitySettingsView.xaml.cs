/*
 * Code-behind for the page-objects visibility settings panel. The constructor only loads its XAML
 * layout, and the class adds no handlers or state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using TouchDesigner.ViewModels;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.Models;
using TouchDesigner.Helper;
using TouchDesigner.Windows;
using TouchDesigner.CustomControls;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for PageObjectsVisibilitySettingsView.xaml
    /// </summary>
    public partial class PageObjectsVisibilitySettingsView : UserControl
    {
        public PageObjectsVisibilitySettingsView()
        {
            this.InitializeComponent();
        }
    }
}
