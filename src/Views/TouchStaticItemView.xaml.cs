using System.Windows.Controls;

namespace TouchDesigner.Views
{
    /// <summary>
    /// Static item panel: create, duplicate and delete buttons, the type combo, the common fields
    /// of the selected static item and, below them, the item view of the selected item's kind.
    /// </summary>
    public partial class TouchStaticItemView : UserControl
    {
        public TouchStaticItemView()
        {
            InitializeComponent();
        }
    }
}
