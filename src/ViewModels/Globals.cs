using System.Collections.Generic;
using System.IO;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// File extensions, folder names and option lists shared by the documents, the views and the
    /// export. Init fills the option lists once the language is known.
    /// </summary>
    public static class Globals
    {
        public const string DocumentFileExt = ".tdp";
        /// <summary>
        /// Auto-save swaps the last character of the document path for 1, 2 or 3.
        /// </summary>
        public const string DocumentAutoFileExt1 = ".td1";
        public const string DocumentAutoFileExt2 = ".td2";
        public const string DocumentAutoFileExt3 = ".td3";
        public const string DocumentBackupFileExt = ".bak";

        /// <summary>
        /// Folders of the special pages for each orientation, below the application's touch
        /// resources folder; a style is a subfolder of these.
        /// </summary>
        public const string GlobalRelativeResourcesTouchHorzPath = "horizontal";
        public const string GlobalRelativeResourcesTouchVertPath = "vertical";

        /// <summary>
        /// Shell name of "This PC", where the folder dialogs start by default.
        /// </summary>
        public const string MyComputerUUID = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";

        /// <summary>
        /// Subfolders of the project's TouchDesigner folder: internal images, imported images,
        /// imported background images, compile output and build export.
        /// </summary>
        public static readonly string[] dataTreePathes =
        {
            "images",
            Path.Combine("resources", "images"),
            Path.Combine("resources", "bgimages"),
            "compile",
            "build_export",
        };

        public static string SelectedLanguage { get; set; }

        /// <summary>
        /// Marker data formats by their code; the models take the value ranges from the code.
        /// </summary>
        public static IDictionary<uint, string> MarkerDataFormatOptions { get; private set; }

        /// <summary>
        /// Core names of the touch font images; alignment and ".png" are appended.
        /// </summary>
        public static List<string> TouchFontCoreFileNames { get; private set; }
        public static List<string> TouchFontOptions { get; private set; }

        /// <summary>
        /// Labels of the value edit's active set point code: 0 none, n the first n + 1 points.
        /// </summary>
        public static List<string> ValueEditSpOptions { get; private set; }

        public static void Init(string language, bool reinit)
        {
            SelectedLanguage = string.IsNullOrEmpty(language) ? "de" : language;
            if (MarkerDataFormatOptions != null && !reinit)
                return;

            bool de = SelectedLanguage == "de";
            string signed = de ? "mit Vorzeichen" : "signed";
            MarkerDataFormatOptions = new Dictionary<uint, string>
            {
                { 0, "0" }, { 1, "1 Bit" }, { 2, "2 Bit" }, { 3, "3 Bit" }, { 4, "4 Bit" },
                { 5, "8 Bit" }, { 6, "8 Bit " + signed }, { 7, "16 Bit" }, { 8, "16 Bit " + signed },
                { 9, "24 Bit" }, { 10, "32 Bit" }, { 11, "32 Bit " + signed },
                { 12, "8 Bit (12)" }, { 13, "8 Bit (13)" }, { 14, "8 Bit (14)" },
            };

            TouchFontCoreFileNames = new List<string>();
            TouchFontOptions = new List<string>();
            for (int font = 1; font <= 8; font++)
            {
                TouchFontCoreFileNames.Add("TouchFont" + font + "_");
                TouchFontOptions.Add("Touch Font " + font);
            }

            ValueEditSpOptions = new List<string> { de ? "Keine" : "None" };
            for (int points = 2; points <= 8; points++)
                ValueEditSpOptions.Add(points + (de ? " Stützpunkte" : " set points"));
        }
    }
}
