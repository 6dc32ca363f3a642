using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Control item panel: create, duplicate and delete buttons, the type combo, the common fields
    /// of the selected control and, below them, the item view of the selected control's kind.
    /// </summary>
    public partial class TouchControlItemView : UserControl
    {
        public TouchControlItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A mouse press on a state button of the item view (Button0, Button1...) makes that state
        /// the target of the copy and paste format commands; a right click picks it without
        /// opening the editor.
        /// </summary>
        private void ControlItemContent_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TouchControlItemViewModel vm = DataContext as TouchControlItemViewModel;
            DependencyObject element = e.OriginalSource as DependencyObject;

            while (element != null && !(element is Button))
            {
                element = (element is Visual) ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            if (vm != null && element != null)
            {
                vm.SetSelectedImageAndTextActionTarget(element, e);
            }
        }
    }
}
