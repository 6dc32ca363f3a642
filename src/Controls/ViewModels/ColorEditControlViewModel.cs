/*
 * Shows a color-edit control whose fill color name is set to "Red" at construction, and shows or
 * hides the used-dialog palette panel from the model's DisplayMode. DisplayMode is read when
 * ModelItem changes and again whenever the model reports a DisplayMode change.
 */
using System;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using System.Windows;
using System.ComponentModel;

namespace TouchDesigner.Controls.ViewModels
{
	public class ColorEditControlViewModel : ControlViewModel
	{
		//-----------------------------------------------------------------//
		//---------------------------- VM VARS ----------------------------//
		private String controlFillColorName;
		public String ControlFillColorName
		{
			get
			{
				return controlFillColorName;
			}
			set
			{
				SetProperty(ref controlFillColorName, value);
			}
		}
		private Visibility showUsedDialoPalette;
		public Visibility ShowUsedDialoPalette
		{
			get
			{
				return showUsedDialoPalette;
			}
			set
			{
				SetProperty(ref showUsedDialoPalette, value);
			}
		}
		//------------------------- END OF VM VARS -------------------------//
		//------------------------------------------------------------------//

		internal ColorEditControlViewModel(TouchPageControlItem modelItem, Size containerSize,
													string internalImagePath)
					: base ( containerSize )
		{
			// default color
			ControlFillColorName = "Red";
		}

		/// <summary>
		/// Any non-zero DisplayMode shows the palette panel; 0 collapses it.
		/// </summary>
		private void HandledDisplayMode ( TouchPageColorEditItem item )
		{
			// handle palette
			if ( item.DisplayMode != 0 )
			{
				ShowUsedDialoPalette = Visibility.Visible;
			}
			else
			{
				ShowUsedDialoPalette = Visibility.Collapsed;
			}
		}

		protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ColorEditControlViewModel vm;
			TouchPageColorEditItem item = null;
			base.Self_PropertyChanged(sender, e);
			// Other property names and models that are not color-edit items leave the panel as it
			// is.
			if ( e.PropertyName.Equals ( "ModelItem" ))
			{
				// access model
				vm = sender as ColorEditControlViewModel;
				if ( vm != null )
				{
					item = vm.ModelItem as TouchPageColorEditItem;
				}
				if ( item != null )
				{
					HandledDisplayMode(item);
				}
			}
		}

		protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			TouchPageColorEditItem item = null;
			base.Model_PropertyChanged(sender, e);
			item = sender as TouchPageColorEditItem;
			// The model's other property changes are passed to the base only.
			if (item != null && e.PropertyName.Equals("DisplayMode"))
			{
				HandledDisplayMode(item);
			}

		}
	}
}
