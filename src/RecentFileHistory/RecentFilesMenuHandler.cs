using System;
using System.Collections.Specialized;
using System.Windows.Input;
using TouchDesigner.Properties;

namespace TouchDesigner.RecentFileHistory
{
    /// <summary>
    /// Represents the recent file list.
    /// </summary>
    public class RecentFilesMenuHandler
    {
        #region private members...

        private bool initialLoaded;
        private readonly RecentFiles _recentFiles;
        
        #endregion

        #region public properties

        /// <summary>
        /// Number of entries in list at max.
        /// </summary>
        public int MaxListEntries 
        {
            get 
            {
                // Reports 0 when there is no list.
                return _recentFiles != null ? _recentFiles.MaxListEntries : 0;
            }
            
            set
            {
                if (_recentFiles != null)
                {
                    _recentFiles.MaxListEntries = value;
                }
            }
        }

        /// <summary>
        /// Access the recent list of files.
        /// </summary>
        public RecentFiles RecentFiles
        {
            get
            {
                return _recentFiles;
            }
        }

        /// <summary>
        /// True if initial loaded from persistence.
        /// </summary>
        public bool InitialLoaded
        {
            get { return this.initialLoaded; }
        }
        
        #endregion

        #region constructor

        /// <summary>
        /// Constructor without parameters.
        /// </summary>
        public RecentFilesMenuHandler()
        {
            // _recentFiles is still null here, so this setter does nothing; the capacity comes
            // from the RecentFiles constructor on the next line.
            this.MaxListEntries = 4;
            _recentFiles = new RecentFiles(4);
        }

        /// <summary>
        /// Constructor with parameter.
        /// </summary>
        /// <param name="maxEntries">Max entries in list.</param>
        public RecentFilesMenuHandler(int maxEntries)
        {
            this.MaxListEntries = maxEntries;
            _recentFiles = new RecentFiles(maxEntries);
        }
        #endregion

        #region public methods...

        /// <summary>
        /// Adds a file at the top of the history list.
        /// </summary>
        /// <param name="filePath">File path to use</param>
        /// <param name="command">The command</param>
        public void AddRecentFile(string filePath, ICommand command)
        {
            this.AddRecentFile(filePath, command, true);
        }

        /// <summary>
        /// Adds a file to the history list.
        /// </summary>
        /// <param name="filePath">File path to use</param>
        /// <param name="command">The command</param>
        /// <param name="insertOnTop">true if on top</param>
        // ReSharper disable once UnusedMember.Global, ParameterHidesMember
        public void AddRecentFile(string filePath, ICommand command, bool insertOnTop)
        {
            if (string.IsNullOrEmpty(filePath) || command == null)
            {
                return;
            }

            var item = new RecentFileItem(filePath, command);
            // Any failure while adding is swallowed, and the list is not written to the settings
            // here.
            try
            {
                // add the new element to the history list...
                this.RecentFiles.AddFileEntry(item, insertOnTop);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the list element with a specific file path from the history list.
        /// </summary>
        /// <param name="filePath">Complete file path</param>
        // ReSharper disable once UnusedMember.Global
        public void RemoveFileEntry(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            try
            {
                // Remove the existing entry in files list
                this.RecentFiles.RemoveFileEntry(filePath);

                // Update list in settings
                this.UpdateRecentFilesInSettings();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes all list elements from the history list.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public void ClearRecentFiles()
        {
            this.RecentFiles.Clear();

            // Clear in setting
            this.ClearRecentFilesInSetting();
        }

        /// <summary>
        /// Loads the recent files history list from persisted settings.
        /// </summary>
        /// <param name="command">Default command</param>        
        public void LoadRecentFilesFromSettings(ICommand command)
        {
            // Loads only once per handler and only when stored entries exist.
            if (this.initialLoaded || Settings.Default.RecentFilesList == null || Settings.Default.RecentFilesList.Count == 0)
            {
                return;
            }

            // read any single stored history entry...
            foreach (string filePath in Settings.Default.RecentFilesList)
            {
                // Appending keeps the stored order, since the settings list is written top to
                // bottom by UpdateRecentFilesInSettings.
                this.AddRecentFile(filePath, command, false);
            }

            this.initialLoaded = true;
        }

        /// <summary>
        /// Saves the recent files history list to persistence settings.
        /// </summary>
        public void SaveRecentFilesToSettings()
        {
            this.UpdateRecentFilesInSettings();
        }

        /// <summary>
        /// Updates recent files in persistence settings.
        /// </summary>
        public void UpdateRecentFilesInSettings()
        {
            // A fresh collection replaces the stored one, so settings mirror the current list
            // exactly, including when it is empty.
            var list = new StringCollection();
            
            if (this.RecentFiles != null && this.RecentFiles.Entries != null)
            {
                foreach (RecentFileItem t in this.RecentFiles.Entries)
                {
                    if (string.IsNullOrEmpty(t.FilePath) == false)
                    {
                        list.Add(t.FilePath);
                    }
                }

                // Entries may be empty...
                Settings.Default.RecentFilesList = list;
            }
        }

        /// <summary>
        /// Clear recent files list in persistence settings.
        /// </summary>
        public void ClearRecentFilesInSetting()
        {
            if (Settings.Default.RecentFilesList != null)
            {
                // Only the in-memory settings are changed; nothing shown saves them.
                Settings.Default.RecentFilesList.Clear();
            }
        }

        #endregion

    }
}
