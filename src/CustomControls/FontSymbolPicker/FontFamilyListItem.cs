namespace TouchDesigner.CustomControls.FontSymbolPicker
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Media;
	using FontFamily = System.Windows.Media.FontFamily;
	using Typeface = System.Windows.Media.Typeface;

	/// <summary>
	/// An item for the recent items or the font-family list.
	/// </summary>
	internal class FontFamilyListItem : TextBlock, IComparable
	{
		#region Instance Fields
		private string _displayName;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the FontFamilyListItem class.
		/// </summary>
		public FontFamilyListItem(FontFamily fontFamily)
		{
			// The name is computed once and reused for text, tooltip, ToString and sorting.
			_displayName = GetDisplayName(fontFamily);

			this.FontFamily = fontFamily;
			this.Text = _displayName;

			this.ToolTip = _displayName;

			// Symbol fonts draw pictograms instead of letters, so the name text is shown in the
			// system message font. The item's own FontFamily stays the symbol font.
			if (IsSymbolFont(fontFamily))
			{
				TextRange documentRange = new TextRange(ContentStart, ContentEnd);
				documentRange.ApplyPropertyValue(TextBlock.FontFamilyProperty, SystemFonts.MessageFontFamily);
			}
		}
		#endregion

		#region Object Members

		public override string ToString()
		{
			return _displayName;
		}
		#endregion

		#region IComparable Members

		/// <summary>
		/// The comparison is case-insensitive and uses the current culture. It compares against
		/// obj.ToString(), so a null obj throws.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			return string.Compare(_displayName, obj.ToString(), true, CultureInfo.CurrentCulture);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Check if the given font is a symbol font or not.
		/// </summary>
		/// <param name="fontFamily"></param>
		/// <returns></returns>
		internal static bool IsSymbolFont(FontFamily fontFamily)
		{
			// Only the first typeface that yields a glyph typeface decides the result. If none
			// loads, the result is false.
			foreach (Typeface typeface in fontFamily.GetTypefaces())
			{
				GlyphTypeface glyphTypeface;

				if (typeface.TryGetGlyphTypeface(out glyphTypeface))
				{
					return glyphTypeface.Symbol;
				}
			}

			return false;
		}

		/// <summary>
		/// Return the Localized font-family name.
		/// </summary>
		/// <param name="family"></param>
		/// <returns></returns>
		internal static string GetDisplayName(FontFamily family)
		{
			return NameDictionaryHelper.GetDisplayName(family.FamilyNames);
		}
		#endregion
	}
}
