/*
 * Chooses which color-button settings panels are visible from the palette type and the save-color
 * flag, and works out the fill color name shown on the control. With palette type 255 the fill
 * comes from the model's fixed color name. Otherwise it is looked up in
 * DefaultPaletteColorNameList by PaletteColorNo, falling back to "Red" when the number is out of
 * range. lastPaletteType and lastPaletteColorNo keep the model values between calls, and
 * TouchLayoutViewModel_PropertyChanged repeats the lookup when a "DefaultPalette" property
 * changes. On a ModelItem change the palette type is handled first, so its lookup may use the
 * previous color number, and it is redone once the new number is stored.
 */
using System;
using System.Linq;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;

namespace TouchDesigner.Controls.ViewModels
{
	public class ColorButtonControlViewModel : ControlViewModel
	{
		//-----------------------------------------------------------------//
		//---------------------------- VM VARS ----------------------------//
		private ObservableCollection<ColorWrapper> defaultPaletteColorNameList;
		public ObservableCollection<ColorWrapper> DefaultPaletteColorNameList
		{
			set
			{
				SetProperty(ref defaultPaletteColorNameList, value);
			}
		}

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
		private Visibility showFixedColor;
		public Visibility ShowFixedColor
		{
			get
			{
				return showFixedColor;
			}
			set
			{
				SetProperty(ref showFixedColor, value);
			}
		}

		private Visibility showPaletteColorNo;
		public Visibility ShowPaletteColorNo
		{
			get
			{
				return showPaletteColorNo;
			}
			set
			{
				SetProperty(ref showPaletteColorNo, value);
			}
		}

		private Visibility showSaveColorEnabled;
		public Visibility ShowSaveColorEnabled
		{
			get
			{
				return showSaveColorEnabled;
			}
			set
			{
				SetProperty(ref showSaveColorEnabled, value);
			}
		}

		private Visibility showTouchMode;
		public Visibility ShowTouchMode
		{
			get
			{
				return showTouchMode;
			}
			set
			{
				SetProperty(ref showTouchMode, value);
			}
		}
		//------------------------- END OF VM VARS -------------------------//
		//------------------------------------------------------------------//

		private Byte lastPaletteType;

		/// <summary>
		/// Both stored values start at 0, so before any model is seen the type is not 255 and the
		/// color number is out of range.
		/// </summary>
		private Byte lastPaletteColorNo;

		internal ColorButtonControlViewModel(TouchPageControlItem modelItem, Size containerSize,
															string internalImagePath)
					: base(containerSize)
		{
		}

		/// <summary>
		/// PaletteColorNo 5 with a 48-entry list gives the ColorName of entry 4. A number of 0,
		/// above 48, or beyond the list's count gives "Red". Nothing changes while the type is 255
		/// or the list has not been set.
		/// </summary>
		private void HandleDefaultPaletteChange(string property )
		{
			ColorWrapper cw;
			if ( lastPaletteType == 255 )
			{
				return;
			}
			if ( defaultPaletteColorNameList == null )
			{
				return;
			}
			// check color opt
			if ( lastPaletteColorNo == 0 || lastPaletteColorNo < 1 ||
										lastPaletteColorNo > 48 ||
										lastPaletteColorNo >  defaultPaletteColorNameList.Count)
			{
				ControlFillColorName = "Red";
				return;
			}
			//  index = PaletteColorNo - 1
			if ( lastPaletteColorNo > 0 )
			{
				cw = defaultPaletteColorNameList[lastPaletteColorNo - 1 ];
				ControlFillColorName = cw.ColorName;
			}
		}

		private void HandleChangedPaletteType ( TouchPageColorButtonItem item)
		{
			byte paletteType = item.PaletteType;
			// Types 1 to 3 show the color number and save-color panels; 255 shows only the fixed
			// color; 0 and 4 to 254 show only the color number.
			if ( paletteType >= 1 && paletteType <= 3 )
			{
				ShowPaletteColorNo = Visibility.Visible;
				ShowSaveColorEnabled = Visibility.Visible;
				ShowFixedColor = Visibility.Collapsed;
			}
			else if (paletteType == 255 )
			{
				ShowFixedColor = Visibility.Visible;
				ShowPaletteColorNo = Visibility.Collapsed;
				ShowSaveColorEnabled = Visibility.Collapsed;
			}
			else
			{
				ShowPaletteColorNo = Visibility.Visible;
				ShowSaveColorEnabled = Visibility.Collapsed;
				ShowFixedColor = Visibility.Collapsed;  
			}
			// set new palette type
			lastPaletteType = item.PaletteType;
			if (lastPaletteType == 255)
			{
				// handle the fixed control fill color
				HandleChangedFixedColor(item);
			}
			else
			{
				// handle the default pallete in ViewModel
				HandleDefaultPaletteChange(null);
			}
		}

		private void HandleChangedFixedColor ( TouchPageColorButtonItem item )
		{
			if ( item.PaletteType != 255 )
			{
				return;
			}
			ControlFillColorName = item.FixedColorName;
		}

		private void HandleChangedPaletteColorNo ( TouchPageColorButtonItem item )
		{
			// Stored even for a fixed palette, so switching back to a palette type looks up this
			// number.
			lastPaletteColorNo = item.PaletteColorNo;
			if ( item.PaletteType == 255 )
			{
				return;
			}
			byte paletteType = item.PaletteType;
			// update palette color
			HandleDefaultPaletteChange(null);
		}

		private void HandleSaveColorEnabled ( TouchPageColorButtonItem item )
		{
			// The touch mode panel is shown only when SaveColorEnabled is 0.
			if ( item.SaveColorEnabled == 0 )
			{
				ShowTouchMode = Visibility.Visible;
			}
			else
			{
				ShowTouchMode = Visibility.Collapsed;
			}
		}

		protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ColorButtonControlViewModel vm;
			TouchPageColorButtonItem item = null;
			base.Self_PropertyChanged(sender, e);
			if ( e.PropertyName.Equals ( "ModelItem" ))
			{
				// access model
				vm = sender as ColorButtonControlViewModel;
				if ( vm != null )
				{
					item = vm.ModelItem as TouchPageColorButtonItem;
				}
				if ( item != null )
				{
					HandleChangedPaletteType ( item );
					HandleChangedFixedColor( item );
					HandleChangedPaletteColorNo ( item );
					HandleSaveColorEnabled ( item );
				}
			}
		}
		protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			TouchPageColorButtonItem item = null;
			base.Model_PropertyChanged(sender, e);
			item = sender as TouchPageColorButtonItem;
			string propName = e.PropertyName;

			// Names other than the four below, and senders that are not color-button items, change
			// nothing.
			if ( item != null )
			{
				if (propName.Equals("FixedColorName" ))
				{
					// handle the fixed control fill color
					HandleChangedFixedColor( item );
				}
				else if ( propName.Equals("PaletteType" ))
				{
					HandleChangedPaletteType(item);
				}
				else if ( propName.Equals("PaletteColorNo" ))
				{
					HandleChangedPaletteColorNo ( item );
				}
				else if ( propName.Equals("SaveColorEnabled" ))
				{
					HandleSaveColorEnabled ( item );
				}							
			}
		}

		internal void TouchLayoutViewModel_PropertyChanged ( 	
											object sender, PropertyChangedEventArgs e )
		{
			string propName = e.PropertyName;
			// Only layout property names starting with "DefaultPalette" trigger a new lookup; the
			// name itself is passed but not read.
			if (propName.StartsWith("DefaultPalette"))
			{
				HandleDefaultPaletteChange(propName);
			}
		}
	}
}
