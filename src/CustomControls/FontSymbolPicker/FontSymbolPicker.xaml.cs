/*
 * A WPF dialog lets the user browse the glyphs of a chosen font family in a 15 by 10 grid of
 * SymbolView cells, pick symbols, and build a text string that is returned through SymbolText when
 * OK is pressed. The family combo is filled from a supplied collection or the system fonts, kept
 * sorted, and searched with a binary search; rebuilding it is deferred through the dispatcher at
 * ContextIdle. Changing the family reads the character map of the first typeface that yields a
 * glyph typeface. A DispatcherTimer then fills one cell per tick, starting from a key position
 * that scrolling and the arrow keys recompute. A helper class picks localized display names by
 * language relatedness.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace TouchDesigner.CustomControls.FontSymbolPicker
{
	public partial class FontSymbolPicker : Window
	{
		#region Dependancy Properties

		public FontFamily SelectedFontFamily
		{
			get
			{
				return GetValue(FontSymbolPicker.SelectedFontFamilyProperty) as FontFamily;
			}
			set
			{
				SetValue(FontSymbolPicker.SelectedFontFamilyProperty, value);
			}
		}

		/// <summary>
		/// The getter returns the current family's Source, or null when no family is set; the
		/// setter substitutes "Arial" for a null or empty name.
		/// </summary>
		public string SelectedFontFamilyName
		{
			get
			{
				FontFamily current = GetValue(FontSymbolPicker.SelectedFontFamilyProperty) as FontFamily;
				string name = null;

				if(current != null)
				{
					name = current.Source;
				}

				return name;
			}
			set
			{
				FontFamily font = new FontFamily(
					string.IsNullOrEmpty(value)
						? "Arial"
						: value);

				SetValue(FontSymbolPicker.SelectedFontFamilyProperty, font);
			}
		}

		/// <summary>
		/// RegisterFontProperty takes the type and default from TextBlock.FontFamilyProperty, and
		/// each change is routed to OnSelectedFontFamilyChanged to keep the combo in step.
		/// </summary>
		public static readonly DependencyProperty SelectedFontFamilyProperty =
			RegisterFontProperty(
			"SelectedFontFamily",
			TextBlock.FontFamilyProperty,
			SelectedFontFamilyChangedCallback);

		private static void SelectedFontFamilyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			FontSymbolPicker fontChooser = (FontSymbolPicker)obj;
			fontChooser.OnSelectedFontFamilyChanged(e.NewValue as FontFamily);
		}

		public double SelectedFontSize
		{
			get
			{
				return ((double)GetValue(FontSymbolPicker.SelectedFontSizeProperty));
			}
			set
			{
				SetValue(FontSymbolPicker.SelectedFontSizeProperty, value);
			}
		}

		/// <summary>
		/// The type is double and the default is TextBlock's default font size; the callback
		/// unboxes NewValue as double.
		/// </summary>
		public static readonly DependencyProperty SelectedFontSizeProperty =
			RegisterFontProperty(
			"SelectedFontSize",
			TextBlock.FontSizeProperty,
			SelectedFontSizeChangedCallback);

		private static void SelectedFontSizeChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			FontSymbolPicker fontChooser = (FontSymbolPicker)obj;
			fontChooser.OnSelectedFontSizeChanged((double)e.NewValue);
		}

		public string SymbolText
		{
			get
			{
				return ((string)GetValue(FontSymbolPicker.SymbolTextProperty));
			}
			set
			{
				SetValue(FontSymbolPicker.SymbolTextProperty, value);
			}
		}

		/// <summary>
		/// Typed as string with TextBlock.TextProperty's default; a change copies the value into
		/// the text box.
		/// </summary>
		public static readonly DependencyProperty SymbolTextProperty =
			RegisterFontProperty(
			"SymbolText",
			TextBlock.TextProperty,
			SymbolTextChangedCallback);

		private static void SymbolTextChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			FontSymbolPicker fontChooser = (FontSymbolPicker)obj;
			fontChooser.OnSymbolTextChanged((string)e.NewValue);
		}

		#endregion

		#region Var
        
		/// <summary>
		/// A null _familyCollection means the system fonts are used. _updatePending keeps at most
		/// one OnUpdate queued, and _familyListValid is true once fontsCombo holds the current
		/// collection.
		/// </summary>
		ICollection<FontFamily> _familyCollection;
		bool _updatePending;
		bool _familyListValid;

		/// <summary>
		/// previousview is the enlarged cell and Zindex is its z-index from before it was focused,
		/// which is restored on reset. scale doubles the focused cell. currentindex is that cell's
		/// index in canvas.Children, or -1 for none.
		/// </summary>
		SymbolView previousview;
		ScaleTransform scale = new ScaleTransform(2.0, 2.0);
		int Zindex;
		int currentindex = -1;


		#endregion

		#region Constructor

		public FontSymbolPicker()
		{
			InitializeComponent();

			this.Loaded += new RoutedEventHandler(WindowLoaded);
		}

		#endregion

		#region Private or Protected Methods

		/// <summary>
		/// Runs after InitializeComponent, so the combos exist. It fills the size list, syncs the
		/// size selection, builds the family list if needed and reselects the family, then queues
		/// one idle update.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			foreach (double value in CommonlyUsedFontSizes)
			{
				fontsSizeCombo.Items.Add(new FontSizeListItem(value));
			}

			OnSelectedFontSizeChanged(SelectedFontSize);

			if (!_familyListValid)
			{
				InitializeFontFamilyList();
				_familyListValid = true;
				OnSelectedFontFamilyChanged(SelectedFontFamily);
			}
			ScheduleUpdate();
		}

		/// <summary>
		/// Creates 150 cells. x steps by 23 and wraps at 345 (15 columns); y steps by 25 and stops
		/// at 250 (10 rows). ExtractSymbols runs last, so the timer has cells to fill.
		/// </summary>
		void WindowLoaded(object sender, RoutedEventArgs e)
		{
			double lefter = 0;
			double top = 0;
			do
			{ 
				SymbolView view = new SymbolView();
				Canvas.SetLeft(view,lefter);
				Canvas.SetTop(view, top);
				canvas.Children.Add(view);
				lefter += 23;

				if (lefter >= 23*15)
				{
					lefter = 0;
					top += 25;
				}
			}
			while (top < 25*10);
			ExtractSymbols();
		}

		#region FontFamily/FontSize Collection Methods

		/// <summary>
		/// The items are sorted with FontFamilyListItem's comparison before they are added, because
		/// SelectListItem binary-searches fontsCombo.Items and needs ascending order.
		/// </summary>
		void InitializeFontFamilyList()
		{
			ICollection<FontFamily> familyCollection = FontFamilyCollection;
			
			if (familyCollection != null)
			{
				FontFamilyListItem[] items = new FontFamilyListItem[familyCollection.Count];

				int index = 0;
				foreach (FontFamily family in familyCollection)
				{
					items[index++] = new FontFamilyListItem(family);
				}

				Array.Sort(items);
				foreach (FontFamilyListItem item in items)
				{
					fontsCombo.Items.Add(item);
				}
			}
		}

		/// <summary>
		/// Keeps the current selection when its text matches case-insensitively under the current
		/// culture; otherwise it searches. Returns null when nothing matches.
		/// </summary>
		FontFamilyListItem SelectFontFamilyListItem(string displayName)
		{
			FontFamilyListItem currentSelectedItem = fontsCombo.SelectedItem as FontFamilyListItem;
			if (currentSelectedItem != null && string.Compare(currentSelectedItem.ToString(), displayName, true, CultureInfo.CurrentCulture) == 0)
			{
				return currentSelectedItem;
			}
			else if (SelectListItem(fontsCombo, displayName))
			{
				return fontsCombo.SelectedItem as FontFamilyListItem;
			}

			return null;
		}

		/// <summary>
		/// Keeps the current selection when its FontFamily is equal to the one given; otherwise it
		/// searches by the family's display name.
		/// </summary>
		FontFamilyListItem SelectFontFamilyListItem(FontFamily family)
		{
			FontFamilyListItem currentSelectedItem = fontsCombo.SelectedItem as FontFamilyListItem;
			if (currentSelectedItem != null && currentSelectedItem.FontFamily.Equals(family))
			{
				return currentSelectedItem;
			}
			else if (SelectListItem(fontsCombo, FontFamilyListItem.GetDisplayName(family)))
			{
				return fontsCombo.SelectedItem as FontFamilyListItem;
			}

			return null;
		}

		/// <summary>
		/// Binary search over items that are assumed sorted ascending; each item must be
		/// IComparable against value. A match sets SelectedIndex and the current position. A miss
		/// only moves the current position to the insertion point, clamped to the last item: with 5
		/// items and a value above all of them, from ends at 5 and the position becomes min(5, 4) =
		/// 4.
		/// </summary>
		bool SelectListItem(ComboBox list, object value)
		{
			ItemCollection items = list.Items;
			int from = 0;
			int to = items.Count;

			while (from < to)
			{
				int mid = from + (to - from) / 2;
				int relativeWeight = ((IComparable)items[mid]).CompareTo(value);

				if (relativeWeight < 0)
				{
					from = mid + 1;
				}
				else if (relativeWeight > 0)
				{
					to = mid;
				}
				else
				{
					list.SelectedIndex = mid;
					items.MoveCurrentToPosition(mid);
					return true;
				}
			}

			if (items.Count > 0)
			{
				int pos = Math.Min(from, items.Count - 1);
				items.MoveCurrentToPosition(pos);
			}

			return false;
		}

		/// <summary>
		/// The getter falls back to Fonts.SystemFontFamilies. Assigning a different reference
		/// clears the combo and schedules a rebuild.
		/// </summary>
		public ICollection<FontFamily> FontFamilyCollection
		{
			get
			{
				if (_familyCollection != null)
				{
					return _familyCollection;
				}
				else
				{
					return Fonts.SystemFontFamilies;
				}
			}
			set
			{
				if (value != _familyCollection)
				{
					_familyCollection = value;
					InvalidateFontFamilyList();
				}
			}
		}



		/// <summary>
		/// Does nothing while the list is still unbuilt, since OnInitialized or OnUpdate will build
		/// it from the current collection anyway.
		/// </summary>
		void InvalidateFontFamilyList()
		{
			if (_familyListValid)
			{
				fontsCombo.Items.Clear();
				_familyListValid = false;
				ScheduleUpdate();
			}
		}

		/// <summary>
		/// ContextIdle priority delays the rebuild until higher-priority dispatcher work has run;
		/// the flag stops duplicate queuing.
		/// </summary>
		void ScheduleUpdate()
		{
			if (!_updatePending)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new UpdateCallback(OnUpdate));
				_updatePending = true;
			}
		}
		/// <summary>
		/// The flag is cleared first so the ScheduleUpdate inside can queue again. After a rebuild
		/// the family is reselected and one more pass is queued, which finds the list valid and
		/// does nothing.
		/// </summary>
		void OnUpdate()
		{
			_updatePending = false;
			if (!_familyListValid)
			{
				InitializeFontFamilyList();
				_familyListValid = true;
				OnSelectedFontFamilyChanged(SelectedFontFamily);
				ScheduleUpdate();
			}
		}

		delegate void UpdateCallback();

		/// <summary>
		/// Sizes in points, in ascending order. OnSelectedFontSizeChanged converts pixels to points
		/// and binary-searches the items built from this array, so the order must stay ascending.
		/// </summary>
		static readonly double[] CommonlyUsedFontSizes = new double[]
		{
			3, 4, 5, 6, 6.5, 7, 7.5, 8, 8.5, 9, 9.5, 10, 10.5, 11, 11.5, 12,
			12.5, 13, 13.5, 14, 15, 16, 17, 18, 19, 20, 22, 24, 26, 28, 30,
			32, 34, 36, 38, 40, 44, 48, 52, 56, 60, 64, 68, 72, 76, 80, 88,
			96, 104, 112, 120, 128, 136, 144
		};

		/// <summary>
		/// Ordinary property metadata that also records which TextBlock property supplied the type
		/// and default.
		/// </summary>
		private class FontPropertyMetadata : FrameworkPropertyMetadata
		{
			public readonly DependencyProperty TargetProperty;

			public FontPropertyMetadata(object defaultValue, PropertyChangedCallback changeCallback, DependencyProperty targetProperty)
				: base(defaultValue, changeCallback)
			{
				this.TargetProperty = targetProperty;
			}
		}

		/// <summary>
		/// For example, SelectedFontSize is registered as a double whose default is
		/// TextBlock.FontSizeProperty's default.
		/// </summary>
		static DependencyProperty RegisterFontProperty(string propertyName, DependencyProperty targetProperty, PropertyChangedCallback changeCallback)
		{
			return DependencyProperty.Register(
				propertyName,
				targetProperty.PropertyType,
				typeof(FontSymbolPicker),
				new FontPropertyMetadata(targetProperty.DefaultMetadata.DefaultValue, changeCallback, targetProperty));
		}

		#endregion

		#region UI Event Handling

		/// <summary>
		/// Setting SelectedFontFamily fires the callback, which finds this item already selected
		/// and returns it. The preview text then takes the font, and the grid is refilled.
		/// </summary>
		void FontFamilyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			FontFamilyListItem item = fontsCombo.SelectedItem as FontFamilyListItem;

			if (item != null)
			{
				SelectedFontFamily = item.FontFamily;
				text.FontFamily = SelectedFontFamily;
				ExtractSymbols();
			}
		}

		/// <summary>
		/// Stores pixels; the change callback converts them back to points to reselect the matching
		/// item.
		/// </summary>
		void FontSizeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			FontSizeListItem item = fontsSizeCombo.SelectedItem as FontSizeListItem;

			if (item != null)
			{
				SelectedFontSize = item.SizeInPixels;
			}
		}

		void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		 {
			ExtractSymbols();
				}

		/// <summary>
		/// Resets the scroll position and key index, un-highlights the focused cell and sets the
		/// canvas font. The map lookup is deferred at Background priority. It uses the first
		/// typeface that yields a glyph typeface; if none does, _characterMap keeps its previous
		/// value. The timer is created once, and the -= before += stops a double subscription. Each
		/// 0.1 of scroller covers one 15-character row: 300 characters give 300/15 = 20 and a
		/// Maximum of 20*0.1-0.9 = 1.1, using integer division.
		/// </summary>
		void ExtractSymbols()
		{
			if (canvas != null)
			{
				scroller.Value = 0;
				i = 0;
				if (previousview != null)
				{
					previousview.RenderTransform = null;
					previousview.BorderThickness = new Thickness(0, 0, 1, 1);
					Panel.SetZIndex(previousview, Zindex);
				}
				currentindex = -1;
				TextElement.SetFontFamily(canvas, SelectedFontFamily);
				Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
				{
					foreach (var typeface in SelectedFontFamily.GetTypefaces())
					{
						typeface.TryGetGlyphTypeface(out glyph);
						if (glyph != null)
						{
							_characterMap = glyph.CharacterToGlyphMap;
							if (timer == null)
							{
								timer = new DispatcherTimer();
								timer.Interval = TimeSpan.FromMilliseconds(0.001);
								timer.Tick -= timer_Tick;
								timer.Tick += timer_Tick;
							}
							i = 0;
							item_index = 0;
							timer.Start();
							break;
						}
					}
					if(_characterMap != null)
					scroller.Maximum = (_characterMap.Values.Count/15)*0.1-0.9;
				}));
			}
		}

		
		/// <summary>
		/// Ignored until the list is built; the builders reselect SelectedFontFamily afterwards.
		/// </summary>
		void OnSelectedFontFamilyChanged(FontFamily family)
		{
			if (_familyListValid)
			{
				SelectFontFamilyListItem(family);
			}
		}

		/// <summary>
		/// If no listed size matches, the selection is cleared rather than left on a stale item.
		/// </summary>
		void OnSelectedFontSizeChanged(double sizeInPixels)
		{
			double sizeInPoints = FontSizeListItem.PixelsToPoints(sizeInPixels);
            if (!SelectListItem(fontsSizeCombo, sizeInPoints))
			{
				fontsSizeCombo.SelectedIndex = -1;
			}
		}

		void OnSymbolTextChanged(string s)
		{
			text.Text = SymbolText;
		}

		#endregion


		/// <summary>
		/// glyph and _characterMap are set by ExtractSymbols. i is the position in the map's key
		/// sequence of the next character to show, and item_index is the next cell to fill, from 0
		/// to 149.
		/// </summary>
		private GlyphTypeface glyph;
		private IDictionary<int, ushort> _characterMap;
		DispatcherTimer timer;
		private int i;
		private int item_index = 0;
		/// <summary>
		/// Each tick writes one character into cell item_index from key position i and advances
		/// both. Any exception, such as ElementAt past the end of the keys or a code point above
		/// 0xFFFF in Convert.ToChar, blanks that cell and still advances. The timer stops after all
		/// 150 cells.
		/// </summary>
		void timer_Tick(object sender, EventArgs e)
		{
			
				try
				{
					if (_characterMap != null)
					{ 
					SymbolView view = canvas.Children[item_index] as SymbolView;
						char c = Convert.ToChar(_characterMap.Keys.ElementAt(i));
						view.character.Text = c.ToString();
						
						item_index++;
						i++;
					}

                }
				catch (Exception)
                {
					(canvas.Children[item_index] as SymbolView).character.Text = "";

						item_index++;
						i++;
                }
			

			if(item_index >= 15*10)
            {
				timer.Stop();
					item_index = 0;
				}
		}
		

		void OnScroll(object sender, ScrollEventArgs e)
		{
			Repaint(e.NewValue);
		}

		/// <summary>
		/// Turns the scroll value into the first key position at 15 keys per 0.1: a value of 0.3
		/// gives i = 45. The fill restarts at cell 0. timer is null until ExtractSymbols' deferred
		/// work has found a glyph typeface.
		/// </summary>
		private void Repaint(double value)
		{
			i = Convert.ToInt32(value / 0.1 * 15);
			item_index = 0;
			timer.Start();
		}


		/// <summary>
		/// The click may land on a child of a cell, such as its character text, so the parent is
		/// tried. A double click appends the focused cell's symbol; the first click of the pair has
		/// already focused that cell. A single click moves the focus.
		/// </summary>
		void OnDown(object sender, MouseButtonEventArgs e)
		{
			SymbolView view = null;
			if (e.OriginalSource is SymbolView)
			{
				view = e.OriginalSource as SymbolView;
			}
			else
			{
				FrameworkElement element = e.OriginalSource as FrameworkElement;
				if (element != null)
				{
					view = element.Parent as SymbolView;
				}
			}
			if (view != null)
			{
				if (e.ClickCount >= 2)
				{
					if (currentindex != -1)
					{
						string symbol = ((SymbolView)canvas.Children[currentindex]).character.Text;
						text.AppendText(symbol);
					}
				}
				else
				{
					ResetOldSymbol();
					FocusSymbol(view);
				}
			}
		}

		/// <summary>
		/// Restores the enlarged cell's transform, border and saved z-index.
		/// </summary>
		private void ResetOldSymbol()
		{
			if (previousview != null)
			{
				previousview.RenderTransform = null;
				previousview.BorderThickness = new Thickness(0, 0, 1, 1);
				Panel.SetZIndex(previousview, Zindex);
			}
		}

		/// <summary>
		/// Saves the cell's z-index before raising it to 150, so the doubled cell draws over its
		/// neighbours and can be put back later.
		/// </summary>
		private void FocusSymbol(SymbolView view)
		{
			currentindex = canvas.Children.IndexOf(view);
			view.RenderTransform = scale;
			view.BorderThickness = new Thickness(1, 1, 2, 2);
			Zindex = Panel.GetZIndex(view);
			Panel.SetZIndex(view, 150);
			previousview = view;
		}

		/// <summary>
		/// A Delta of 120 lowers Value by 1.2, which is 12 rows, before the grid is refilled from
		/// the new position.
		/// </summary>
		private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			scroller.Value += -(e.Delta * 0.01);
			Repaint(scroller.Value);
		}

		/// <summary>
		/// The arrow keys move the focus within the grid. At an edge they scroll one row (0.1),
		/// repaint and focus the cell that now holds the neighbouring character. Right from cell
		/// 149 focuses 135, the start of the last row; Left from 0 focuses 14, the end of the first
		/// row; Up and Down keep the same index.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
			
			if (currentindex != -1)
			{
				if (e.Key == Key.Right)
				{ 
					SymbolView newview = null;
					if (currentindex != 15*10-1)
					{
						newview = canvas.Children[++currentindex] as SymbolView;
					}
					else if (scroller.Value != scroller.Maximum)
					{
						scroller.Value += 0.1;
						Repaint(scroller.Value);
						newview = canvas.Children[currentindex-14] as SymbolView;
					}
					if (newview != null)
					{
						ResetOldSymbol();
						FocusSymbol(newview);
					}
				}
				else if (e.Key == Key.Left)
				{
					SymbolView newview = null;
					if (currentindex != 0)
					{
						newview = canvas.Children[--currentindex] as SymbolView;
					}
					else if (scroller.Value != 0)
					{
						scroller.Value -= 0.1;
						Repaint(scroller.Value);
						newview = canvas.Children[currentindex + 14] as SymbolView;
					}
					if (newview != null)
					{
						ResetOldSymbol();
						FocusSymbol(newview);
					}
				}
				else if (e.Key == Key.Down)
				{
					SymbolView newview = null;

					if (currentindex + 15 < 15 * 10)
					{
						newview = canvas.Children[currentindex + 15] as SymbolView;
					}
					else if (scroller.Value != scroller.Maximum)
					{
						scroller.Value += 0.1;
						Repaint(scroller.Value);
						newview = canvas.Children[currentindex] as SymbolView;
					}
					if (newview != null)
					{
						ResetOldSymbol();
						FocusSymbol(newview);
					}
				}
				else if (e.Key == Key.Up)
				{
					SymbolView newview = null;
					if (currentindex - 15 >= 0)
					{
						newview = canvas.Children[currentindex - 15] as SymbolView;
					}
					else if (scroller.Value != 0)
					{
						scroller.Value -= 0.1;
						Repaint(scroller.Value);
						newview = canvas.Children[currentindex] as SymbolView;
					}
					if (newview != null)
					{
						ResetOldSymbol();
						FocusSymbol(newview);
					}
				}
			}
			base.OnKeyDown(e);
		}
		/// <summary>
		/// While a cell is focused, key events reaching this handler are marked handled, so the
		/// arrow keys drive the grid instead of this element.
		/// </summary>
		private void OnFontKeyDown(object sender, KeyEventArgs e)
		{
			if (currentindex != -1)
			{
				e.Handled = true;
				return;
			}
			e.Handled = false;


		}

		/// <summary>
		/// Appends the focused cell's character; this does nothing when no cell is focused.
		/// </summary>
		private void Select(object sender, RoutedEventArgs ee)
		{
			if (currentindex != -1)
			{
				string symbol = ((SymbolView)canvas.Children[currentindex]).character.Text;
				text.AppendText(symbol);
			}
		}

		/// <summary>
		/// Copies the edited text into SymbolText before closing; DialogResult true lets the
		/// ShowDialog caller know to read it.
		/// </summary>
		void OnOKButtonClicked(object sender, RoutedEventArgs e)
		{
			text.SelectAll();
			SymbolText = text.Text;
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// DialogResult is not set, so ShowDialog returns false.
		/// </summary>
		void OnCancelButtonClicked(object sender, RoutedEventArgs e)
		{
			Close();
		}

		#endregion
	}

	#region Support Classes and Definitions

	internal static class NameDictionaryHelper
	{
		/// <summary>
		/// Returns the entry for the exact UI language, otherwise the entry with the highest
		/// relatedness. Because the best score starts at -1, the first entry is taken even at score
		/// 0, and ties keep the earlier entry. An empty dictionary yields an empty string.
		/// </summary>
		public static string GetDisplayName(LanguageSpecificStringDictionary nameDictionary)
		{
			XmlLanguage currentUILanguage = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
			string name;

			if (nameDictionary.TryGetValue(currentUILanguage, out name))
			{
				return name;
			}
			else
			{
				int bestRelatedness = -1;
				string localName = String.Empty;

				foreach (KeyValuePair<XmlLanguage, string> pair in nameDictionary)
				{
					int relatedness = GetRelatedness(pair.Key, currentUILanguage);
					if (relatedness > bestRelatedness)
					{
						bestRelatedness = relatedness;
						localName = pair.Value;
					}
				}

				return localName;
			}
		}

		/// <summary>
		/// Same selection rule, with CultureInfo keys converted to XmlLanguage through their IETF
		/// tags.
		/// </summary>
		public static string GetDisplayName(IDictionary<CultureInfo, string> nameDictionary)
		{
			string name;

			if (nameDictionary.TryGetValue(CultureInfo.CurrentUICulture, out name))
			{
				return name;
			}

			int bestRelatedness = -1;
			string localName = string.Empty;
			XmlLanguage userLang = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);

			foreach (KeyValuePair<CultureInfo, string> cultureNamePair in nameDictionary)
			{
				int relatedness = GetRelatedness(
					XmlLanguage.GetLanguage(cultureNamePair.Key.IetfLanguageTag),
					userLang);

				if (relatedness > bestRelatedness)
				{
					bestRelatedness = relatedness;
					localName = cultureNamePair.Value;
				}
			}

			return localName;
		}

		/// <summary>
		/// Scores 2 when the key tag is a dash-bounded prefix of the user tag, or when the user's
		/// neutral culture equals the key's culture. Scores 1 when the user tag minus its last
		/// subtag prefixes the key tag, or when the user's neutral culture is the key's parent.
		/// Otherwise, or for unknown tags that throw ArgumentException, the score is 0. Key "en"
		/// with user "en-US" gives 2; key "en-GB" with user "en-US" gives 1.
		/// </summary>
		private static int GetRelatedness(XmlLanguage keyLang, XmlLanguage userLang)
		{
			try
			{
				CultureInfo keyLangCulture = CultureInfo.GetCultureInfoByIetfLanguageTag(keyLang.IetfLanguageTag);
				CultureInfo userLangCulture = CultureInfo.GetCultureInfoByIetfLanguageTag(userLang.IetfLanguageTag);

				if (!userLangCulture.IsNeutralCulture)
				{
					userLangCulture = userLangCulture.Parent;
				}

				if (IsPrefixOf(keyLang.IetfLanguageTag, userLang.IetfLanguageTag) || userLangCulture.Equals(keyLangCulture))
				{
					return 2;
				}
				else if (IsPrefixOf(TrimSuffix(userLang.IetfLanguageTag), keyLang.IetfLanguageTag) || userLangCulture.Equals(keyLangCulture.Parent))
				{
					return 1;
				}
			}
			catch (ArgumentException)
			{
				// ignore bad lang tags
			}
			return 0;
		}

		/// <summary>
		/// "zh-Hans-CN" becomes "zh-Hans"; a tag with no dash, or with a dash only at position 0,
		/// is returned unchanged.
		/// </summary>
		private static string TrimSuffix(string tag)
		{
			int lastDash = tag.LastIndexOf('-');
			if (lastDash > 0)
			{
				return tag.Substring(0, lastDash);
			}
			else
			{
				return tag;
			}
		}

		/// <summary>
		/// The tag must be longer and continue with '-' right after the prefix: "en" is a prefix of
		/// "en-US" but not of "eng" or of "en".
		/// </summary>
		private static bool IsPrefixOf(string prefix, string tag)
		{
			return (prefix.Length < tag.Length
					&& tag[prefix.Length] == '-'
					&& string.CompareOrdinal(prefix, 0, tag, 0, prefix.Length) == 0);
		}
	}

	#endregion
}
