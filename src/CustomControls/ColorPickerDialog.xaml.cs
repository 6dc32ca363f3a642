namespace TouchDesigner.CustomControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using TouchDesigner.Helper;

	/// <summary>
	/// Interaction logic for ColorPickerDialog.xaml. The colour is set by its A, R, G and B sliders
	/// or typed as hex text; ShowDialog returns true on OK only.
	/// </summary>
	public partial class ColorPickerDialog : Window
	{
		private string _startingColorName;
		private bool _supportAlpha = true;
		private bool _updating;

		public ColorPickerDialog()
		{
			InitializeComponent();
			ShowColor(Colors.White, true);
		}

		/// <summary>
		/// The colour the dialog opens with, in any form ColorHelper reads ("#AARRGGBB",
		/// "#RRGGBB", a colour name such as "Red"). Text it cannot read gives white.
		/// </summary>
		public string StartingColorName
		{
			get { return _startingColorName; }
			set
			{
				_startingColorName = value;
				ShowColor(ReadColor(value), true);
			}
		}

		/// <summary>
		/// The picked colour as "#AARRGGBB", with alpha FF when SupportAlpha is false.
		/// </summary>
		public string SelectedColorName
		{
			get { return SliderColor().ToString(); }
		}

		/// <summary>
		/// True by default. False hides the A slider and keeps the colour opaque.
		/// </summary>
		public bool SupportAlpha
		{
			get { return _supportAlpha; }
			set
			{
				_supportAlpha = value;
				AlphaRow.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				if (!value)
				{
					AlphaSlider.Value = 255;
				}
			}
		}

		private Color ReadColor(string colorName)
		{
			// ColorHelper passes text without "#" or "0x" to ColorConverter, which throws on
			// anything but a colour name, for example while a name is being typed.
			try
			{
				return ColorHelper.HexStringToColor(colorName, _supportAlpha);
			}
			catch (Exception)
			{
				return Colors.White;
			}
		}

		private Color SliderColor()
		{
			return Color.FromArgb((byte)AlphaSlider.Value, (byte)RedSlider.Value, (byte)GreenSlider.Value, (byte)BlueSlider.Value);
		}

		/// <summary>
		/// Moves the sliders and the preview to color. The hex text is rewritten only when
		/// updateText is true, so text being typed stays as it is.
		/// </summary>
		private void ShowColor(Color color, bool updateText)
		{
			_updating = true;
			AlphaSlider.Value = _supportAlpha ? color.A : 255;
			RedSlider.Value = color.R;
			GreenSlider.Value = color.G;
			BlueSlider.Value = color.B;
			if (updateText)
			{
				HexText.Text = SelectedColorName;
			}
			Preview.Fill = new SolidColorBrush(SliderColor());
			_updating = false;
		}

		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!_updating)
			{
				ShowColor(SliderColor(), true);
			}
		}

		private void HexText_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!_updating)
			{
				ShowColor(ReadColor(HexText.Text), false);
			}
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
