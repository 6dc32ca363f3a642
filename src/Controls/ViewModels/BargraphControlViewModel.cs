/*
 * Tracks a bargraph item's orientation to choose between a horizontal and a vertical presentation,
 * and swaps the item's width and height when the orientation crosses between the 0/1 group and the
 * 2/3 group. lastBargraphOrientation is seeded from the model at construction and again in
 * PostBindEnclosedModel. SwapDimension compares each new orientation with it and then stores the
 * new value. A ModelItem change only updates the two visibilities, while a BargraphOrientation
 * change on the model first swaps dimensions and then updates visibility.
 */
using System;
using System.Linq;
using System.Windows;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using System.ComponentModel;

namespace TouchDesigner.Controls.ViewModels
{
	public class BargraphControlViewModel : ControlViewModel
	{
		//-----------------------------------------------------------------//
		//---------------------------- VM VARS ----------------------------//
		private int lastBargraphOrientation;
		private Visibility showHorzBargraph;
		public Visibility ShowHorzBargraph
		{
			get
			{
				return showHorzBargraph;
			}
			set
			{
				SetProperty(ref showHorzBargraph, value);
			}
		}

		private Visibility showVertBargraph;
		public Visibility ShowVertBargraph
		{
			get
			{
				return showVertBargraph;
			}
			set
			{
				SetProperty(ref showVertBargraph, value);
			}
		}
		//------------------------- END OF VM VARS -------------------------//
		//------------------------------------------------------------------//

		internal BargraphControlViewModel(TouchPageControlItem modelItem, Size containerSize,
													string internalImagePath)
					: base ( containerSize)
		{
			InternalImagePath = internalImagePath;
			LoadVmVars ();
		}

		internal override void PostBindEnclosedModel()
		{
			LoadVmVars();
		}

		/// <summary>
		/// If ModelItem is not a bargraph item, including when it is null, the remembered
		/// orientation is left as it was.
		/// </summary>
		private void LoadVmVars ()
		{
			// load view model vars
			TouchPageBargraphItem bItem = ModelItem as TouchPageBargraphItem;
			if (bItem == null)
			{
				return;
			}
			// to process ResizeType
			lastBargraphOrientation = bItem.BargraphOrientation;
		}

		/// <summary>
		/// Only a move between groups swaps: last 1 to new 3 turns DimX 40, DimY 200 into DimX 200,
		/// DimY 40, while 0 to 1 or 2 to 3 does not. A move to or from a value outside 0 to 3 never
		/// swaps.
		/// </summary>
		private void SwapDimension( TouchPageBargraphItem item)
		{
			Boolean swap = false;

			if ( item.BargraphOrientation != lastBargraphOrientation)
			{
				// SwapDimensions is only for Resize type = previous is 0 or 1
				// and we change to 2 or 3, then need to swap values and vice versa
				if ( lastBargraphOrientation == 0 || 
										lastBargraphOrientation == 1 )
				{
					if ( item.BargraphOrientation == 2 || 
										item.BargraphOrientation == 3 )
					{
						swap = true;
					}
				}
				else if ( item.BargraphOrientation == 0 || 
									item.BargraphOrientation == 1 )
				{
					if ( lastBargraphOrientation == 2 || 
											lastBargraphOrientation == 3 )
					{
						swap = true;
					}
				}
			}
			// Stored whether or not a swap happens, so the next orientation change is compared
			// against this one.
			lastBargraphOrientation = item.BargraphOrientation;
			if ( swap )
			{
				// XamlProperty - ResizeType from/to 0,1 from/to 2,3
				int temp = item.DimX;
				item.DimX = item.DimY;
				item.DimY = temp;
			}
		}

		/// <summary>
		/// Orientation 0 or 1 shows the horizontal view; every other value, including ones above 3,
		/// shows the vertical view.
		/// </summary>
		private void ShowHideHorzVertBargraph ( TouchPageBargraphItem item)
		{
			if (item.BargraphOrientation == 0  ||
							item.BargraphOrientation == 1)
			{
				ShowHorzBargraph = Visibility.Visible;
				ShowVertBargraph = Visibility.Collapsed;
			}
			else
			{
				ShowHorzBargraph = Visibility.Collapsed;
				ShowVertBargraph = Visibility.Visible;
			}
		}

		protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			BargraphControlViewModel vm;
			TouchPageBargraphItem item = null;
			base.Self_PropertyChanged(sender, e);
			if ( e.PropertyName.Equals ( "ModelItem" ))
			{
				// access model
				vm = sender as BargraphControlViewModel;
				if ( vm != null )
				{
					item = vm.ModelItem as TouchPageBargraphItem;
				}
				if ( item != null )
				{
					ShowHideHorzVertBargraph( item );
				}
			}
		}

		protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			TouchPageBargraphItem item = null;

			base.Model_PropertyChanged(sender, e);

			// Only the property name is filtered here; the cast below drops senders that are not
			// bargraph items.
			if (e.PropertyName.Equals("BargraphOrientation"))
			{
				item = sender as TouchPageBargraphItem;
				if (item != null)
				{
					SwapDimension(item);
					ShowHideHorzVertBargraph( item);
				}
			}
		}
	}
}
