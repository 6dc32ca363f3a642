using System.Collections.ObjectModel;
using System.Linq;

namespace TouchDesigner.RecentFileHistory
{
    /// <summary>
    /// Represents the recent file list
    /// </summary>
    public class RecentFiles : ViewModelCore.ViewModelBase
    {
        #region private members...

        private int maxListEntries;
        private ObservableCollection<RecentFileItem> entries;

        #endregion
        
        #region public properties

        /// <summary>
        /// Maximum number of entries in the list.
        /// </summary>
        public int MaxListEntries
        {
            get { return this.maxListEntries; }
            set { this.SetProperty(ref this.maxListEntries, value, "MaxListEntries"); }
        }

        /// <summary>
        /// All entries within the history list.
        /// </summary>
        public ObservableCollection<RecentFileItem> Entries
        {
            get { return this.entries; }
            set { this.SetProperty(ref this.entries, value, "Entries"); }
        }
        
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public RecentFiles()
        {
            // Default capacity used when no maximum is given.
            this.MaxListEntries = 4; // DEFAULT VALUE!
            this.Entries = new ObservableCollection<RecentFileItem>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxListEntries">Maximum number of entries in the list.</param>
        public RecentFiles(int maxListEntries)
        {
            this.MaxListEntries = maxListEntries;
            this.Entries = new ObservableCollection<RecentFileItem>();
        }
        #endregion

        #region public methods...

        /// <summary>
        /// Reset order number in list elements.
        /// </summary>
        public void ReorgOrderNo()
        {
            // Order numbers equal list positions, 0 at the top; they must be renumbered after
            // every insert or remove because OpenParameter depends on them.
            for (var index = 0; index < this.Entries.Count; index++)
            {
                this.Entries[index].OrderNo = index;
            }
        }

        /// <summary>
        /// Adds a new entry to the history list.
        /// </summary>
        /// <param name="item">Represents the new list element.</param>
        /// <param name="insertOnTop">Indicates that the new element is to be inserted at the top of the list instead of being appended.</param>
        public void AddFileEntry(RecentFileItem item, bool insertOnTop)
        {
            if (item == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(item.FilePath) == true)
            {
                return;
            }

            // first remove any existing item with the same file in history list...
            this.RemoveFileEntry(item.FilePath);

            // make sure that list is created...
            if (this.Entries == null)
            {
                this.Entries = new ObservableCollection<RecentFileItem>();
            }

            // if list has reached its maximum length, make space for new entry...
            if (this.Entries.Count >= this.MaxListEntries)
            {
                this.Entries.RemoveAt(this.Entries.Count - 1);
            }

            // determine where to put the new item
            if (insertOnTop == true)
            {
                this.Entries.Insert(0, item);
            }
            else
            {
                // ...if it's to be appended
                this.Entries.Add(item);
            }

            // re-orgainize item indices
            this.ReorgOrderNo();
        }

        /// <summary>
        /// Removes the list element with a specific file path from the history list.
        /// </summary>
        /// <param name="filePath">Complete file path.</param>
        public void RemoveFileEntry(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) == true)
            {
                return;
            }

            if (this.Entries == null || this.Entries.Count == 0)
            {
                return;
            }

            // find the position of the element with the specific file path...
            for (var index = 0; index < this.Entries.Count; index++)
            {
                // Paths are matched by exact, case-sensitive string comparison, so the same file
                // with different casing counts as another entry.
                if (this.Entries[index].FilePath == filePath)
                {
                    // only the specific element is to be removed; that's why we can break the loop here...
                    this.Entries.RemoveAt(index);
                    this.ReorgOrderNo();
                    break;
                }
            }
        }

        /// <summary>
        /// Removes all list elements from the history list.
        /// </summary>
        public void Clear()
        {
            // Entries.Clear() will send events to remove the affected memu entries
            this.Entries.Clear();
        }

        #endregion

    }
}
