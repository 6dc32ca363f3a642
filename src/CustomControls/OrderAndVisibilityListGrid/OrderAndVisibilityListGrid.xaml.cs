/*
 * Code-behind for a user control whose layout comes from its XAML markup, and which declares three
 * button Click handlers.
 */
namespace TouchDesigner.CustomControls.OrderAndVisibilityListGrid
{
	using System.Windows;
	using System.Windows.Controls;
	/// <summary>
	/// Interaction logic for OrderAndVisibilityListGrid.xaml
	/// </summary>
	public partial class OrderAndVisibilityListGrid : UserControl
	{
		public OrderAndVisibilityListGrid()
		{
			// Builds the element tree defined in XAML; named elements from the markup can be used
			// only after this call.
			InitializeComponent();
		}

		private void ButtonShowHide_Click(object sender, RoutedEventArgs e)
		{
		}

		private void ButtonUp_Click(object sender, RoutedEventArgs e)
		{
		}

		private void ButtonDown_Click(object sender, RoutedEventArgs e)
		{
		}
	}
}
