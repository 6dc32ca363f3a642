/*
 * Keeps a document tied to a file on disk, loading and storing it through the XML-based
 * Serializer, optionally gzip-compressed. While a document is open or saved, its file is held open
 * with no sharing, so other processes cannot write it. A background DispatcherTimer checks every
 * ten seconds and, when no registered IWorkloadState reports busy and the configured cycle has
 * elapsed, rotates three numbered backup copies and re-saves the document. Save and autosave share
 * the in-progress flags, so neither re-enters the other and only the outer operation releases and
 * retakes the file lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.IO;
using System.IO.Compression;
using System.Windows.Threading;
using System.Xml;

namespace TouchDesigner.DocumentManagement
{
    public abstract partial class DocumentBase: IDocument
    {
        /// <summary>
        /// Path of the backing file; it is only set after a load or store succeeds, and autosave
        /// backups are derived from it.
        /// </summary>
        private string _documentFilePath;
        private bool _formatBinary;
        private bool _contentLoaded;
        private bool _changed;
        /// <summary>
        /// Held open with FileShare.None between operations as the file lock; closed by UnlockFile,
        /// which must run before the document writes its own file.
        /// </summary>
        private FileStream _lockFileStream;

        private bool _saveInProgress;
        private bool _autoSaveInProgress;
        /// <summary>
        /// Time of the last successful save; HandleAutoSave uses it to restart the cycle after a
        /// save that came later than the next scheduled autosave.
        /// </summary>
        private DateTime _saveTimeStamp;
        private DateTime _nextAutoTimeStamp;
        private bool _autoSaveEnabled;
        private int _autoSaveCycleMinute;       // cycle time in minutes
        private DispatcherTimer _timer;

        /// <summary>
        /// Providers polled on each timer tick; if any one reports busy, that tick skips autosave.
        /// </summary>
        private List<IWorkloadState> sharedDataServices;
        internal List<IWorkloadState> SharedDataServices { get => sharedDataServices; set => sharedDataServices = value; }

        public string DocumentFilePath { get => _documentFilePath; set => _documentFilePath = value; }
        public bool   FormatBinary { get => _formatBinary; set => _formatBinary = value; }
        public bool   Changed { get => _changed; set => _changed = value; }
        public bool   ContentLoaded { get => _contentLoaded; set => _contentLoaded = value; }
        public bool   IsSaveInProgress { get => _saveInProgress; }
        public bool   IsAutoSaveInProgress { get => _autoSaveInProgress;  }
        public bool   AutoSaveEnabled { get => _autoSaveEnabled; set => _autoSaveEnabled = value; }
        public int    AutoSaveCycleMinute { get => _autoSaveCycleMinute; set => _autoSaveCycleMinute = value; }


        public virtual bool IsChanged()
        {
            return _changed;
        }

        public abstract bool OnNewDocument(string filePath, bool formatBinary = false);

        public abstract void Serialize(Serializer serializer);

        /// <summary>
        /// Autosave settings are read here and read again on every autosave check, so changes to
        /// the settings apply without restarting the service.
        /// </summary>
        public DocumentBase()
        {
            Changed = false;
            ContentLoaded = false;
            _saveInProgress = false;
            _autoSaveInProgress = false;
            AutoSaveEnabled = Properties.Settings.Default.AutoSaveEnabled;
            AutoSaveCycleMinute = Properties.Settings.Default.AutoSaveCycle;
        }

        public void AddDataShareService(IWorkloadState stateProvider)
        {
            // The list is created on first registration, so it stays null until a provider is
            // added and timer_Tick must allow for that.
            if (SharedDataServices == null)
                SharedDataServices = new List<IWorkloadState>();

            SharedDataServices.Add(stateProvider);
        }

        public virtual bool OnOpenDocument(string filePath, bool formatBinary = false)
        {
            bool result = false;

            if (string.IsNullOrEmpty(filePath))
                filePath = DocumentFilePath;

            // Missing files are not reported as locked, so a bad path passes this check and fails
            // inside Serialize instead, returning false.
            if (IsFileAccessLocked(filePath))
                return false;

            // Serialize gets a load-mode serializer, so Serializer.Serialize would throw here;
            // only Deserialize accepts this mode.
            Serializer serializer = new Serializer(filePath, Serializer.Mode.load, formatBinary);
            try
            {
                Serialize(serializer);
                DocumentFilePath = filePath;
                ContentLoaded = true;
                result = true;
            }
            catch (Exception err)
            {
                Console.Error.WriteLine("Deserialization failed for: " + filePath);
                Console.Error.WriteLine(err.Message);
                if (err.InnerException != null)
                    Console.Error.WriteLine(err.InnerException);
                result = false; 
            }

            // The lock is taken only after a successful load, so a failed open leaves the file
            // free and DocumentFilePath unchanged.
            if(result)
                LockFile(filePath);

            return result;
        }

        public virtual bool OnSaveDocument(string filePath, bool saveAs)
        {
            bool result = false;

            // A call made while a save is already running reports success without writing.
            if (_saveInProgress)
                return true;

            _saveInProgress = true;

            if (string.IsNullOrEmpty(filePath))
                filePath = DocumentFilePath;

            if (string.IsNullOrEmpty(filePath))
            {
                _saveInProgress = false;
                throw new ArgumentNullException("File path not defined for save operation!");
            }

            // The lock stream shares nothing, so it has to be closed before the file can be
            // written; during autosave HandleAutoSave has already released it and retakes it
            // itself.
            if(_autoSaveInProgress == false)
                UnlockFile();

            {
                try
                {
                    // This serializer is built without a format flag, so it uses the constructor's
                    // default of false.
                    Serializer serializer = new Serializer(filePath, Serializer.Mode.store);
                    Serialize(serializer);
                    DocumentFilePath = filePath;
                    _saveTimeStamp = DateTime.Now;
                    result = true;
                }
                catch (Exception err)
                {
                    Console.Error.WriteLine("Serializing failed: ");
                    Console.Error.WriteLine(err.Message);
                    result = false;
                }
                finally
                {
                    // The flag is cleared whether or not serialization threw, so a failed save
                    // does not block later saves.
                    _saveInProgress = false;
                }
            }

            if(_autoSaveInProgress == false)
                LockFile(filePath);

            return result;
        }

        public virtual void CloseDocument()
        {
            StopAutoSaveService();
            UnlockFile();
        }

        /// <summary>
        /// Tries to open the file exclusively and closes it at once. A missing file or directory
        /// counts as unlocked; any IOException, such as a sharing violation, or other error counts
        /// as locked.
        /// </summary>
        public virtual bool IsFileAccessLocked(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException();
            }

            bool result = false;
            try
            {
                using (FileStream stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (FileNotFoundException /* ignore this exception */)
            {
            }
            catch (DirectoryNotFoundException /* ignore this exception */)
            {
            }
            catch (IOException IOErr)
            {
                Console.Error.WriteLine("IsFileAccessLocked(... - " + IOErr.Message);
                result = true;
            }
            catch (Exception err)
            {
                Console.Error.WriteLine("IsFileAccessLocked(... - unexpected access error: " + err.Message);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Opens the file for reading with no sharing and keeps the stream as the lock. The result
        /// is true whether or not the open succeeded.
        /// </summary>
        public virtual bool LockFile(string filePath)
        {
            bool result = false;
            try
            {
                _lockFileStream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None); 
                result = true;
            }
            catch (Exception err)
            {
                Console.Error.WriteLine("LockFile(... - access error: " + err.Message);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Closes the lock stream, if any; the field keeps the closed stream, and false is returned
        /// only when Close throws.
        /// </summary>
        public virtual bool UnlockFile()
        {
            if (_lockFileStream != null)
            {
                try 
                { 
                    _lockFileStream.Close();
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on each permitted timer tick and decides whether an autosave is due, rescheduling
        /// the next one in every path that sets the next time.
        /// </summary>
        private void HandleAutoSave()
        {
            if (_saveInProgress || _autoSaveInProgress)
                return;

            _autoSaveInProgress = true;
            AutoSaveEnabled = Properties.Settings.Default.AutoSaveEnabled;
            AutoSaveCycleMinute = Properties.Settings.Default.AutoSaveCycle;

            // With autosave disabled or no file yet, the due time is still pushed one cycle ahead,
            // so a later enable or first save waits a full cycle.
            if(AutoSaveEnabled == false)
            {
                SetNextAutoSaveTimeStamp();
                _autoSaveInProgress = false;
                return;
            }

            if ( string.IsNullOrEmpty(_documentFilePath))
            {
                SetNextAutoSaveTimeStamp();
                _autoSaveInProgress = false;
                return;
            }

            // set new cycle after the document was saved by some reason (open, save as, etc.)
            if (_saveTimeStamp > _nextAutoTimeStamp)
                SetNextAutoSaveTimeStamp(_saveTimeStamp);

            if (DateTime.Now >= _nextAutoTimeStamp)
            {
                _autoSaveInProgress = true;
                // The backup names replace the path's last character with 1, 2 or 3; for
                // "plan.tdx" they are "plan.td1", "plan.td2" and "plan.td3".
                string basePath = _documentFilePath.Substring(0, _documentFilePath.Length - 1);
                string auto1 = basePath + "1";
                string auto2 = basePath + "2";
                string auto3 = basePath + "3";

                try
                {
                    // Copies run from oldest to newest, so each backup shifts one slot back before
                    // being overwritten; a failed step is logged and rotation continues.
                    if (System.IO.File.Exists(auto2))
                        System.IO.File.Copy(auto2, auto3, true);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }

                try
                {
                    if (System.IO.File.Exists(auto1))
                        System.IO.File.Copy(auto1, auto2, true);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }

                try
                {
                    UnlockFile();
                    // The file on disk is copied to the first backup before re-saving, so backup 1
                    // holds the state before this autosave. UnlockFile comes first because the
                    // exclusive lock would block the copy.
                    System.IO.File.Copy(_documentFilePath, auto1, true);

                    SetNextAutoSaveTimeStamp();
                    // Because _autoSaveInProgress is set, OnSaveDocument leaves the lock alone and
                    // the explicit LockFile below retakes it.
                    if (OnSaveDocument(_documentFilePath, false))
                        SetNextAutoSaveTimeStamp();

                    LockFile(_documentFilePath);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }

            _autoSaveInProgress = false;
        }

        /// <summary>
        /// Runs on the dispatcher thread that created the timer, so the busy check and autosave
        /// share that thread with the rest of the document's work on it.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            bool autoSaveAllowed = true;

            if(SharedDataServices != null)
            {
                foreach(IWorkloadState state in SharedDataServices)
                {
                    if(state.IsBusy())
                    {
                        autoSaveAllowed = false;
                        break;
                    }
                }
            }

            if (autoSaveAllowed)
                HandleAutoSave();
        }

        private void SetNextAutoSaveTimeStamp()
        {
            // Schedules one cycle from now; a cycle of 0 makes every check due.
            _nextAutoTimeStamp = DateTime.Now.Add(TimeSpan.FromMinutes((double)AutoSaveCycleMinute));
        }

        private void SetNextAutoSaveTimeStamp(DateTime lastDateTime)
        {
            _nextAutoTimeStamp = lastDateTime.Add(TimeSpan.FromMinutes((double)AutoSaveCycleMinute));
        }

        /// <summary>
        /// Creates and starts the timer on the given dispatcher at Background priority, so Tick is
        /// raised on that dispatcher's thread. The inner null check covers a second call made
        /// before the first queued action has run.
        /// </summary>
        public void StartAutoSaveService(Dispatcher dispatcher)
        {
            if (_timer != null || dispatcher == null)
                return;

            dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    _timer.Interval = TimeSpan.FromSeconds((double)10);
                    // Removing the handler before adding it keeps the timer from holding two
                    // subscriptions.
                    _timer.Tick -= timer_Tick;
                    _timer.Tick += timer_Tick;
                }
                // The first autosave is due one full cycle after the service starts.
                SetNextAutoSaveTimeStamp();
                _timer.Start();
            }));
        }

        public void StopAutoSaveService()
        {
            if(_timer != null)
            {
                try
                {
                    // The timer object is kept after stopping, so a later StartAutoSaveService
                    // call returns early at its null check.
                    _timer.Tick -= timer_Tick;
                    _timer.Stop();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Wraps a file path, a load or store mode and a gzip flag, and writes or reads one object
    /// graph with XmlSerializer in the matching mode.
    /// </summary>
    public class Serializer
    {
        public enum Mode { store, load };

        readonly string filePath;
        public string FilePath { get { return filePath; } }

        readonly bool formatBinary;
        public bool FormatBinary { get { return formatBinary; } }

        readonly Mode workMode = Mode.store;
        public Mode WorkMode { get { return workMode; } }

        private Serializer() { }

        public Serializer(string filePath, Mode workMode, bool formatBinary = false)
        {
            this.filePath = filePath;
            this.workMode = workMode;
            this.formatBinary = formatBinary;
        }

        /// <summary>
        /// The XmlSerializer is built from the runtime type of what, so a null argument throws
        /// before anything is written.
        /// </summary>
        public virtual void Serialize<T>(T what)
        {
            if(string.IsNullOrEmpty(FilePath))
            {
                throw new ArgumentNullException("File path not defined");
            }

            if (WorkMode != Mode.store)
            {
                throw new ArgumentException("Wrong mode for serialization " + workMode);
            }

            // The content is built in memory first, so an existing file is only replaced after
            // serialization has succeeded.
            using (MemoryStream stream = new MemoryStream())
            {
                if (FormatBinary)
                {
                    // Disposing the GZipStream before the bytes are written flushes the compressed
                    // tail into the stream.
                    using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
                    {
                        System.Xml.Serialization.XmlSerializer binSer = new System.Xml.Serialization.XmlSerializer(what.GetType());
                        binSer.Serialize(zip, what);
                    }
                }
                else
                {
                    System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(what.GetType());
                    ser.Serialize(stream, what);
                }
                File.WriteAllBytes(FilePath, stream.ToArray());
            }
        }

        /// <summary>
        /// what must be a non-null instance, since its runtime type chooses the XmlSerializer; it
        /// is replaced by the newly read object.
        /// </summary>
        public virtual void Deserialize<T>(ref T what)
        {
            System.Xml.Serialization.XmlSerializer ser = null;

            if (string.IsNullOrEmpty(FilePath))
            {
                throw new ArgumentNullException("File path not defined");
            }

            // With store = 0 and load = 1, the masked test passes only in load mode.
            if ((WorkMode & Mode.load) != Mode.load)
            {
                throw new ArgumentException("Wrong mode for deserialization " + workMode);
            }

            using (Stream stream = File.OpenRead(FilePath))
            {
                if (FormatBinary)
                {
                    // The flag must match how the file was written; reading plain XML as gzip, or
                    // the reverse, throws and reaches OnOpenDocument's catch.
                    using (GZipStream zip = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        ser = new System.Xml.Serialization.XmlSerializer(what.GetType());
                        what = (T)ser.Deserialize(zip);
                    }
                }
                else
                {
                    ser = new System.Xml.Serialization.XmlSerializer(what.GetType());
                    what = (T)ser.Deserialize(stream);
                }
            }
        }
    }
}
