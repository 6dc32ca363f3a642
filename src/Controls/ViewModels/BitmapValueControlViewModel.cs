/*
 * Builds a background ImageBrush for a bitmap-value control from the model's first visible merged
 * background image, and places the inner box at that image's stored offset and size. It also shows
 * or collapses two value-image groups according to the status marker's data format. A ModelItem
 * change refreshes both the brush and the visibilities. On the model, names starting with
 * "InternalMerged" from the bitmap item refresh the brush, while DataFormat from any other sender
 * updates the visibilities. InternalImagePath, set in the constructor, is the folder used to
 * resolve image file names.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using TouchDesigner.Helper;
using System.Windows.Media.Imaging;
using System.IO;
using System.ComponentModel;

namespace TouchDesigner.Controls.ViewModels
{
	public class BitmapValueControlViewModel : ControlViewModel
	{
		//-----------------------------------------------------------------//
		//---------------------------- VM VARS ----------------------------//
		private Brush bkBrush;
		public Brush BkBrush
		{
			get
			{
				return bkBrush;
			}
			set
			{
				SetProperty ( ref bkBrush, value );
			}
		}

		private Visibility showValueImageGroupCD;
		public Visibility ShowValueImageGroupCD
		{
			get
			{
				return showValueImageGroupCD;
			}
			set
			{
				SetProperty(ref showValueImageGroupCD, value);
			}
		}

		private Visibility showValueImageGroupEH;
		public Visibility ShowValueImageGroupEH
		{
			get
			{
				return showValueImageGroupEH;
			}
			set
			{
				SetProperty(ref showValueImageGroupEH, value);
			}
		}
		//------------------------- END OF VM VARS -------------------------//
		//------------------------------------------------------------------//

		public BitmapValueControlViewModel ( TouchPageControlItem modelItem, Size containerSize,
													string internalImagePath )
					: base ( containerSize  )
		{
			InternalImagePath = internalImagePath;
		}

		/// <summary>
		/// The model call returns a file name and fills imageAndTextIndex through ref; the index
		/// selects the entry whose merged position and size set the inner box. The brush is rebuilt
		/// only when both a name and an index of 0 or more come back; otherwise the current brush
		/// stays.
		/// </summary>
		internal void RefreshBkBrush ()
		{
			string fullFileName = null;
			int imageAndTextIndex = -1;
			BitmapImage imageSource = null;
			FileStream streamSource = null;
			// get model
			TouchPageControlItem item = ModelItem as
										TouchPageControlItem;
			if (item == null)
			{
				return;
			}

			// get internal and merged image
			fullFileName = AppHelper.BuildFullFilePathWithPath (
							item.GetFirstVisibleMergedInternalBkImageFile( 
										ref imageAndTextIndex), 
							InternalImagePath );

			// handle errors			
			if (!string.IsNullOrEmpty(fullFileName) && imageAndTextIndex > -1 )
			{
				// The inner box is moved before the file is opened, so a file that fails to load
				// still leaves the box at the new entry's position. The failure is only written to
				// standard error, and the previous brush is kept.
				try 
				{
					UpdateInnerBoxRectangle ( item, imageAndTextIndex );
					// bitmap image
					using ( streamSource = new FileStream (fullFileName, FileMode.Open, FileAccess.Read, FileShare.Read ))
					{
						// bitmap image
						imageSource = new BitmapImage (); 
						imageSource.BeginInit(); 
						imageSource.StreamSource = streamSource; 
						// OnLoad decodes all pixels during EndInit, so the image stays usable
						// after the using block closes the stream.
						imageSource.CacheOption = BitmapCacheOption.OnLoad; 
						imageSource.EndInit(); 
						// Freezing makes the image read-only, which lets WPF share it across
						// threads.
						imageSource.Freeze(); 
					}
					// bk brush
					ImageBrush bkBrush = new ImageBrush(); 
					// fill
					bkBrush.Stretch = Stretch.Fill;
					// fill image source
					bkBrush.ImageSource = imageSource;
					this.BkBrush = null;
					// assign the bk brush
					this.BkBrush = bkBrush;
				}
				// handle errors
				catch (Exception e )
				{
					Console.Error.WriteLine ( "Can't open image file: " + e.Message );
				}
			}
		}

		private void SetVisibiltiyProperties ( TouchPageBitmapValueItem item)
		{
			// check
			if (item == null)
			{
				return;
			}
			MarkerParams markerParams = item.StatusMarkerParams;
			SetVisibiltiyProperties ( markerParams );
		}

		/// <summary>
		/// A null marker leaves both visibilities unchanged.
		/// </summary>
		private void SetVisibiltiyProperties ( MarkerParams markerParams )
		{
			uint dataFormat;
			if ( markerParams == null ) 
			{
				return;
			}
			dataFormat = markerParams.DataFormat;

			// DataFormat 0 or 1 collapses both groups, 2 shows only the C–D group, and 3 or more
			// shows both groups.
			if (dataFormat > 1u)
			{
				ShowValueImageGroupCD = Visibility.Visible;
			}
			else
			{
				ShowValueImageGroupCD = Visibility.Collapsed;
			}
			if (dataFormat > 2u)
			{
				ShowValueImageGroupEH = Visibility.Visible;
			}
			else
			{
				ShowValueImageGroupEH = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// An index outside ImageAndTextInfoList leaves all four inner box values unchanged.
		/// </summary>
		internal void UpdateInnerBoxRectangle (TouchPageControlItem item, int imageAndTextIndex )
		{
			// check
			if (item == null ||	imageAndTextIndex < 0 ||
					imageAndTextIndex >=  item.ImageAndTextInfoList.Count )
			{
				return;
			}
			InnerBoxOffsetLeft = item.ImageAndTextInfoList[imageAndTextIndex].MergedBkImagePosX;
			InnerBoxOffsetTop = item.ImageAndTextInfoList[imageAndTextIndex].MergedBkImagePosY;
			InnerBoxWidth = item.ImageAndTextInfoList[imageAndTextIndex].MergedBkImageDimX;
			InnerBoxHeight =  item.ImageAndTextInfoList[imageAndTextIndex].MergedBkImageDimY;
		}

		protected override void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			BitmapValueControlViewModel vm;
			TouchPageBitmapValueItem item = null;
			base.Self_PropertyChanged(sender, e);
			vm = sender as BitmapValueControlViewModel;
			if ( vm != null )
			{
				item = vm.ModelItem as TouchPageBitmapValueItem;
			}
			if ( item != null && e.PropertyName.Equals ( "ModelItem" ))
			{
				RefreshBkBrush();
				SetVisibiltiyProperties ( item);
			}
		}		

		protected override void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string propName;
			MarkerParams markerParams = null;
			base.Model_PropertyChanged(sender, e);
			propName = e.PropertyName;

			// Any name with this prefix counts; names from the bitmap item without it are ignored
			// here.
			if (sender is TouchPageBitmapValueItem)
			{
				if (propName.StartsWith("InternalMerged"))
				{
					RefreshBkBrush();
				}
			}
			else if (propName.Equals("DataFormat"))
			{
				// this hanppens when changing template
				markerParams = sender as MarkerParams;
				// Reached for senders that are not bitmap items; if the sender is not MarkerParams
				// the cast gives null, which the overload ignores.
				SetVisibiltiyProperties(markerParams);
			}

 		}
	}
}
