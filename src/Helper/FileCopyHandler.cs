using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// File copy operation from source file path to target file path.
    /// 
    /// Use as follows:
    /// ---------------
    /// FileCopyHandler copyHandling = new FileCopyHandler("path/to/sourceFile", "path/to/targetFile", overwrite, logLines);
    /// await copyHandling.Start();
    /// 
    /// If any errors occur the property StateOk will contain "false".
    /// </summary>
    public class FileCopyHandler
    {
        private List<string> _operationDetails = new List<string>();

        private bool _stateOk;
        /// <summary>
        /// State indicator. After calling Start the state value true means ok and false indicates an error.
        /// </summary>
        public bool StateOk
        {
            get { return _stateOk; }
            set
            {
                _stateOk = value;
            }
        }

        private string _srcPath;
        /// <summary>
        /// The source path of directory or file (alternatively)
        /// </summary>
        public string SrcPath
        {
            get { return _srcPath; }
            set
            {
                _srcPath = value;
            }
        }

        private string _targetPath;
        /// <summary>
        /// The target path of directory or file (alternatively)
        /// </summary>
        public string TargetPath
        {
            get { return _targetPath; }
            set
            {
                _targetPath = value;
            }
        }

        private List<string> _srcFiles;
        private string _fullSrcFilePath;
        private string _fullDstFilePath;
        private bool _overWriteExistingFiles;
        private int _processedFiles;
        private ObservableCollection<string> _logLines;

        /// <summary>
        /// Signal source full path name for single copy operation.
        /// </summary>
        public string FullSrcFilePath
        {
            get { return _fullSrcFilePath; }
            set
            {
                _fullSrcFilePath = value;
            }
        }

        /// <summary>
        /// Signal target full path name for single copy operation.
        /// </summary>
        public string FullDstFilePath
        {
            get { return _fullDstFilePath; }
            set
            {
                _fullDstFilePath = value;
            }
        }

        private int _errors;
        private int _warnings;
        private string message;

        /// <summary>
        /// Constructor for signal file copy without POU.
        /// </summary>
        /// <param name="srcFilePath">Full source file path without wildcards.</param>
        /// <param name="dstFilePath">Full destination path without wildcards.</param>
        /// <param name="overWriteExistingFiles">Overwrite flag for existing files.</param>
        /// <param name="logLines">String collection with log messages about transfer operations.</param>
        public FileCopyHandler(string srcFilePath, string dstFilePath, bool overWriteExistingFiles, ObservableCollection<string> logLines)
        {
            FullSrcFilePath = srcFilePath;
            FullDstFilePath = dstFilePath;
            _overWriteExistingFiles = overWriteExistingFiles;
            _logLines = logLines;
            // Clears the caller's log collection. A null logLines gets past construction, but
            // Start adds to it unconditionally.
            ResetStatus();
        }

        /// <summary>
        /// Reset status properties.
        /// </summary>
        private void ResetStatus()
        {
            // Counters and StateOk are reset only here, so a second Start on the same instance
            // carries the earlier errors and counts.
            StateOk = false;
            _warnings = 0;
            _errors = 0;
            if (_logLines != null)
            {
                _logLines.Clear();
            }
        }

        /// <summary>
        /// Add Warning to local list.
        /// </summary>
        /// <param name="text"></param>
        private void AddWarning(string text)
        {
            // Warnings are counted but do not fail a run; only errors leave StateOk false.
            text = "Warning: " + text;
            _logLines.Add(text);
            _operationDetails.Add(text);
            _warnings++;
        }

        /// <summary>
        /// Add error to local list.
        /// </summary>
        /// <param name="text"></param>
        private void AddError(string text)
        {
            text = "Error: " + text;
            _logLines.Add(text);
            _operationDetails.Add(text);
            _errors++;
        }

        /// <summary>
        /// Verify destination path and create if not exists.
        /// </summary>
        /// <param name="filePath">Destination path for directory or filepath for file.</param>
        private bool VerifyDestinationPath(string filePath)
        {
            bool ret = true;
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            // A path with no directory part throws after logging. A failure to create the
            // directory returns false.
            string dirPath = Path.GetDirectoryName(filePath);
            if (string.IsNullOrEmpty(dirPath))
            {
                message = string.Format("The export drive/path for file {0} is invalid. Please select a valid path and retry the operation!", filePath);
                _logLines.Add(message);
                AddError(message);
                throw new System.ArgumentNullException(message);
            }

            try
            {
                if (!System.IO.Directory.Exists(dirPath))
                {
                    System.IO.Directory.CreateDirectory(dirPath);
                }
            }
            catch (Exception)
            {
                message = "Can't create directory: " + dirPath;
                System.Console.Error.WriteLine(message);
                _logLines.Add(message);
                AddError(message);

                return false;
            }

            return ret;
        }

        /// <summary>
        /// Private copy method for concurrent execution.
        /// </summary>
        private void CopyFiles()
        {
            string targetFile;
            FileInfo fileInfo = null;
            List<FileInfo> files = null;

            // Pattern mode searches only the top level of _srcPath and copies each file by name
            // into _targetPath. A per-file failure is a warning, so the run can still succeed.
            if (_srcFiles != null)
            {
                files = DirectoryHelper.GetDirFileInfos(this._srcPath, false, this._srcFiles.ToArray(), ref files);
                // Copy to target - include sub dirs
                foreach (FileInfo item in files)
                {
                    try
                    {
                        targetFile = Path.Combine(_targetPath, item.Name);
                        item.CopyTo(targetFile, _overWriteExistingFiles);
                        _processedFiles++;
                    }
                    catch (Exception ex)
                    {
                        message = "Write error: " + item.Name + " - " + ex.Message;
                        AddWarning(message);
                    }
                }
            }
            else if (!string.IsNullOrEmpty(_fullSrcFilePath) && !string.IsNullOrEmpty(_fullDstFilePath))
            {
                try
                {
                    // The FileInfo constructor throws on malformed paths. That is logged as an
                    // error and the copy is skipped.
                    fileInfo = new FileInfo(_fullSrcFilePath);
                }
                catch (Exception exr)
                {
                    message = "Source file access error: " + _fullSrcFilePath + " - " + exr.Message;
                    AddError(message);
                }

                if (fileInfo != null)
                {
                    try
                    {
                        // With overwrite off, an existing target throws and counts as an error.
                        fileInfo.CopyTo(_fullDstFilePath, _overWriteExistingFiles);
                        _processedFiles++;
                    }
                    catch (Exception ex)
                    {
                        message = "Write error: " + fileInfo.Name + " - " + ex.Message;
                        AddError(message);
                    }

                }
            }

        }

        /// <summary>
        /// Start copy operation async/await.
        /// </summary>
        /// <returns>On error return false and on success true.</returns>
        public async Task<bool> Start()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            try
            {
                tcs.SetResult(StateOk);

                var startDateTime = DateTime.Now;

                message = ">>> Copy start: " + startDateTime.ToLongTimeString() + " <<<";
                _logLines.Add(message);

                // Copying runs on the thread pool, so the caller's thread is free while Start is
                // awaited.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        CopyFiles();
                        // Success means no errors. An exception escaping CopyFiles also marks
                        // failure.
                        if (_errors <= 0)
                        {
                            StateOk = true;
                        }
                    }
                    catch (Exception)
                    {
                        StateOk = false;
                    }

                    if (StateOk)
                    {
                        message = "File Transfer: Ok";
                        if (_warnings > 0)
                        {
                            message += " (mit Warnungen)";
                        }
                        _logLines.Add(message);
                    }
                    else
                    {
                        message = "File Transfer: Abbruch mit Fehler";
                        _logLines.Add(message);
                    }
                    // Counts only files that were actually copied.
                    _logLines.Add("Kopierte Files: " + this._processedFiles);
                });
            }
            catch (Exception)
            {
                tcs.SetResult(false);
            }

            // The end line is logged whether the copy succeeded or failed.
            var endOfTime = DateTime.Now;

            message = ">>> Copy beendet: " + endOfTime.ToLongTimeString() + " <<<";
            _logLines.Add(message);

            return StateOk;
        }

    }
}
