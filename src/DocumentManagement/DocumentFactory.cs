/*
 * A process-wide singleton that pairs each open window with its document object. Window types are
 * first mapped to document types with RegisterDocumentType. GetDocument then finds or creates the
 * document for a specific window, keyed by that window's hash code, and ReleaseDocument removes
 * the entry. The same instance also owns the shared copy-paste store and the recent-files menu
 * handler, which the private constructor creates once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TouchDesigner.DocumentManagement
{
    class DocumentFactory
    {
        private CopyPasteStore copyPasteStore;

        public CopyPasteStore CopyPasteStore
        {
            get { return copyPasteStore; }
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, on first access to Instance,
        /// even if several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<DocumentFactory> lazy = new Lazy<DocumentFactory>(() => new DocumentFactory());

        public static DocumentFactory Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private TouchDesigner.RecentFileHistory.RecentFilesMenuHandler _recentFilesMenuHandler;

        private Dictionary<Type, Type> windowDocTypeMap = new Dictionary<Type, Type>();
        private Dictionary<int, IDocument> windowDocMap = new Dictionary<int, IDocument>();

        public TouchDesigner.RecentFileHistory.RecentFilesMenuHandler RecentFilesMenuHandler
        {
            get { return _recentFilesMenuHandler; }
        }

        /// <summary>
        /// Reads 0 and ignores writes when no menu handler exists; otherwise it forwards to the
        /// handler's MaxListEntries.
        /// </summary>
        public int MaxRecentMenuEntries
        {
            get {
                if (_recentFilesMenuHandler != null)
                    return RecentFilesMenuHandler.MaxListEntries;
                return 0;
            }
            set {
                if (_recentFilesMenuHandler != null)
                    RecentFilesMenuHandler.MaxListEntries=value;
            }
        }

        private DocumentFactory()
        {
            copyPasteStore = new CopyPasteStore();
            _recentFilesMenuHandler = new TouchDesigner.RecentFileHistory.RecentFilesMenuHandler();
        }

        public bool RegisterDocumentType(Type windowType, Type documenType)
        {
            // The first document type registered for a window type wins. Later registrations are
            // silently ignored, and the method returns true in both cases.
            if (!windowDocTypeMap.ContainsKey(windowType))
            {
                windowDocTypeMap.Add(windowType, documenType);
            }
            return true;
        }
        /// <summary>
        /// Test if target file already open
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool AllreadyOpen(string filePath)
        {
            bool result = false;
            if (String.IsNullOrEmpty(filePath) || windowDocMap == null || windowDocMap.Count ==0)
                return false;
            foreach (IDocument doc in windowDocMap.Values)
            {
                // Uses plain string equality, so the same file reached through a path that differs
                // in case or separators counts as not open.
                if (doc.DocumentFilePath == filePath)
                    return true;
            }
            return result;
        }

        public IDocument GetDocument(Window window, bool createIfNotExist)
        {
            Type docType = null;
            IDocument document = null;

            // check whether a document type has been registered for the calling window
            if (!windowDocTypeMap.TryGetValue(window.GetType(), out docType))
            {
                throw new ArgumentException("No document type registered for window: " + window.GetType());
            }

            // look up document for calling window
            int key = window.GetHashCode();
            // When createIfNotExist is false and there is no entry, document stays null and null
            // is returned.
            if (!windowDocMap.TryGetValue(key, out document) && createIfNotExist)
            {
                // not found => create
                try
                {
                    // The registered document type needs a parameterless constructor. If
                    // construction fails, the exception reaches the caller and nothing is added to
                    // the map.
                    document = (IDocument)Activator.CreateInstance(docType); // new document
                    windowDocMap.Add(key, document);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return document;
        }

        public void ReleaseDocument(Window window)
        {
            IDocument document = null;

            // This must produce the same key that GetDocument used. An unknown window is only
            // logged to standard error and does not throw.
            int key = window.GetHashCode();
            if (windowDocMap.TryGetValue(key, out document))
            {
                windowDocMap.Remove(key);
                document = null;
            }
            else
            {
                Console.Error.WriteLine("Correspondent document for window not found: " + window.Title);
            }
        }

        public int GetDocumentCount()
        {
            return windowDocMap.Count();
        }
        /// <summary>
        /// Test if data element is in paste store
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool IsPasteObject(Type type)
        {
            return false;
        }
    }
}
