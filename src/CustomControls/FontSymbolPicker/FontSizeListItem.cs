namespace TouchDesigner.CustomControls.FontSymbolPicker
{
	using System;
	using System.Globalization;

	/// <summary>
	/// An item for the font-size lists. It shows and compares its size in points (1/72 inch) and
	/// hands it to WPF in pixels (1/96 inch).
	/// </summary>
	internal class FontSizeListItem : IComparable
	{
		#region Instance Fields
		private readonly double _sizeInPoints;
		#endregion

		#region Constructors

		public FontSizeListItem(double sizeInPoints)
		{
			_sizeInPoints = sizeInPoints;
		}
		#endregion

		#region Properties

		public double SizeInPixels
		{
			get { return _sizeInPoints * 96 / 72; }
		}
		#endregion

		#region Object Members

		public override string ToString()
		{
			return _sizeInPoints.ToString(CultureInfo.CurrentCulture);
		}
		#endregion

		#region IComparable Members

		/// <summary>
		/// Compares with a size in points. Sizes less than 0.01 point apart count as equal, so a
		/// size that went to pixels and back still finds its item. A non-numeric obj throws.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			double difference = _sizeInPoints - Convert.ToDouble(obj, CultureInfo.InvariantCulture);

			if (Math.Abs(difference) < 0.01)
			{
				return 0;
			}

			return difference < 0 ? -1 : 1;
		}
		#endregion

		#region Static Methods

		public static double PixelsToPoints(double sizeInPixels)
		{
			return sizeInPixels * 72 / 96;
		}
		#endregion
	}
}
