/*
 * Contracts for a document that can be created, opened, saved, serialized, closed and locked to a
 * file, plus a separate busy check.
 */
namespace TouchDesigner.DocumentManagement
{
    interface IDocument
    {
        string DocumentFilePath { get; set; }
        bool FormatBinary { get; set; }
        bool OnNewDocument(string filePath, bool formatBinary);
        bool OnOpenDocument(string filePath, bool formatBinary);
        bool OnSaveDocument(string filePath, bool saveAs);

        bool IsChanged();
        bool Changed { get; set; }

        void Serialize(Serializer serializer);

        void CloseDocument();

        bool IsFileAccessLocked(string filePath);
        bool LockFile(string filePath);
        bool UnlockFile();
    }

    /// <summary>
    /// This is independent of IDocument and reports only whether work is in progress.
    /// </summary>
    public interface IWorkloadState
    {
        bool IsBusy();
    }
}
