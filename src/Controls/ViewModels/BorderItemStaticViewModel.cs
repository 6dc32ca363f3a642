/*
 * Wraps a border item for static display, passing the container size to the base and keeping the
 * model item.
 */
using TouchDesigner.ViewModels;
using TouchDesigner.Models;
using System.Windows;

namespace TouchDesigner.Controls.ViewModels
{
	internal class BorderItemStaticViewModel : ItemViewModelBase
	{

		internal BorderItemStaticViewModel( TouchPageBorderItem modelItem,Size containerSize )
					: base (containerSize)
		{
			ModelItem = modelItem;
		}
	}
}
