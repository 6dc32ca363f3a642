namespace TouchDesigner.CustomControls
{
	using System;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using Microsoft.Win32;

	/// <summary>
	/// Interaction logic for FileChooserControl.xaml
	/// </summary>
	public partial class FileChooserControl : UserControl
	{
		/// <summary>
		/// The field dependency property.
		/// </summary>
		public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register("FilePath", typeof(string), typeof(FileChooserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// The field dependency property.
		/// </summary>
		public static readonly DependencyProperty InitialPathProperty = DependencyProperty.Register("InitialPath", typeof(string), typeof(FileChooserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// The field dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowClearButtonProperty = DependencyProperty.Register("ShowClearButton", typeof(bool), typeof(FileChooserControl), new FrameworkPropertyMetadata(IsShowClearButtonPropertyChanged));

		/// <summary>
		/// Called when [initial path property changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		public static void InitialPathPropertyChangedHandler(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			((FileChooserControl)sender).InitialPath = e.NewValue.ToString();
		}

		/// <summary>
		/// Gets or sets the chosen file path.
		/// </summary>
		/// <value>The chosen file path.</value>
		public string FilePath
		{
			get { return this.GetValue(FilePathProperty) as string; }
			set { this.SetValue(FilePathProperty, value); }
		}

		/// <summary>
		/// Gets or sets the initial directory of the file dialog.
		/// </summary>
		/// <value>The initial directory.</value>
		public string InitialPath
		{
			get { return this.GetValue(InitialPathProperty) as string; }
			set { this.SetValue(InitialPathProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the clear button is shown.
		/// </summary>
		/// <value><c>true</c> to show the clear button.</value>
		public bool ShowClearButton
		{
			get { return (bool)this.GetValue(ShowClearButtonProperty); }
			set { this.SetValue(ShowClearButtonProperty, value); }
		}

		/// <summary>
		/// The default is false, so this runs only when the value actually changes. The constructor
		/// covers the initial collapsed state.
		/// </summary>
		private static void IsShowClearButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FileChooserControl fileChooserControl = (FileChooserControl)d;
			if ((bool)e.NewValue)
			{
				fileChooserControl.FileClearButton.Visibility = Visibility.Visible;
			}
			else
			{
				fileChooserControl.FileClearButton.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileChooserControl"/> class.
		/// </summary>
		public FileChooserControl()
		{
			this.InitializeComponent();

			// Start hidden to match the false default of ShowClearButton, which raises no change
			// callback.
			FileClearButton.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Called when [file chooser button].
		/// </summary>
		private void OnFileChooserButton()
		{
			string path = null;
			string directoryPath = null;

			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Image Files|*.png;*.jpg;*.gif;*.bmp";
			// The process current directory is put back after the dialog closes.
			openFileDialog.RestoreDirectory = true;

			if (!string.IsNullOrEmpty(InitialPath))
			{
				try
				{
					if (Directory.Exists(InitialPath))
					{
						directoryPath = InitialPath;
					}
				}
				catch (Exception)
				{
				}

				// If InitialPath is not an existing directory, or checking it throws, this stays
				// null and the dialog chooses its own starting folder.
				openFileDialog.InitialDirectory = directoryPath;
			}

			// ShowDialog returns a nullable result. Only true counts as a choice, so cancel leaves
			// FilePath and InitialPath unchanged.
			bool? result = openFileDialog.ShowDialog();

			if (result == true)
			{
				path = openFileDialog.FileName.ToString();

				if (!string.IsNullOrEmpty(path))
				{
					FilePath = path;
					// The next dialog opens in the chosen file's folder. For example,
					// "images\logo.png" gives "images". Both properties bind two-way by default,
					// so the values flow back to their sources.
					InitialPath = Path.GetDirectoryName(path);
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the Open_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void Open_Button_Click(object sender, RoutedEventArgs e)
		{
			this.OnFileChooserButton();
		}

		/// <summary>
		/// Handles the Click event of the Clear_Button control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void Clear_Button_Click(object sender, RoutedEventArgs e)
		{
			// Null also flows back through the two-way binding, and the TextBox shows empty.
			FilePath = null;
		}
	}
}
