using System;
using System.IO;
using TouchDesigner.ViewModelCore;
using System.Windows.Input;

namespace TouchDesigner.RecentFileHistory
{
    /// <summary>
    /// Represents each element that is stored in the recent file history.
    /// </summary>
    public class RecentFileItem : ViewModelBase
    {
        #region private members...

        private int orderNo;
        private string shortName;
        private string filePath;
        private ICommand openCommand;
        private object openParameter;

        #endregion

        #region public properties...

        /// <summary>
        /// The order number in the list.
        /// </summary>
        public int OrderNo
        {
            get { return this.orderNo; }
            set
            {
                // Setting the order number also sets OpenParameter, so the open command receives
                // the item's list index as its parameter.
                this.SetProperty(ref this.orderNo, value, "OrderNo");

                OpenParameter = value; // store OrderNumb as parameter for OpenHistoryDataset command...
            }
        }

        /// <summary>
        /// The short name of the file.
        /// </summary>
        public string ShortName
        {
            get { return this.shortName; }
            set { this.shortName = value; }
        }

        /// <summary>
        /// The complete file path.
        /// </summary>
        public string FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }

        /// <summary>
        /// The command that is to be launched if the user clicks on this list item.
        /// </summary>
        public ICommand OpenCommand
        {
            get { return this.openCommand; }
            set { this.openCommand = value; }
        }

        /// <summary>
        /// The instance set as parameter when the command is launched (see above).
        /// </summary>
        public object OpenParameter
        {
            // Mirrors OrderNo and is set only through OrderNo.
            get { return openParameter; }
            // ReSharper disable once UnusedMember.Local
            private set
            {
                this.SetProperty(ref this.openParameter, value, "OpenParameter");
            }
        }

        /// <summary>
        /// True if the instance represents a horizontal separator in the list menu. This is false for this implementation.
        /// </summary>
        public bool IsSeparator
        {
            // ReSharper disable once ConvertToAutoProperty
            get { return false; }
        }
        #endregion

        #region constructor 

        public RecentFileItem(string filePath, ICommand openCommand)
        {
            // Empty paths and missing commands are rejected with ArgumentNullException, even for
            // an empty string.
            if (string.IsNullOrEmpty(filePath) || openCommand == null)
            {
                throw new ArgumentNullException();
            }

            this.OpenCommand = openCommand;
            this.FilePath = filePath;

            this.BuildShortName();
        }
        #endregion

        #region private methods

        private void BuildShortName()
        {
            // ShortName is the file name without directory and extension, e.g. "C:\\p\\Main.tpd"
            // gives "Main".
            if (string.IsNullOrEmpty(this.FilePath) == false)
            {
                // extract name of the file...
                var fileName = Path.GetFileNameWithoutExtension(this.FilePath);

                this.ShortName = fileName;
            }
        }

        #endregion
    }
}
