namespace TouchDesigner.CustomControls
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for SymbolView.xaml
	/// </summary>
	public partial class SymbolView : Border
	{
		/// <summary>
		/// The markup holds a single TextBlock named character for the symbol.
		/// </summary>
		public SymbolView()
		{
			InitializeComponent();
		}
	}
}
