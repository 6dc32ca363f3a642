/*
 * Checks the recent-files handler for newest-first order, no duplicates, a length limit and
 * removal. Renumbering after a removal is also checked.
 */
using System.Linq;
using TouchDesigner.RecentFileHistory;
using TouchDesigner.ViewModelCore;
using Xunit;

namespace TouchDesigner.Tests
{
    public class RecentFilesTests
    {
        [Fact]
        public void NewestComesFirstOnceAndTheOldestDropsOut()
        {
            var handler = new RecentFilesMenuHandler();
            handler.MaxListEntries = 3;
            var open = new DelegateCommand<object>(p => { });

            foreach (string path in new[] { "a.tdp", "b.tdp", "c.tdp", "a.tdp", "d.tdp" })
                handler.AddRecentFile(path, open, true);

            // Trace: after a, b, c the list is c, b, a. Adding a again moves it to the front: a,
            // c, b. Adding d gives d, a, c, and b drops out at the limit of three.
            Assert.Equal(new[] { "d.tdp", "a.tdp", "c.tdp" }, handler.RecentFiles.Entries.Select(e => e.FilePath));
            Assert.Equal(new[] { 0, 1, 2 }, handler.RecentFiles.Entries.Select(e => e.OrderNo));

            // A missing file is dropped from the list; the entries after it move up.
            handler.RemoveFileEntry("a.tdp");
            // After removal the list is d, c, and each entry's OpenParameter equals its new
            // position.
            Assert.Equal(new object[] { 0, 1 }, handler.RecentFiles.Entries.Select(e => e.OpenParameter));
        }
    }
}
