// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (CommonOpenFileDialog, CommonFileDialogResult),
// which no package registry reachable here serves. It holds only the members that
// Windows/ProjectWindow.cs uses and hands the folder choice to WPF's Microsoft.Win32.OpenFolderDialog.
using System.IO;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var dlg = new Microsoft.Win32.OpenFolderDialog
            {
                Title = Title,
                Multiselect = Multiselect,
                AddToRecent = AddToMostRecentlyUsedList,
                ValidateNames = EnsureValidNames,
            };
            // A shell name such as "This PC" is no folder path; the dialog then starts where it likes.
            if (!string.IsNullOrEmpty(InitialDirectory) && Directory.Exists(InitialDirectory))
                dlg.InitialDirectory = InitialDirectory;

            if (dlg.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;

            FileName = dlg.FolderName;
            return CommonFileDialogResult.Ok;
        }
    }
}
