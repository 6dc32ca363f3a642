using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TouchDesigner.DocumentManagement;
using TouchDesigner.Models;
using TouchDesigner.TouchDocuments;
using TouchDesigner.ViewModels;
using Xunit;

namespace TouchDesigner.Tests
{
    /// <summary>
    /// The hub's page and undo work, on a new project as the window joins it. Page items and
    /// copies cannot be made here: an item's constructor touches its view model, which holds
    /// WPF's Size, and the deep copy names WPF's FontFamily. The copy store is shared by the
    /// whole program, so every test that uses it stands in this class.
    /// </summary>
    public class ProjectViewModelTests
    {
        private static ProjectViewModel NewProjectHub()
        {
            var doc = (TouchProjectDocument)RuntimeHelpers.GetUninitializedObject(typeof(TouchProjectDocument));
            doc.OnNewDocument(null);
            DocumentFactory.Instance.CopyPasteStore.Clear();
            return new ProjectViewModel { Document = doc };
        }

        private static List<int> PageNumbers(ProjectViewModel vm)
        {
            return vm.Project.PageContainerList.Select(p => p.No).OrderBy(n => n).ToList();
        }

        [Fact]
        public void PagesAreAddedUnderTheNextFreeNumberAndDeleted()
        {
            ProjectViewModel vm = NewProjectHub();

            vm.CreateTouchPage();
            vm.CreateTouchPage();
            vm.CreateTouchPage();
            vm.DeleteTouchPage(vm.Project.GetPageByNo(1));
            Assert.Equal(new List<int> { 0, 2 }, PageNumbers(vm));

            vm.CreateTouchPage();
            Assert.Equal(new List<int> { 0, 1, 2 }, PageNumbers(vm));
            Assert.Equal("Seite 1", vm.SelectedPage.Name);
            Assert.False(vm.IsProjectSaved);
        }

        [Fact]
        public void UndoAndRedoReverseAnAddAndADelete()
        {
            ProjectViewModel vm = NewProjectHub();
            vm.CreateTouchPage();
            PageContainer page = vm.SelectedPage;
            vm.DeleteTouchPage(page);
            Assert.Null(vm.SelectedPage);

            vm.Undo();
            Assert.Same(page, Assert.Single(vm.Project.PageContainerList));
            Assert.Same(page, vm.SelectedPage);
            vm.Undo();
            Assert.Empty(vm.Project.PageContainerList);
            Assert.False(vm.CanUndo);

            vm.Redo();
            Assert.Same(page, Assert.Single(vm.Project.PageContainerList));
            vm.Redo();
            Assert.Empty(vm.Project.PageContainerList);
            Assert.False(vm.CanRedo);
        }

        [Fact]
        public void PastingWithNothingCopiedChangesNothing()
        {
            ProjectViewModel vm = NewProjectHub();
            vm.CreateTouchPage();

            vm.PasteTouchPages();
            vm.PasteTouchPageItems(ActivePage.PageSettings, new List<TouchPageItem>());

            Assert.Single(vm.Project.PageContainerList);
            Assert.Empty(vm.SelectedPage.StaticPageItems);
            Assert.Empty(vm.SelectedPage.ControlPageItems);
        }
    }
}
