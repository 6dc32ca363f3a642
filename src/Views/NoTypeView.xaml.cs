using System.Windows;
using System.Windows.Controls;

namespace TouchDesigner.Views
{
	/// <summary>
	/// Interaction logic for NoTypeView.xaml
	/// </summary>
	public partial class NoTypeView : UserControl
	{
		/// <summary>
		/// Panel shown for a control with no type; it only loads its XAML.
		/// </summary>
		public NoTypeView()
		{
			InitializeComponent();
		}
	}
}
