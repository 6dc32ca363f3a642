namespace TouchDesigner.CustomControls.FontChooser
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using TouchDesigner.CustomControls.FontSymbolPicker;

	/// <summary>
	/// Interaction logic for FontChooser.xaml. Family, style, weight, stretch and size are picked
	/// from lists and shown in the preview; ShowDialog returns true on OK only.
	/// </summary>
	public partial class FontChooser : Window
	{
		#region Var

		static readonly double[] CommonlyUsedFontSizes = new double[]
		{
			6, 7, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 32, 36, 40, 48, 56, 64, 72, 96
		};

		FontFamily _selectedFontFamily;
		double _selectedFontSize;
		FontStyle _selectedFontStyle = FontStyles.Normal;
		FontWeight _selectedFontWeight = FontWeights.Normal;
		FontStretch _selectedFontStretch = FontStretches.Normal;

		#endregion

		#region Constructor

		public FontChooser()
		{
			InitializeComponent();

			familyList.ItemsSource = Fonts.SystemFontFamilies.OrderBy(family => family.Source, StringComparer.CurrentCultureIgnoreCase).ToList();
			styleList.ItemsSource = new[] { FontStyles.Normal, FontStyles.Italic, FontStyles.Oblique };
			weightList.ItemsSource = new[]
			{
				FontWeights.Thin, FontWeights.ExtraLight, FontWeights.Light, FontWeights.Normal, FontWeights.Medium,
				FontWeights.SemiBold, FontWeights.Bold, FontWeights.ExtraBold, FontWeights.Black
			};
			stretchList.ItemsSource = new[]
			{
				FontStretches.UltraCondensed, FontStretches.ExtraCondensed, FontStretches.Condensed, FontStretches.SemiCondensed,
				FontStretches.Normal, FontStretches.SemiExpanded, FontStretches.Expanded, FontStretches.ExtraExpanded, FontStretches.UltraExpanded
			};
			sizeList.ItemsSource = CommonlyUsedFontSizes.Select(points => new FontSizeListItem(points)).ToList();

			SelectItem(styleList, _selectedFontStyle);
			SelectItem(weightList, _selectedFontWeight);
			SelectItem(stretchList, _selectedFontStretch);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Null until a family is set or picked.
		/// </summary>
		public FontFamily SelectedFontFamily
		{
			get { return _selectedFontFamily; }
		}

		/// <summary>
		/// The family's Source. A name missing from the system fonts is kept but not selected in
		/// the list; a null or empty name leaves the family null.
		/// </summary>
		public string SelectedFontFamilyName
		{
			get { return _selectedFontFamily == null ? null : _selectedFontFamily.Source; }
			set
			{
				_selectedFontFamily = string.IsNullOrEmpty(value) ? null : new FontFamily(value);
				SelectItem(familyList, familyList.Items.Cast<FontFamily>().FirstOrDefault(
					family => string.Equals(family.Source, value, StringComparison.CurrentCultureIgnoreCase)));
				UpdatePreview();
			}
		}

		/// <summary>
		/// In WPF pixels (1/96 inch); the size list shows points.
		/// </summary>
		public double SelectedFontSize
		{
			get { return _selectedFontSize; }
			set
			{
				_selectedFontSize = value;
				double sizeInPoints = FontSizeListItem.PixelsToPoints(value);
				SelectItem(sizeList, sizeList.Items.Cast<IComparable>().FirstOrDefault(item => item.CompareTo(sizeInPoints) == 0));
				UpdatePreview();
			}
		}

		public FontStyle SelectedFontStyle
		{
			get { return _selectedFontStyle; }
		}

		public FontWeight SelectedFontWeight
		{
			get { return _selectedFontWeight; }
		}

		public FontStretch SelectedFontStretch
		{
			get { return _selectedFontStretch; }
		}

		/// <summary>
		/// Names as FontStyleConverter reads and writes them ("Normal", "Italic"); an empty or
		/// unknown name gives Normal. The same holds for weight and stretch.
		/// </summary>
		public string SelectedFontStyleName
		{
			get { return _selectedFontStyle.ToString(); }
			set
			{
				_selectedFontStyle = ConvertName(value, new FontStyleConverter(), FontStyles.Normal);
				SelectItem(styleList, _selectedFontStyle);
				UpdatePreview();
			}
		}

		public string SelectedFontWeightName
		{
			get { return _selectedFontWeight.ToString(); }
			set
			{
				_selectedFontWeight = ConvertName(value, new FontWeightConverter(), FontWeights.Normal);
				SelectItem(weightList, _selectedFontWeight);
				UpdatePreview();
			}
		}

		public string SelectedFontStretchName
		{
			get { return _selectedFontStretch.ToString(); }
			set
			{
				_selectedFontStretch = ConvertName(value, new FontStretchConverter(), FontStretches.Normal);
				SelectItem(stretchList, _selectedFontStretch);
				UpdatePreview();
			}
		}

		#endregion

		#region Private Methods

		static T ConvertName<T>(string name, TypeConverter converter, T fallback)
		{
			if (string.IsNullOrEmpty(name))
			{
				return fallback;
			}

			try
			{
				return (T)converter.ConvertFromInvariantString(name);
			}
			catch (FormatException)
			{
				return fallback;
			}
		}

		/// <summary>
		/// Selects item, or nothing when item is null or not in the list. The selection handlers
		/// then copy it back into the fields.
		/// </summary>
		static void SelectItem(ListBox list, object item)
		{
			list.SelectedItem = list.Items.Contains(item) ? item : null;
			if (list.SelectedItem != null)
			{
				list.ScrollIntoView(list.SelectedItem);
			}
		}

		void UpdatePreview()
		{
			if (_selectedFontFamily != null)
			{
				previewText.FontFamily = _selectedFontFamily;
			}
			// TextBlock rejects sizes of zero or below.
			if (_selectedFontSize > 0)
			{
				previewText.FontSize = _selectedFontSize;
			}
			previewText.FontStyle = _selectedFontStyle;
			previewText.FontWeight = _selectedFontWeight;
			previewText.FontStretch = _selectedFontStretch;
		}

		#endregion

		#region UI Event Handling

		void FamilyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (familyList.SelectedItem != null)
			{
				_selectedFontFamily = (FontFamily)familyList.SelectedItem;
				UpdatePreview();
			}
		}

		void StyleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (styleList.SelectedItem != null)
			{
				_selectedFontStyle = (FontStyle)styleList.SelectedItem;
				UpdatePreview();
			}
		}

		void WeightList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (weightList.SelectedItem != null)
			{
				_selectedFontWeight = (FontWeight)weightList.SelectedItem;
				UpdatePreview();
			}
		}

		void StretchList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (stretchList.SelectedItem != null)
			{
				_selectedFontStretch = (FontStretch)stretchList.SelectedItem;
				UpdatePreview();
			}
		}

		void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			FontSizeListItem item = sizeList.SelectedItem as FontSizeListItem;

			if (item != null)
			{
				_selectedFontSize = item.SizeInPixels;
				UpdatePreview();
			}
		}

		void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		#endregion
	}
}
