/*
 * Tests the project document's new-project defaults, store and load round trip, file locking, a
 * failed save and opening a missing file, all without running its constructor. Every document
 * comes from NewDocument. xUnit makes a new class instance for each test, so each test gets its
 * own temp folder under root, and Dispose deletes that folder afterwards.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using TouchDesigner.DocumentManagement;
using TouchDesigner.Models;
using TouchDesigner.TouchDocuments;
using TouchDesigner.ViewModels;
using Xunit;

namespace TouchDesigner.Tests
{
    /// <summary>
    /// The document's constructor and its successful save and open read the user settings, whose
    /// class holds WPF types that plain .NET cannot load; these tests therefore take the document
    /// without its constructor and stop short of the settings.
    /// </summary>
    public class ProjectDocumentTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the folder name holds only safe
        /// characters. Only the tests that write files create the folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "td-doc-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // OpeningAMissingFileFails never creates the folder, so its existence is checked
            // first. The recursive delete removes any project files written inside it.
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private static TouchProjectDocument NewDocument()
        {
            // GetUninitializedObject skips the constructor and the field initializers, so every
            // field starts at null, zero or false until a method sets it.
            return (TouchProjectDocument)RuntimeHelpers.GetUninitializedObject(typeof(TouchProjectDocument));
        }

        [Fact]
        public void NewDocumentHoldsAProjectWithItsDefaults()
        {
            TouchProjectDocument doc = NewDocument();

            // OnNewDocument takes null here and must return true. Project is only read after this
            // call fills it.
            Assert.True(doc.OnNewDocument(null));

            Project project = doc.Project;
            Assert.Equal(TouchOrientationOptions.Vertical, project.TouchOrientation);
            Assert.Equal(48, project.DefaultPaletteColorNames.Count);
            Assert.Equal(4, project.PieperSignals.Count);
            Assert.Equal(15, project.IsygltPageNoForId.Length);
            Assert.All(project.IsygltPageNoForId, id => Assert.Equal(255, id));
        }

        [Fact]
        public void StoredProjectLoadsBackWithItsPagesAndFormatVersion()
        {
            TouchProjectDocument doc = NewDocument();
            doc.OnNewDocument(null);
            doc.Project.PanelProjectName = "Demo";
            PageContainer page = doc.Project.CreateTouchPage();
            page.Name = "Start";
            // The folder must exist before the store, because the Serializer writes the file at
            // this path.
            string path = Path.Combine(root, "Demo" + Globals.DocumentFileExt);
            Directory.CreateDirectory(root);

            // One Serializer class handles both directions, and the mode chooses whether it writes
            // the document or reads it.
            doc.Serialize(new Serializer(path, Serializer.Mode.store));
            TouchProjectDocument loaded = NewDocument();
            // The loading document is prepared the same way as the stored one, with OnNewDocument,
            // before the load runs.
            loaded.OnNewDocument(null);
            loaded.Serialize(new Serializer(path, Serializer.Mode.load));

            Assert.Equal("Demo", loaded.Project.PanelProjectName);
            // The version bytes 1, 2 and 9 come back from the stored file together with the name
            // and the single page.
            Assert.Equal(new byte[] { 1, 2, 9 }, new[] { loaded.Project.MajorVersion, loaded.Project.MinorVersion, loaded.Project.BuildVersion });
            Assert.Equal("Start", Assert.Single(loaded.Project.PageContainerList).Name);
        }

        /// <summary>
        /// Closing a document (DocumentBase.CloseDocument) stops its auto-save timer, a WPF type,
        /// then unlocks its file; the unlock is what lets the project open again.
        /// </summary>
        [Fact]
        public void LockedProjectRefusesASecondOpenUntilUnlocked()
        {
            string path = Path.Combine(root, "Demo" + Globals.DocumentFileExt);
            Directory.CreateDirectory(root);
            // The file only needs to exist so it can be locked, so a minimal element is enough.
            File.WriteAllText(path, "<Project/>");
            TouchProjectDocument doc = NewDocument();
            doc.LockFile(path);

            // A second, separate document is refused while the first one holds the lock.
            Assert.False(NewDocument().OnOpenDocument(path));
            doc.UnlockFile();
            // A fresh document checks the lock, so the result depends on the file and not on the
            // state of the document that locked it.
            Assert.False(NewDocument().IsFileAccessLocked(path));
        }

        [Fact]
        public void AFailedSaveLeavesTheStoredFileAsItWas()
        {
            string path = Path.Combine(root, "Demo" + Globals.DocumentFileExt);
            Directory.CreateDirectory(root);
            File.WriteAllText(path, "<Project/>");

            // XmlSerializer cannot write a dictionary, so this save fails.
            Assert.ThrowsAny<Exception>(() => new Serializer(path, Serializer.Mode.store).Serialize(new System.Collections.Generic.Dictionary<string, string>()));
            // The earlier content is read back unchanged after the store threw.
            Assert.Equal("<Project/>", File.ReadAllText(path));
        }

        [Fact]
        public void OpeningAMissingFileFails()
        {
            TouchProjectDocument doc = NewDocument();

            Assert.False(doc.OnOpenDocument(Path.Combine(root, "missing" + Globals.DocumentFileExt)));
            // These are the defaults from skipping the constructor, so they show the failed open
            // set neither the path nor the loaded flag.
            Assert.Null(doc.DocumentFilePath);
            Assert.False(doc.ContentLoaded);
        }
    }
}
