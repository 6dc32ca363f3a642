/*
 * Exports a compiled touch project. It gathers page files from a global resources tree (a base
 * folder, an orientation folder and an optional style subfolder) and from the compile result, then
 * merges them into one list. It keeps only the files whose name is absent from the export target
 * or whose last write time differs from the copy there, and copies those into the target. Start
 * runs the work on a worker thread: RefreshOutputDirectories prepares the work folder,
 * ExportTouchFiles runs the collect, merge, filter and copy steps in a fixed order, and
 * WriteBuildExportDetailsInfo saves the collected warnings and errors. The steps share state
 * through instance fields: the file lists, the counters and the caller's log collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;
using TouchDesigner.Properties;
using TouchDesigner.Helper;

namespace TouchDesigner.CompileTools
{
    /// <summary>
    /// Holds the state of one export run. _errors and _warnings are zeroed only by the constructor,
    /// not by ResetStatus, so a second Start on the same instance carries earlier counts forward.
    /// </summary>
    class BuildExport
    {
        internal enum BuildExportStep { None, Compile, Export }

        private bool _specialModeActive = false;
        private List<PageContainer> _userPageList;
        private Project _project = null;

        /// <summary>
        /// Every warning and error, already prefixed, collected for the BuildExportDetails.txt file
        /// written at the end of the run.
        /// </summary>
        private List<string> _buildExportDetails = new List<string>();

        private string _globalResourcesTouchRootPath = null;
        private string _srcPath = null;
        private string _buildExportWorkPath = null;
        private string _exportTargetPath = null;
        private string _buildExportTempPath = null;
        private string _buildExportInfoPath = null;
        private bool _touchHorizontal = false;
        private string _specialPagesStyle = null;

        /// <summary>
        /// Becomes true only when the export finishes without an exception and with no recorded
        /// error.
        /// </summary>
        public bool BuildOk { get; set; } = false;
        private int _errors = 0;
        private int _warnings = 0;
        /// <summary>
        /// Log collection owned by the caller; progress messages, warnings, errors and the final
        /// summary are all appended here.
        /// </summary>
        private ObservableCollection<string> _logLines;
        private int _processedSpecialPages = 0;
        private int _processedStyleSpecialPages = 0;
        private int _processedUserOtherFiles = 0;
        private int _processedUserPages = 0;
        /// <summary>
        /// Number of files left after the change filter; stays at zero when the filter is skipped
        /// because the target or the merged list is empty.
        /// </summary>
        private int _changedPages = 0;
        /// <summary>
        /// Number of files actually copied, so it falls below _changedPages when a copy fails and
        /// becomes a warning.
        /// </summary>
        private int _processedChangedPages = 0;
        private string message;
        private List<FileInfo> _userOtherFileInfos = null;
        private List<FileInfo> _userPageFileInfos = null;
        private List<FileInfo> _specialPageFileInfos = null;
        private List<FileInfo> _styleSpecialPageFileInfos = null;

        /// <summary>
        /// Files currently in the export target, used as the baseline that the freshly merged list
        /// is compared against.
        /// </summary>
        private List<FileInfo> _overAllLastFileInfos = null;
        /// <summary>
        /// Merged list of all source files; AdjustToChangedFileLists narrows it to the files
        /// CopyFiles writes.
        /// </summary>
        private List<FileInfo> _overAllFileInfos = null;

        public BuildExport(bool specialModeActive, Project project, List<PageContainer> userPageList, string globalResourcesTouchRootPath,
                string compileResultPath, string buildExportWorkPath, string exportTargetPath, ObservableCollection<string> logLines)
        {
            this.BuildOk = false;
            this._specialModeActive = specialModeActive;
            this._warnings = 0;
            this._errors = 0;
            this._processedSpecialPages = 0;
            this._processedStyleSpecialPages = 0;
            this._processedUserPages = 0;
            this._changedPages = 0;
            this._processedChangedPages = 0;
            this._project = project;
            // Chooses the horizontal or vertical resources subfolder for the special and style
            // pages.
            this._touchHorizontal = (project.TouchOrientation == TouchOrientationOptions.Horizontal);
            this._userPageList = userPageList;
            this._globalResourcesTouchRootPath = globalResourcesTouchRootPath;
            // The compile output is the source folder for user pages and other user files.
            this._srcPath = compileResultPath;
            this._buildExportWorkPath = buildExportWorkPath;
            this._exportTargetPath = exportTargetPath;
            this._specialPagesStyle = project.SpecialPagesStyle;
            this._logLines = logLines;

            this._buildExportDetails?.Clear();
            // The lists are still null here, so the null-conditional clears inside ResetStatus do
            // nothing on a new instance.
            this.ResetStatus();
        }

        private void ResetStatus()
        {
            this.BuildOk = false;
            this._changedPages = 0;
            this._processedSpecialPages = 0;
            this._processedStyleSpecialPages = 0;
            this._processedUserOtherFiles = 0;
            this._processedUserPages = 0;
            this._userOtherFileInfos?.Clear();
            this._userPageFileInfos?.Clear();
            this._specialPageFileInfos?.Clear();
            this._styleSpecialPageFileInfos?.Clear();
            this._overAllLastFileInfos?.Clear();
            this._overAllFileInfos?.Clear();
        }

        /// <summary>
        /// Ensures the export target path is set, then prepares the work folder with its tmp and
        /// info subfolders. A missing target path is recorded as an error and raised as an
        /// exception, which Start catches. A failed folder creation is logged and returns false.
        /// </summary>
        private bool RefreshOutputDirectories()
        {
            if (string.IsNullOrEmpty(this._exportTargetPath))
            {
                message = Resources.str_The_build_export_drive_path_is_needed;
                _logLines.Add(message);
                this.AddError(message);
                throw new ArgumentNullException(message);
            }

            if (!Directory.Exists(this._buildExportWorkPath))
            {
                try
                {
                    Directory.CreateDirectory(this._buildExportWorkPath);
                }
                catch (Exception)
                {
                    message = Resources.str_Can_create_directory + ": " + _buildExportWorkPath;
                    System.Console.Error.WriteLine(message);
                    _logLines.Add(message);
                    this.AddError(message);
                    return false;
                }
            }

            // Only files directly in the work folder are deleted; subfolders such as tmp and info
            // are kept. A file that cannot be deleted becomes a warning, not an error.
            DirectoryInfo di = new DirectoryInfo(this._buildExportWorkPath);
            foreach (FileInfo file in di.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    message = Resources.str_Write_error + ": " + file + " / " + ex.Message;
                    this.AddWarning(message);
                }
            }

            var tempPath = Path.Combine(_buildExportWorkPath, "tmp");
            if (!Directory.Exists(tempPath))
            {
                try
                {
                    Directory.CreateDirectory(tempPath);
                }
                catch (Exception)
                {
                    message = Resources.str_Can_create_directory + ": " + tempPath;
                    System.Console.Error.WriteLine(message);
                    _logLines.Add(message);
                    return false;
                }
            }
            // WriteBuildExportDetailsInfo relies on these paths, so this method has to run before
            // it.
            this._buildExportTempPath = tempPath;

            var infoPath = Path.Combine(_buildExportWorkPath, "info");
            if (!Directory.Exists(infoPath))
            {
                try
                {
                    Directory.CreateDirectory(infoPath);
                }
                catch (Exception)
                {
                    message = Resources.str_Can_create_directory + ": " + infoPath;
                    System.Console.Error.WriteLine(message);
                    _logLines.Add(message);
                    return false;
                }
            }
            this._buildExportInfoPath = infoPath;

            return true;
        }

        /// <summary>
        /// Collects the base special pages from the resources root and then from the orientation
        /// subfolder, reusing the same list variable for both calls. The result of the second call
        /// is the list that is kept and counted.
        /// </summary>
        private void CollectSpecialPageFiles()
        {
            var path = this._globalResourcesTouchRootPath;
            if (this._specialPageFileInfos != null)
            {
                this._specialPageFileInfos?.Clear();
            }
            this._specialPageFileInfos = Helper.DirectoryHelper.GetDirFileInfos(path, false, TouchGlobals.ExportPageFileFilter, ref this._specialPageFileInfos);

            if (this._touchHorizontal == true)
            {
                path = Path.Combine(this._globalResourcesTouchRootPath, Globals.GlobalRelativeResourcesTouchHorzPath);
            }
            else
            {
                path = Path.Combine(_globalResourcesTouchRootPath, Globals.GlobalRelativeResourcesTouchVertPath);
            }
            // The orientation folder is picked by _touchHorizontal, for example the horizontal
            // subfolder when the project uses a horizontal touch orientation.
            this._specialPageFileInfos = Helper.DirectoryHelper.GetDirFileInfos(path, false, TouchGlobals.ExportPageFileFilter, ref this._specialPageFileInfos);
            if (this._specialPageFileInfos != null)
            {
                this._processedSpecialPages = this._specialPageFileInfos.Count;
            }
        }

        /// <summary>
        /// Collects the special pages of the chosen style from the style subfolder of the
        /// orientation folder. It does nothing when no style is set, which leaves the list null and
        /// its count at zero.
        /// </summary>
        private void CollectStyleSpecialPageFiles()
        {
            if (string.IsNullOrEmpty(this._specialPagesStyle))
            {
                return;
            }

            // *** style special pages

            string path;
            if (this._touchHorizontal == true)
            {
                path = Path.Combine(_globalResourcesTouchRootPath, Globals.GlobalRelativeResourcesTouchHorzPath);
                path = Path.Combine(path, this._specialPagesStyle);
            }
            else
            {
                path = Path.Combine(_globalResourcesTouchRootPath, Globals.GlobalRelativeResourcesTouchVertPath);
                path = Path.Combine(path, this._specialPagesStyle);
            }
            this._styleSpecialPageFileInfos = Helper.DirectoryHelper.GetDirFileInfos(path, false, TouchGlobals.ExportPageFileFilter, ref this._styleSpecialPageFileInfos);
            if (this._styleSpecialPageFileInfos != null)
            {
                this._processedStyleSpecialPages = this._styleSpecialPageFileInfos.Count;
            }
        }

        /// <summary>
        /// Splits the files of the compile result into user pages and other user files. The lists
        /// are only created when the source folder yields at least one file, so they can stay null.
        /// </summary>
        private void CollectUserFiles()
        {
            // *** user other files and pages

            var path = this._srcPath;
            List<FileInfo> overAllFileInfos = null;
            overAllFileInfos = Helper.DirectoryHelper.GetDirFileInfos(path, false, TouchGlobals.ExportOverAllFileFilter, ref overAllFileInfos);
            if (overAllFileInfos != null && overAllFileInfos.Count > 0)
            {
                this._userPageFileInfos = new List<FileInfo>();
                this._userOtherFileInfos = new List<FileInfo>();
                foreach (var item in overAllFileInfos)
                {
                    if (item != null && item.Name != null)
                    {
                        // A name counts as a user page when it starts with a lowercase p followed
                        // by at least one digit: "p12_main" is a page, while "page1" and "menu"
                        // are other files.
                        if (Regex.IsMatch(item.Name, "^p\\d+"))
                        {
                            this._userPageFileInfos.Add(item);
                        }
                        else
                        {
                            this._userOtherFileInfos.Add(item);
                        }
                    }
                }
                if (this._userOtherFileInfos != null)
                {
                    this._processedUserOtherFiles = this._userOtherFileInfos.Count;
                }
                if (this._userPageFileInfos != null)
                {
                    this._processedUserPages = this._userPageFileInfos.Count;
                }
            }
        }

        /// <summary>
        /// Reads the files already in the export target; their names and write times are the
        /// baseline for deciding what changed.
        /// </summary>
        private void CollectLastBuildExportFileInfosFromTarget()
        {
            var targetPath = this._exportTargetPath;
            this._overAllLastFileInfos = Helper.DirectoryHelper.GetDirFileInfos(targetPath, false, TouchGlobals.ExportOverAllFileFilter, ref this._overAllLastFileInfos);
        }

        /// <summary>
        /// Removes duplicate names across the source lists and builds the merged list. A base
        /// special page is dropped when a style page has the same name. For example, base {a, b}
        /// and style {b} leave base {a}. This step runs only when both special lists are non-empty.
        /// </summary>
        private void AdjustToUniqueSrcFileLists()
        {
            List<FileInfo> uniqueBasicSpecialFiles = null;
            bool match = false;
            if (this._specialPageFileInfos != null && this._specialPageFileInfos.Count > 0 && this._styleSpecialPageFileInfos != null && this._styleSpecialPageFileInfos.Count > 0)
            {
                uniqueBasicSpecialFiles = new List<FileInfo>();
                foreach (var item in this._specialPageFileInfos)
                {
                    match = false;
                    foreach (var itemP in this._styleSpecialPageFileInfos)
                    {
                        if (itemP.Name.Equals(item.Name))
                        {
                            match = true;
                            break;
                        }
                    }
                    if (match == false)
                    {
                        uniqueBasicSpecialFiles.Add(item);
                    }
                }
                // From here on the base list holds only the pages that no style page overrides.
                this._specialPageFileInfos = null;
                this._specialPageFileInfos = uniqueBasicSpecialFiles;
                uniqueBasicSpecialFiles = null;
            }

            // A user page replaces a special page of the same name. Dropping the special page here
            // keeps a later export, which skips the unchanged user page, from copying it back.
            Predicate<FileInfo> isUserPage = s => this._userPageFileInfos != null && this._userPageFileInfos.Exists(u => u.Name.Equals(s.Name));
            // Names are compared exactly, so differences in case are not treated as duplicates.
            this._specialPageFileInfos?.RemoveAll(isUserPage);
            this._styleSpecialPageFileInfos?.RemoveAll(isUserPage);

            // *** build over all list

            this._overAllFileInfos = new List<FileInfo>();

            // The merged order is style pages, base special pages, user pages, then other user
            // files; CopyFiles writes them in this order.
            if (this._styleSpecialPageFileInfos != null && this._styleSpecialPageFileInfos.Count > 0)
            {
                this._processedStyleSpecialPages = this._styleSpecialPageFileInfos.Count;
                this._overAllFileInfos.AddRange(this._styleSpecialPageFileInfos);
            }

            if (this._specialPageFileInfos != null && this._specialPageFileInfos.Count > 0)
            {
                this._overAllFileInfos.AddRange(this._specialPageFileInfos);
            }

            if (this._userPageFileInfos != null && this._userPageFileInfos.Count > 0)
            {
                this._processedUserPages = this._userPageFileInfos.Count;
                this._overAllFileInfos.AddRange(this._userPageFileInfos);
            }

            if (this._userOtherFileInfos != null && this._userOtherFileInfos.Count > 0)
            {
                this._processedUserOtherFiles = this._userOtherFileInfos.Count;
                this._overAllFileInfos.AddRange(this._userOtherFileInfos);
            }
        }

        /// <summary>
        /// Narrows the merged list to the files that need copying. A file is kept when the target
        /// has no file of that name, or when its UTC last write time differs in either direction.
        /// For example, if src holds a and b, the target holds a with the same time and b with
        /// another time, only b is kept.
        /// </summary>
        private void AdjustToChangedFileLists()
        {
            // *** Ergebnise differenzieren: 

            if (this._overAllLastFileInfos != null && this._overAllLastFileInfos.Count > 0 && this._overAllFileInfos != null && this._overAllFileInfos.Count > 0)
            {
                // if there are overAllFileInfos ==> extract changed files (the ones in src which are changed)

                bool match = false;
                List<FileInfo> changedFiles = new List<FileInfo>();
                // Each source file is checked against every target file by name, so the cost grows
                // with the product of both counts.
                foreach (var item in this._overAllFileInfos)
                {
                    match = false;
                    foreach (var itemP in this._overAllLastFileInfos)
                    {
                        if (itemP.Name.Equals(item.Name))
                        {
                            // A name match with a different timestamp leaves match false, so the
                            // file stays in the result.
                            if (item.LastWriteTimeUtc.Equals(itemP.LastWriteTimeUtc) == false)
                            {
                                // file changed ==> keep in overAllFileInfos
                                break;
                            }
                            match = true;
                            break;
                        }
                    }
                    if (match == false)
                    {
                        // file changed or only existing in src
                        changedFiles.Add(item);
                    }
                }
                // When either list was empty this branch is skipped and the full merged list is
                // copied unchanged.
                this._overAllFileInfos = changedFiles;

                // ***

                this._changedPages = this._overAllFileInfos.Count;
            }
        }

        /// <summary>
        /// Copies each remaining file flat into the export target, overwriting any file of the same
        /// name. A failed copy becomes a warning, and the loop continues with the next file.
        /// </summary>
        private void CopyFiles()
        {
            string destFile;
            foreach (var item in this._overAllFileInfos)
            {
                destFile = Path.Combine(this._exportTargetPath, item.Name);
                try
                {
                    item.CopyTo(destFile, overwrite: true);
                    this._processedChangedPages++;
                }
                catch (Exception ex)
                {
                    message = Resources.str_Write_error + ": " + item.Name + " - " + ex.Message;
                    this.AddWarning(message);
                }
            }
        }

        /// <summary>
        /// The order matters: both special lists and the user lists must exist before duplicates
        /// are removed, and the target baseline must be read before anything is copied into the
        /// target.
        /// </summary>
        private void ExportTouchFiles()
        {
            this.CollectSpecialPageFiles();
            this.CollectStyleSpecialPageFiles();
            this.CollectUserFiles();
            this.CollectLastBuildExportFileInfosFromTarget();
            this.AdjustToUniqueSrcFileLists();
            this.AdjustToChangedFileLists();
            
            this.CopyFiles();
        }

        /// <summary>
        /// Prefixes the text, sends it to the log and the details list, and counts it; warnings do
        /// not stop BuildOk from becoming true.
        /// </summary>
        private void AddWarning(string text)
        {
            text = Resources.str_Warnung + ": " + text;
            this._logLines.Add(text);
            this._buildExportDetails.Add(text);
            this._warnings++;
        }

        /// <summary>
        /// Each call increments _errors, and any value above zero keeps BuildOk false at the end of
        /// Start.
        /// </summary>
        private void AddError(string text)
        {
            text = Resources.str_Error + ": " + text;
            this._logLines.Add(text);
            this._buildExportDetails.Add(text);
            this._errors++;
        }

        /// <summary>
        /// Rewrites BuildExportDetails.txt in the info folder with the collected details, skipping
        /// empty lines. No file is written when nothing was recorded, and a write failure goes only
        /// to the console error stream.
        /// </summary>
        private void WriteBuildExportDetailsInfo()
        {
            // Needs _buildExportInfoPath from RefreshOutputDirectories; if that path is still
            // null, Path.Combine throws, and Start's handler turns this into a failed export.
            string buildExportDetailsFilename = Path.Combine(_buildExportInfoPath, "BuildExportDetails.txt");
            if (this._buildExportDetails != null && this._buildExportDetails.Count > 0)
            {
                try
                {
                    using (var writer = new System.IO.StreamWriter(buildExportDetailsFilename, append: false))
                    {
                        foreach (var line in this._buildExportDetails)
                        {
                            if (!string.IsNullOrEmpty(line))
                            {
                                writer.WriteLine(line);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    System.Console.Error.WriteLine(TouchDesigner.Properties.Resources.str_File_saving_failed + ": " + buildExportDetailsFilename);
                }
            }
        }

        /// <summary>
        /// Runs the export on a worker thread and returns BuildOk. Start and end times are logged
        /// around the run, and a summary of counts is always logged, whether the export succeeded
        /// or not.
        /// </summary>
        internal async Task<bool> Start()
        {
            var tcs = new TaskCompletionSource<bool>();
            DateTime now;
            try
            {
                //  check build result
                tcs.SetResult(this.BuildOk);

                now = DateTime.Now;
                message = TouchDesigner.Properties.Resources.str_Export_start + now.ToLongTimeString() + " <<<";
                _logLines.Add(message);

                // Exceptions from the steps are caught inside the lambda and turned into BuildOk
                // false, so the summary lines below are still written.
                await Task.Run(() =>
                {
                    try
                    {
                        this.RefreshOutputDirectories();

                        this.ExportTouchFiles();

                        this.WriteBuildExportDetailsInfo();

                        // Warnings alone do not fail the export; only errors recorded through
                        // AddError do.
                        if (this._errors <= 0)
                        {
                            this.BuildOk = true;
                        }
                    }
                    catch (Exception)
                    {
                        this.BuildOk = false;
                    }


                    if (this.BuildOk)
                    {
                        message = Resources.str_Seiten_Export_Ok;
                        if (this._warnings > 0)
                        {
                            message += Resources.str_mit_Warnungen;
                        }
                        _logLines.Add(message);
                    }
                    else
                    {
                        message = Resources.str_Seiten_Export_Abbruch_mit_Fehler;
                        _logLines.Add(message);
                    }
                    _logLines.Add(Resources.str_Benutzer_Seiten + this._processedUserPages.ToString());
                    _logLines.Add(Resources.str_Benutzer_Dateien + this._processedUserOtherFiles.ToString());
                    _logLines.Add(Resources.str_Sonderseiten + this._processedSpecialPages.ToString());
                    message = this._processedStyleSpecialPages.ToString();
                    if (!string.IsNullOrEmpty(this._specialPagesStyle))
                    {
                        message += " (" + this._specialPagesStyle + ")";
                    }
                    _logLines.Add(Resources.str_Style_Seiten + message);
                    // Logged as changed count over copied count, for example "5 / 4" when one of
                    // five changed files could not be copied.
                    _logLines.Add(Resources.str_Geanderte_exportierte_Dateien + this._changedPages.ToString() + " / " + this._processedChangedPages.ToString());
                }
                );
            }
            catch (Exception)
            {
                tcs.SetResult(false);
            }

            now = DateTime.Now;
            message = Resources.str_Export_beendet + now.ToLongTimeString() + " <<<";
            _logLines.Add(message);

            // The result is read from BuildOk after the worker has finished, not from the task
            // completion source.
            return this.BuildOk;
        }
    }
}
