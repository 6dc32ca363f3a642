/*
 * Only loads the XAML layout of the image item panel; the class adds no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;
using TouchDesigner.ViewModels;
using TouchDesigner.Models;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Interaction logic for ImageItemView.xaml
    /// </summary>
    public partial class ImageItemView : UserControl
    {
        public ImageItemView()
        {
            this.InitializeComponent();
        }
    }
}
