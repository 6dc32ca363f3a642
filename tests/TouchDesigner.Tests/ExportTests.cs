/*
 * Tests BuildExport and FileCopyHandler on real files. Each test gets a fresh root folder under
 * the temp path: the constructor creates the drive folder, Write fills the compile and touch
 * folders as a test needs them, and Dispose, which xUnit calls after each test, deletes the whole
 * tree. Export runs a horizontal project with the "dark" special page style and no page
 * containers, and every handler writes its messages into the shared log that the tests inspect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TouchDesigner.CompileTools;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.Properties;
using TouchDesigner.ViewModels;
using Xunit;

namespace TouchDesigner.Tests
{
    /// <summary>
    /// The export to the USB drive and the firmware copy, on temp folders: "compile" holds the
    /// compiled pages, "touch" the global special pages, "drive" stands for the USB drive.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form, 32 hex digits without hyphens, keeps test runs from sharing a
        /// folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "td-export-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Tests compare whole log lines, so the exact message text matters.
        /// </summary>
        private readonly ObservableCollection<string> log = new ObservableCollection<string>();

        private string Compile => Path.Combine(root, "compile");
        private string Touch => Path.Combine(root, "touch");
        private string Drive => Path.Combine(root, "drive");

        public ExportTests()
        {
            // Only the drive folder exists from the start; the missing-firmware test relies on
            // there being no source files at all.
            Directory.CreateDirectory(Drive);
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        /// <summary>
        /// Creates the folder first, so nested style folders can be filled in one call.
        /// </summary>
        private static void Write(string dir, string name, string text)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), text);
        }

        private string OnDrive(string name)
        {
            return File.ReadAllText(Path.Combine(Drive, name));
        }

        private Task<bool> Export(string target)
        {
            var project = new Project { TouchOrientation = TouchOrientationOptions.Horizontal, SpecialPagesStyle = "dark" };
            var export = new BuildExport(false, project, new List<PageContainer>(), Touch, Compile,
                Path.Combine(root, "build_export"), target, log);
            // Start reports success as its bool result; failures show up as log lines.
            return export.Start();
        }

        /// <summary>
        /// Lays out clashing names: p1.dat exists as user and special page, p251.dat as basic and
        /// dark page, and p252.dat only among the vertical pages, which a horizontal project must
        /// leave out.
        /// </summary>
        private void LayOutPages()
        {
            Write(Compile, "s.dat", "project");
            Write(Compile, "p1.dat", "user 1");
            Write(Compile, "p2.dat", "user 2");
            string horz = Path.Combine(Touch, Globals.GlobalRelativeResourcesTouchHorzPath);
            Write(horz, "p1.dat", "special 1");
            Write(horz, "p250.dat", "special 250");
            Write(horz, "p251.dat", "special 251");
            Write(Path.Combine(horz, "dark"), "p251.dat", "dark 251");
            Write(Path.Combine(Touch, Globals.GlobalRelativeResourcesTouchVertPath), "p252.dat", "vertical 252");
        }

        [Fact]
        public async Task ExportLandsUserPagesOverSpecialPagesAndStylePagesOverBasicOnes()
        {
            LayOutPages();

            Assert.True(await Export(Drive));

            // Five files: p252.dat is missing and each clash leaves one copy.
            Assert.Equal(new[] { "p1.dat", "p2.dat", "p250.dat", "p251.dat", "s.dat" },
                Directory.GetFiles(Drive).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("user 1", OnDrive("p1.dat"));
            Assert.Equal("special 250", OnDrive("p250.dat"));
            Assert.Equal("dark 251", OnDrive("p251.dat"));
            Assert.Equal("project", OnDrive("s.dat"));
        }

        [Fact]
        public async Task ExportAgainCopiesOnlyWhatChanged()
        {
            LayOutPages();
            await Export(Drive);
            Write(Compile, "p2.dat", "user 2 changed");
            // Moved a minute ahead so p2.dat is surely newer than the copy the first export made.
            File.SetLastWriteTimeUtc(Path.Combine(Compile, "p2.dat"), DateTime.UtcNow.AddMinutes(1));
            // Cleared so the assertion below sees only the second run's messages.
            log.Clear();

            Assert.True(await Export(Drive));

            Assert.Equal("user 2 changed", OnDrive("p2.dat"));
            Assert.Equal("user 1", OnDrive("p1.dat"));
            // Only p2.dat changed, so the changed-files line reads 1 / 1.
            Assert.Contains(Resources.str_Geanderte_exportierte_Dateien + "1 / 1", log);
        }

        [Fact]
        public async Task ExportWithoutDrivePathFailsAndCopiesNothing()
        {
            LayOutPages();

            Assert.False(await Export(""));

            Assert.Contains(Resources.str_Error + ": " + Resources.str_The_build_export_drive_path_is_needed, log);
            // The check of the drive path comes before any copy.
            Assert.Empty(Directory.GetFiles(Drive));
        }

        [Fact]
        public async Task FirmwareFileIsCopiedToTheDrive()
        {
            Write(root, "panel.upd", "firmware");
            var copy = new FileCopyHandler(Path.Combine(root, "panel.upd"), Path.Combine(Drive, "panel.upd"), true, log);

            Assert.True(await copy.Start());

            Assert.Equal("firmware", OnDrive("panel.upd"));
        }

        [Fact]
        public async Task MissingFirmwareFileFails()
        {
            var copy = new FileCopyHandler(Path.Combine(root, "missing.upd"), Path.Combine(Drive, "missing.upd"), true, log);

            Assert.False(await copy.Start());

            // The error line carries the file name but not its folder.
            Assert.Contains(log, line => line.StartsWith("Error: Write error: missing.upd"));
            Assert.Empty(Directory.GetFiles(Drive));
        }
    }
}
