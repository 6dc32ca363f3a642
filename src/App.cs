/*
 * Keeps the program to one running instance through a named mutex taken in the constructor. On
 * startup it turns the saved two-letter language setting into a culture and applies it to the
 * thread and to resource lookups. It then hands the setting to the globals and validators, and
 * upgrades stored settings once when flagged.
 */
using System;
using System.Windows;
using System.Threading;
using System.Globalization;
using TouchDesigner;

namespace TouchDesigner
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		Mutex m;

		public App()
		{
			bool alreadyExisting;

			// The out flag is true only when this call created the named mutex; when another
			// process already holds the name it is false, and the process exits with code 0 before
			// startup runs.
			m = new Mutex(true, "TouchDesigner", out alreadyExisting);
			if (!alreadyExisting)
			{
				// no multi instance of the app allowed
				Environment.Exit(0);
			}
		}

		public static void SwitchLanguage(string inFiveCharLang)
		{
			CultureInfo currentCulture = CultureInfo.CurrentCulture;

			// Returns early when the current culture and UI culture names already match exactly, e.g. "de-DE".
			if (currentCulture.Name.Equals(inFiveCharLang) && CultureInfo.CurrentUICulture.Name.Equals(inFiveCharLang))
			{
				return;
			}

			CultureInfo ci = new CultureInfo(inFiveCharLang);
			Thread.CurrentThread.CurrentCulture = ci;
			Thread.CurrentThread.CurrentUICulture = ci;
			TouchDesigner.Properties.Resources.Culture = ci;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			string language = "de-DE"; // default language
			string savedLanguage = "de";

			savedLanguage = TouchDesigner.Properties.Settings.Default.Language;

			ViewModels.Globals.SelectedLanguage = savedLanguage;

			// Only "de" and "en" are mapped; null, empty, other codes or longer strings keep the
			// "de-DE" default, e.g. "fr" still yields "de-DE".
			if (!string.IsNullOrEmpty (savedLanguage)) {
				if (savedLanguage.Length == 2) {
					switch (savedLanguage) {
						case "de": 
							language = "de-DE";
							break;
						case "en": 
							language = "en-US";
							break;
					}
				}
			}
			SwitchLanguage (language);
			ViewModels.Globals.Init (savedLanguage, false);

			Validation.ItemVisibilityValidator.Language = ViewModels.Globals.SelectedLanguage;
			Validation.SimpleMinMaxValidator.Language = ViewModels.Globals.SelectedLanguage;

			// The upgrade runs at most once: the flag is cleared and saved even when Upgrade
			// throws, and the error is only written to standard error.
			if(TouchDesigner.Properties.Settings.Default.UpgradeRequired)
			{
				// Upgrade
				try
				{
					TouchDesigner.Properties.Settings.Default.Upgrade();
				}
				catch(Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
				}
				TouchDesigner.Properties.Settings.Default.UpgradeRequired = false;
				TouchDesigner.Properties.Settings.Default.Save();
			}
		}
	}
}
