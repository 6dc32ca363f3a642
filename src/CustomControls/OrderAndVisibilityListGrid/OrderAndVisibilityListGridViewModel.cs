/*
 * A view-model type that holds no state and has only a parameterless constructor.
 */
namespace TouchDesigner.CustomControls.OrderAndVisibilityListGrid
{
	public class OrderAndVisibilityListGridViewModel
	{
		public OrderAndVisibilityListGridViewModel()
		{
		}
	}
}
