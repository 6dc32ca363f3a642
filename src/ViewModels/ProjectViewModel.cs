/*
 * Serves as the project window's view model. It holds the document and project and tracks the
 * selected page and item, and any change raised by them or by the project clears IsProjectSaved.
 * Page and item edits go through the model and are recorded in UndoRedoMngr, which calls back into
 * the IUndoRedoHandler members; those members replay each change through ApplyChange. Copying goes
 * through the shared CopyPasteStore. Compile, build export and firmware copy set Busy, ask the
 * window for paths by raising CommandHandler synchronously, and check the flags that the path
 * setters raise. Image methods render control states and whole pages into PNG files in the
 * internal image folder, which the compiler later reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TouchDesigner.CompileTools;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.DocumentManagement;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.TouchDocuments;
using TouchDesigner.UndoRedo;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// The project window's view model and the hub of the other view models: it holds the
    /// document, the selected page and item, creates, copies and deletes pages and items through
    /// the model, records those for undo and redo, and asks the window for dialogs through
    /// CommandHandler. Its page, item and undo work touches no WPF type, so it runs without WPF.
    /// </summary>
    public class ProjectViewModel : ViewModelBase, IWorkloadState, IUndoRedoHandler
    {
        /// <summary>
        /// A duplicate is placed this many pixels right of and below its source.
        /// </summary>
        private const int DuplicateOffset = 10;

        /// <summary>
        /// Set only through Document, whose setter also moves Project along with it.
        /// </summary>
        private TouchProjectDocument document;
        /// <summary>
        /// While it is held, this view model is subscribed to its PropertyChanged, so any project
        /// change marks the project unsaved.
        /// </summary>
        private Project project;
        private PageContainer selectedPage;
        /// <summary>
        /// The view model wrapper of the selection on the layout; selectedModelItem below is its
        /// model.
        /// </summary>
        private ItemViewModelBase selectedItemVm;
        /// <summary>
        /// Kept apart from selectedItemVm so the PropertyChanged handler can be removed from
        /// exactly the model it was added to, even after the wrapper is replaced.
        /// </summary>
        private TouchPageItem selectedModelItem;
        /// <summary>
        /// The item most recently added by create, duplicate or paste; it is cleared when that same
        /// item is deleted.
        /// </summary>
        private TouchPageItem lastCreatedItem;
        private int selectedTabIndex;
        private bool showSnapGrid;
        private bool showHideControls = true;
        /// <summary>
        /// 0x0f sets all four bits of the mask (1, 2, 4 and 8), so every static item kind is shown
        /// at start.
        /// </summary>
        private int showStaticObjectsMask = 0x0f;
        /// <summary>
        /// Lazy cache of wrappers over the current project's palette list; it is set back to null
        /// whenever the project or its palette is replaced, and the getter then rebuilds it.
        /// </summary>
        private ObservableCollection<ColorWrapper> defaultPaletteColorNameList;
        private bool busy;
        /// <summary>
        /// Starts true because a view model without changes has nothing to save.
        /// </summary>
        private bool isProjectSaved = true;
        private bool isLoaded;
        private bool isProjectPersistent;
        private bool specialModeActive;
        private string layoutViewCursorPosition;
        private bool compileViewVisible;
        /// <summary>
        /// Created once and never replaced; the same instance is passed to Compiler, BuildExport
        /// and FileCopyHandler, so their lines land in the list the log panel is bound to.
        /// </summary>
        private ObservableCollection<string> compileLogLines = new ObservableCollection<string>();
        /// <summary>
        /// Built with this object as its IUndoRedoHandler, so undo and redo call back into
        /// ApplyChange here.
        /// </summary>
        private readonly UndoRedoMngr undoRedoMngr;
        private DelegateCommand<string> cmdCommand;
        /// <summary>
        /// Set by the LastBuildExportRootPath setter and cleared just before a dialog is requested.
        /// After a cancelled dialog it therefore stays false, even when an older path is still
        /// stored.
        /// </summary>
        private bool buildExportPathChosen;
        /// <summary>
        /// Works like buildExportPathChosen, but for the firmware file: only the
        /// LastFirmwareUpdateFilePath setter sets it.
        /// </summary>
        private bool firmwareFileChosen;

        /// <summary>
        /// Asks the window for what only it can do (dialogs, confirmations); the event data's
        /// command names the request.
        /// </summary>
        public event EventHandler<GenericEventArgs<EventData>> CommandHandler;

        public ProjectViewModel()
        {
            // The manager needs its handler from the start, because every create and delete
            // records into it.
            undoRedoMngr = new UndoRedoMngr(this);
        }

        #region Document and state

        public TouchProjectDocument Document
        {
            get { return document; }
            set
            {
                // Project follows the document, so a null document also clears Project and
                // detaches its event handler.
                document = value;
                Project = document?.Project;
            }
        }

        public Project Project
        {
            get { return project; }
            private set
            {
                // The old project is unsubscribed before the swap; otherwise its later changes
                // would still clear IsProjectSaved for a project that is no longer shown.
                if (project != null)
                    project.PropertyChanged -= Project_PropertyChanged;
                SetProperty(ref project, value);
                if (project != null)
                    project.PropertyChanged += Project_PropertyChanged;
                // The cached wrappers point into the old project's palette list. Clearing them
                // makes the getter rebuild the list over the new one.
                defaultPaletteColorNameList = null;
                // These three are raised even when SetProperty saw the same instance, so the
                // bindings always re-read size, pages and palette.
                RaisePropertyChanged("TouchSize");
                RaisePropertyChanged("PageContainerList");
                RaisePropertyChanged("DefaultPaletteColorNameList");
            }
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
            set { SetProperty(ref isLoaded, value); }
        }

        public bool IsProjectPersistent
        {
            get { return isProjectPersistent; }
            set { SetProperty(ref isProjectPersistent, value); }
        }

        /// <summary>
        /// False once the project changes, true again after a save.
        /// </summary>
        public bool IsProjectSaved
        {
            get { return isProjectSaved; }
            set { SetProperty(ref isProjectSaved, value); }
        }

        public bool Busy
        {
            get { return busy; }
            set
            {
                // The command's CanExecute depends on Busy. It is requeried only when the value
                // really changes.
                if (SetProperty(ref busy, value))
                    CmdCommand.RaiseCanExecuteChanged();
            }
        }

        public bool SpecialModeActive
        {
            get { return specialModeActive; }
            set { SetProperty(ref specialModeActive, value); }
        }

        public bool IsBusy()
        {
            // Answers the same flag that CmdCommand's CanExecute reads.
            return Busy;
        }

        /// <summary>
        /// Called once the document and the other view models are joined: repairs what a loaded
        /// project lacks and selects its first page.
        /// </summary>
        public void PostInit()
        {
            // A view model without a project has nothing to repair or select.
            if (Project == null)
                return;

            // The repair runs first, so the size and page list raised next reflect the repaired
            // project.
            Project.PostInit();
            RaisePropertyChanged("TouchSize");
            RaisePropertyChanged("PageContainerList");
            // Selecting the page subscribes Model_PropertyChanged to it.
            SelectedPage = Project.GetFirstPage();
            // Set last: any PropertyChanged raised by the repair would already have cleared
            // IsProjectSaved through Project_PropertyChanged, and a freshly loaded project counts
            // as saved.
            IsProjectSaved = true;
            // Raised straight to CommandHandler rather than through CmdCommand, so it does not
            // depend on CanExecute.
            RaiseCommand("UISyncAppSettings");
        }

        public void UpdateCanExecuteStates()
        {
            // Raises the DelegateCommand's own CanExecuteChanged, then asks WPF's CommandManager
            // to requery every command that relies on it.
            CmdCommand.RaiseCanExecuteChanged();
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// After Save As the project lies in another folder: the views take the new paths with
        /// the page they reload.
        /// </summary>
        public void ResetAllProjectRelatedWorkPath()
        {
            // SelectedPage is raised without changing it, so bound views read the same page again
            // and rebuild their paths from the new folder.
            RaisePropertyChanged("SelectedPage");
        }

        public string LastExternalImagePath
        {
            // Read from and written to Properties.Settings.Default in memory; this class does not
            // call Save on the settings.
            get { return Properties.Settings.Default.LastExternalImagePath; }
            set
            {
                Properties.Settings.Default.LastExternalImagePath = value;
                RaisePropertyChanged("LastExternalImagePath");
            }
        }

        public string LastBuildExportRootPath
        {
            get { return Properties.Settings.Default.LastBuildExportRootPath; }
            set
            {
                Properties.Settings.Default.LastBuildExportRootPath = value;
                // Marks that a path was chosen in this round. ExportBuild and ExportFirmwareFile
                // clear the flag before they ask the window.
                buildExportPathChosen = true;
                RaisePropertyChanged("LastBuildExportRootPath");
            }
        }

        public string LastFirmwareUpdateFilePath
        {
            get { return Properties.Settings.Default.LastFirmwareUpdateFilePath; }
            set
            {
                Properties.Settings.Default.LastFirmwareUpdateFilePath = value;
                // Read by ExportFirmwareFile right after its synchronous CommandHandler call
                // returns.
                firmwareFileChosen = true;
                RaisePropertyChanged("LastFirmwareUpdateFilePath");
            }
        }

        #endregion Document and state

        #region Paths

        /// <summary>
        /// The project's data folder, as TouchProjectDocument lays it out beside the project file;
        /// null while the project has no file.
        /// </summary>
        internal string GetProjectDataPath()
        {
            // Example: a ProjectPath of "D:\Proj" gives "D:\Proj\TouchDesigner"; a null or empty
            // path gives null.
            string projectPath = Document?.ProjectPath;
            return String.IsNullOrEmpty(projectPath) ? null : Path.Combine(projectPath, "TouchDesigner");
        }

        private string GetProjectDataSubPath(int dataTreeIndex)
        {
            string dataPath = GetProjectDataPath();
            // The index selects an entry of Globals.dataTreePathes; a null data path stays null,
            // so every caller must check it.
            return dataPath == null ? null : Path.Combine(dataPath, Globals.dataTreePathes[dataTreeIndex]);
        }

        public string GetInternalImagePath()
        {
            // Entry 0 of the data tree is the folder that every generated PNG in this class is
            // written to and read back from.
            return GetProjectDataSubPath(0);
        }

        public string GetResourcesImagePath()
        {
            return GetProjectDataSubPath(1);
        }

        public string GetResourcesBgImagePath()
        {
            return GetProjectDataSubPath(2);
        }

        /// <summary>
        /// The application's folder of the panel's own pages, with one folder per orientation.
        /// </summary>
        internal static string GetGlobalResourcesTouchRootPath()
        {
            // Resolved against the application's folder, not the project's, so every project
            // shares these pages.
            return Path.Combine(AppHelper.GetAppPath(), "resources", "touch");
        }

        /// <summary>
        /// The folder of the special pages for the project's orientation; its subfolders are the
        /// styles.
        /// </summary>
        public string GetGlobalRelativeResourcesTouchOrientationPath()
        {
            // A missing project or any orientation other than Horizontal falls back to the
            // vertical folder.
            bool horizontal = Project != null && Project.TouchOrientation == TouchOrientationOptions.Horizontal;
            return Path.Combine(GetGlobalResourcesTouchRootPath(),
                                horizontal ? Globals.GlobalRelativeResourcesTouchHorzPath : Globals.GlobalRelativeResourcesTouchVertPath);
        }

        public string GetGlobalResourcesFirmwarePath()
        {
            return Path.Combine(AppHelper.GetAppPath(), "resources", "firmware");
        }

        #endregion Paths

        #region View state

        public PageContainer SelectedPage
        {
            get { return selectedPage; }
            set
            {
                // The handler is removed from the old page first, so only the selected page's
                // changes reach Model_PropertyChanged.
                if (selectedPage != null)
                    selectedPage.PropertyChanged -= Model_PropertyChanged;
                // CanExecute is requeried only on a real change; the handler is still added again
                // below, which after the removal above leaves exactly one subscription.
                if (SetProperty(ref selectedPage, value))
                    CmdCommand.RaiseCanExecuteChanged();
                if (selectedPage != null)
                    selectedPage.PropertyChanged += Model_PropertyChanged;
            }
        }

        public ItemViewModelBase SelectedItemVm
        {
            get { return selectedItemVm; }
            set
            {
                // The handler comes off the stored model rather than off selectedItemVm.ModelItem,
                // which may already point elsewhere.
                if (selectedModelItem != null)
                    selectedModelItem.PropertyChanged -= Model_PropertyChanged;
                SetProperty(ref selectedItemVm, value);
                // A null wrapper, or a wrapper without a model, leaves nothing subscribed.
                selectedModelItem = value?.ModelItem;
                if (selectedModelItem != null)
                    selectedModelItem.PropertyChanged += Model_PropertyChanged;
            }
        }

        public TouchPageItem LastCreatedItem
        {
            get { return lastCreatedItem; }
            set { SetProperty(ref lastCreatedItem, value); }
        }

        /// <summary>
        /// 0 page, 1 static items, 2 controls, 3 project, as TouchLayoutViewModel maps it.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set { SetProperty(ref selectedTabIndex, value); }
        }

        /// <summary>
        /// The panel in pixels for the project's orientation.
        /// </summary>
        public Size TouchSize
        {
            get
            {
                // A null project falls through to the vertical size, matching the path fallback
                // above.
                if (Project != null && Project.TouchOrientation == TouchOrientationOptions.Horizontal)
                    return new Size((int)TouchOrientationDim.HorzDimWidth, (int)TouchOrientationDim.HorzDimHeight);
                return new Size((int)TouchOrientationDim.VertDimWidth, (int)TouchOrientationDim.VertDimHeight);
            }
        }

        /// <summary>
        /// The layout view's square, whose side is the panel's longer side.
        /// </summary>
        public Size TouchLayoutViewSize
        {
            get
            {
                // Example: a panel of 800 by 480 gives an 800 by 800 square, so both orientations
                // fit the same view.
                double side = Math.Max(TouchSize.Width, TouchSize.Height);
                return new Size(side, side);
            }
        }

        public bool ShowSnapGrid
        {
            get { return showSnapGrid; }
            set { SetProperty(ref showSnapGrid, value); }
        }

        public bool ShowHideControls
        {
            get { return showHideControls; }
            set { SetProperty(ref showHideControls, value); }
        }

        /// <summary>
        /// A set bit shows the static items of that kind: image 1, line 2, rectangle 4, text 8.
        /// </summary>
        public int ShowStaticObjectsMask
        {
            get { return showStaticObjectsMask; }
            set { SetProperty(ref showStaticObjectsMask, value); }
        }

        public string LayoutViewCursorPosition
        {
            get { return layoutViewCursorPosition; }
            set { SetProperty(ref layoutViewCursorPosition, value); }
        }

        public void UpdateLayoutViewCursorPos(double posX, double posY)
        {
            // Convert.ToInt32 rounds halves to even: 12.5 shows as 12, 13.5 as 14.
            LayoutViewCursorPosition = String.Format("X: {0}  Y: {1}", Convert.ToInt32(posX), Convert.ToInt32(posY));
        }

        /// <summary>
        /// The project's 48 palette colours, each edited in place through its wrapper.
        /// </summary>
        public ObservableCollection<ColorWrapper> DefaultPaletteColorNameList
        {
            get
            {
                // Built on the first read after a reset. Without a project or palette list the
                // getter returns null and tries again on the next read.
                if (defaultPaletteColorNameList == null && Project != null && Project.DefaultPaletteColorNames != null)
                {
                    defaultPaletteColorNameList = new ObservableCollection<ColorWrapper>();
                    for (int i = 0; i < Project.DefaultPaletteColorNames.Count; i++)
                    {
                        // Each wrapper keeps its index and the live list, so an edit through it
                        // writes straight into Project.DefaultPaletteColorNames.
                        ColorWrapper color = new ColorWrapper(i, Project.DefaultPaletteColorNames);
                        // Every colour edit marks the project unsaved and re-raises this property.
                        color.PropertyChanged += PaletteColor_PropertyChanged;
                        defaultPaletteColorNameList.Add(color);
                    }
                }
                return defaultPaletteColorNameList;
            }
        }

        public void ResetDefaultPalette()
        {
            if (Project == null)
                return;

            // The model rebuilds the palette first; the wrappers are dropped afterwards, because
            // they still show the old values.
            Project.InitDefaultPalette(true);
            defaultPaletteColorNameList = null;
            IsProjectSaved = false;
            // The raise makes bindings call the getter, which builds new wrappers over the rebuilt
            // palette.
            RaisePropertyChanged("DefaultPaletteColorNameList");
        }

        public bool CompileViewVisible
        {
            get { return compileViewVisible; }
            set { SetProperty(ref compileViewVisible, value); }
        }

        /// <summary>
        /// The lines that compile and export write, shown in the compile log panel.
        /// </summary>
        public ObservableCollection<string> CompileLogLines
        {
            get { return compileLogLines; }
        }

        /// <summary>
        /// Compile, export and the firmware copy add their lines from a worker thread, so the
        /// panel's binding is told to synchronize on the collection.
        /// </summary>
        public void ShowHideCompileView(bool show)
        {
            // Must run on the UI thread, which is where the commands call it. The collection
            // itself serves as the lock object for the binding's access.
            if (show)
                BindingOperations.EnableCollectionSynchronization(compileLogLines, compileLogLines);
            CompileViewVisible = show;
        }

        #endregion View state

        #region Commands

        /// <summary>
        /// The window binds its menu items here with the command's name as parameter. Names that
        /// only the window can serve go to CommandHandler.
        /// </summary>
        public DelegateCommand<string> CmdCommand
        {
            get
            {
                // Created on first use. Every command name shares one CanExecute: there must be a
                // project, and nothing may be running.
                if (cmdCommand == null)
                {
                    cmdCommand = new DelegateCommand<string>(
                        p => OnCommand(p),
                        p => Project != null && !Busy);
                }
                return cmdCommand;
            }
        }

        /// <summary>
        /// Compile, build export and firmware update run here; they ask the window for the drive
        /// or the file themselves.
        /// </summary>
        private async void OnCommand(string command)
        {
            // The three device commands are awaited here and their results are dropped; the log
            // panel reports the outcome.
            switch (command)
            {
                case "Compile":
                    await CompileProject();
                    break;
                case "ExportBuild":
                    await ExportBuild();
                    break;
                case "ExportFirmwareFile":
                    await ExportFirmwareFile();
                    break;
                default:
                    // Every other name is left to the window.
                    RaiseCommand(command);
                    break;
            }
        }

        private void RaiseCommand(string command)
        {
            // Invoked synchronously. Callers such as ExportBuild read the chosen path right after
            // this returns. With no subscriber nothing happens and their flags stay false.
            CommandHandler?.Invoke(this, new GenericEventArgs<EventData>(new EventData(command)));
        }

        #endregion Commands

        #region Pages

        public void CreateTouchPage()
        {
            if (Project == null)
                return;

            // The model returns null when it creates no page; nothing is then recorded or
            // selected.
            PageContainer page = Project.CreateTouchPage();
            if (page == null)
                return;

            // The undo entry is added before the selection moves, so undoing removes exactly this
            // page.
            undoRedoMngr.AddUndoObject(page, UndoRedoChangeType.Add);
            OnPageListChanged(page);
        }

        public void DeleteTouchPage(PageContainer page)
        {
            // A refusal from the model leaves the undo history and the selection untouched.
            if (Project == null || !Project.DeletePage(page))
                return;

            undoRedoMngr.AddUndoObject(page, UndoRedoChangeType.Delete);
            // When the selected page was deleted, the first remaining page is selected; otherwise
            // the selection stays.
            OnPageListChanged(SelectedPage == page ? Project.GetFirstPage() : SelectedPage);
        }

        public void DeletePage(PageContainer page)
        {
            DeleteTouchPage(page);
        }

        /// <summary>
        /// Copies the pages into the shared copy store as they are now; a direct copy pastes them
        /// at once.
        /// </summary>
        public void CreateTouchPages(PageContainer[] pages, bool directCopy)
        {
            if (pages == null || pages.Length == 0)
                return;

            CopyPasteStore store = DocumentFactory.Instance.CopyPasteStore;
            // Any earlier copy, of pages or items, is replaced.
            store.Clear();
            // Records that the store holds pages; PasteTouchPageItems asks for TouchPageItem and
            // so ignores this content.
            store.SrcName = typeof(PageContainer).Name;
            // Deep clones are taken at copy time, so later edits to the source pages do not change
            // what is pasted.
            store.Store = pages.Select(p => (object)ClassCopy.DeepClone(p)).ToArray();

            if (directCopy)
                PasteTouchPages();
        }

        /// <summary>
        /// Adds a copy of each stored page under the next free number; nothing happens when no
        /// page was copied.
        /// </summary>
        public void PasteTouchPages()
        {
            // The store is left as it is after pasting, so the same copy can be pasted again and
            // again.
            CopyPasteStore store = DocumentFactory.Instance.CopyPasteStore;
            if (Project == null || !store.IsPasteData(typeof(PageContainer)))
                return;

            PageContainer lastPage = null;
            foreach (PageContainer srcPage in store.Store.OfType<PageContainer>())
            {
                // The model copies the stored clone once more, so the store's instance is never
                // placed in the project.
                PageContainer page = Project.CopyTouchPage(srcPage);
                // Stops at the first page the model will not create. Pages already added stay,
                // each with its own undo entry.
                if (page == null)
                    break;
                undoRedoMngr.AddUndoObject(page, UndoRedoChangeType.Add);
                lastPage = page;
            }
            if (lastPage != null)
                OnPageListChanged(lastPage);
        }

        private void OnPageListChanged(PageContainer pageToSelect)
        {
            // Marked unsaved before the raise, so a view reading the list already sees the unsaved
            // state.
            IsProjectSaved = false;
            RaisePropertyChanged("PageContainerList");
            // Setting the page last subscribes Model_PropertyChanged to it after the list is
            // refreshed.
            SelectedPage = pageToSelect;
        }

        #endregion Pages

        #region Items

        public TouchPageStaticItem CreateTouchPageStaticItem(StaticItemType type)
        {
            // Without a selected page the item is null; OnItemAdded ignores null and the caller
            // gets null back.
            TouchPageStaticItem item = SelectedPage?.CreateStaticItem(type);
            OnItemAdded(item);
            return item;
        }

        public void DuplicateTouchPageStaticItem(TouchPageStaticItem item)
        {
            if (item == null || SelectedPage == null)
                return;
            // Example: a source at (100, 40) gives a copy at (110, 50), on the selected page and
            // not necessarily the source's page.
            OnItemAdded(SelectedPage.DuplicateTouchPageStaticItem(item, item.PosX + DuplicateOffset, item.PosY + DuplicateOffset));
        }

        public void DeleteTouchPageStaticItem(TouchPageStaticItem item)
        {
            // Undo is recorded only when the page actually removed the item.
            if (SelectedPage != null && SelectedPage.DeleteStaticItem(item))
                OnItemDeleted(item);
        }

        public void CreateTouchPageControlItem(ControlItemType type)
        {
            OnItemAdded(SelectedPage?.CreateControlItem(type));
        }

        public void DuplicateTouchPageControlItem(TouchPageControlItem item)
        {
            if (item == null || SelectedPage == null)
                return;
            // Same offset as for static items: a copy of a control at (0, 0) lands at (10, 10).
            OnItemAdded(SelectedPage.DuplicateTouchPageControlItem(item, item.PosX + DuplicateOffset, item.PosY + DuplicateOffset));
        }

        public void DeleteTouchPageControlItem(TouchPageControlItem item)
        {
            if (SelectedPage != null && SelectedPage.DeleteControlItem(item))
                OnItemDeleted(item);
        }

        /// <summary>
        /// Deletes the items of a multi-selection, static and control alike.
        /// </summary>
        public void DeleteTouchPageControlItems(ItemViewModelBase[] items)
        {
            if (items == null)
                return;

            // Each deletion records its own undo entry. Null entries and items that are neither
            // static nor control items are skipped.
            foreach (ItemViewModelBase itemVm in items)
            {
                if (itemVm?.ModelItem is TouchPageStaticItem staticItem)
                    DeleteTouchPageStaticItem(staticItem);
                else if (itemVm?.ModelItem is TouchPageControlItem controlItem)
                    DeleteTouchPageControlItem(controlItem);
            }
        }

        /// <summary>
        /// Ctrl+D: duplicates the item selected on the layout.
        /// </summary>
        public void DuplicateSelectedTouchPageItem()
        {
            // With nothing selected, or with another item kind, nothing is duplicated.
            TouchPageItem item = SelectedItemVm?.ModelItem;
            if (item is TouchPageStaticItem staticItem)
                DuplicateTouchPageStaticItem(staticItem);
            else if (item is TouchPageControlItem controlItem)
                DuplicateTouchPageControlItem(controlItem);
        }

        /// <summary>
        /// Copies the items, each at its page position, into the shared copy store; a direct copy
        /// pastes them at once.
        /// </summary>
        public void CreateTouchPageItems(TouchPageItemWithPosition[] items, bool directCopy)
        {
            if (items == null || items.Length == 0)
                return;

            List<object> clones = new List<object>();
            foreach (TouchPageItemWithPosition wrapped in items)
            {
                // The clone takes the position from the wrapper, not from the item itself.
                // Example: a position of (12.5, 30.6) stores 12 and 31, because halves round to
                // even.
                TouchPageItem clone = ClassCopy.DeepClone(wrapped.item);
                clone.PosX = Convert.ToInt32(wrapped.position.X);
                clone.PosY = Convert.ToInt32(wrapped.position.Y);
                clones.Add(clone);
            }

            CopyPasteStore store = DocumentFactory.Instance.CopyPasteStore;
            store.Clear();
            // Marks the content as items, so PasteTouchPages ignores it.
            store.SrcName = typeof(TouchPageItem).Name;
            store.Store = clones.ToArray();

            // A direct copy uses PageSettings, which passes the group filter below, and hands in a
            // list that is thrown away.
            if (directCopy)
                PasteTouchPageItems(ActivePage.PageSettings, new List<TouchPageItem>());
        }

        /// <summary>
        /// Adds a copy of each stored item to the selected page, at its copied position, and hands
        /// the copies back. With the static or control tab active only items of that group are
        /// pasted.
        /// </summary>
        public void PasteTouchPageItems(ActivePage activePage, List<TouchPageItem> pasteClones)
        {
            CopyPasteStore store = DocumentFactory.Instance.CopyPasteStore;
            // The store is not cleared after a paste, so repeated pastes add further copies at the
            // same positions.
            if (SelectedPage == null || !store.IsPasteData(typeof(TouchPageItem)))
                return;

            foreach (TouchPageItem srcItem in store.Store.OfType<TouchPageItem>())
            {
                // The static tab pastes only static items and the controls tab only control items;
                // any other tab pastes both.
                if ((activePage == ActivePage.StaticObjects && !(srcItem is TouchPageStaticItem))
                    || (activePage == ActivePage.Controls && !(srcItem is TouchPageControlItem)))
                    continue;

                // A null result from the page skips only this item; the others are still pasted.
                TouchPageItem item = SelectedPage.CreateItemByClone(srcItem, srcItem.PosX, srcItem.PosY);
                if (item == null)
                    continue;
                // The caller may pass null when it does not need the copies.
                pasteClones?.Add(item);
                OnItemAdded(item);
            }
        }

        private void OnItemAdded(TouchPageItem item)
        {
            if (item == null)
                return;

            // The page's UniqueId is recorded with the item. ApplyChange finds the page by that id
            // later, whatever is selected by then.
            undoRedoMngr.AddUndoObject(item, SelectedPage.UniqueId, UndoRedoChangeType.Add);
            IsProjectSaved = false;
            // Also makes the new item the last created one, which views can watch.
            LastCreatedItem = item;
        }

        private void OnItemDeleted(TouchPageItem item)
        {
            // Callers invoke this only after a successful delete on a non-null SelectedPage, and
            // the page id here relies on that.
            undoRedoMngr.AddUndoObject(item, SelectedPage.UniqueId, UndoRedoChangeType.Delete);
            IsProjectSaved = false;
            // Keeps LastCreatedItem from pointing at an item that is no longer on any page.
            if (LastCreatedItem == item)
                LastCreatedItem = null;
        }

        #endregion Items

        #region Undo and redo

        public bool CanUndo
        {
            // Asked from the manager each time, so it is current after UpdateUndoRedoState raises
            // it.
            get { return undoRedoMngr.IsUndoEnabled(); }
        }

        public bool CanRedo
        {
            get { return undoRedoMngr.IsRedoEnabled(); }
        }

        public void Undo()
        {
            undoRedoMngr.UndoLastAction();
        }

        public void Redo()
        {
            undoRedoMngr.RedoLastAction();
        }

        bool IUndoRedoHandler.UndoLastAction(ChangeInfo info)
        {
            // Undoing a delete restores the object, and undoing an add removes it.
            return ApplyChange(info, info.ChangeType == UndoRedoChangeType.Delete);
        }

        bool IUndoRedoHandler.RedoLastAction(ChangeInfo info)
        {
            // Redoing an add restores the object, and redoing a delete removes it again. Example:
            // for an Add entry, undo passes restore false and redo passes true.
            return ApplyChange(info, info.ChangeType == UndoRedoChangeType.Add);
        }

        /// <summary>
        /// Puts the page or item of the change back (restore) or takes it away again.
        /// </summary>
        private bool ApplyChange(ChangeInfo info, bool restore)
        {
            // Returning false tells the manager the change could not be applied.
            if (Project == null || info == null)
                return false;

            if (info.IsPageInstanceChange())
            {
                PageContainer page = info.Page;
                // A restored page is put back into the list, while a removal must succeed in the
                // model or the change fails.
                if (restore)
                    Project.RestorePageEntry(page);
                else if (!Project.DeletePage(page))
                    return false;
                // A restored page becomes the selection. After a removal the first page is
                // selected only when the removed page was selected.
                OnPageListChanged(restore ? page : (SelectedPage == page ? Project.GetFirstPage() : SelectedPage));
                return true;
            }

            // The page is looked up by the id recorded in OnItemAdded or OnItemDeleted; if it no
            // longer exists, the item change fails.
            PageContainer itemPage = Project.PageContainerList?.FirstOrDefault(p => p.UniqueId == info.UniquePageId);
            if (itemPage == null || !info.IsItemInstanceChange())
                return false;

            // Stays true for restores; only a removal can report failure from the page.
            bool done = true;
            if (info.Item is TouchPageStaticItem staticItem)
            {
                if (restore)
                    itemPage.RestoreStaticItemEntry(staticItem);
                else
                    done = itemPage.DeleteStaticItem(staticItem);
            }
            else if (info.Item is TouchPageControlItem controlItem)
            {
                if (restore)
                    itemPage.RestoreControlItemEntry(controlItem);
                else
                    done = itemPage.DeleteControlItem(controlItem);
            }
            // Only an applied change marks the project unsaved.
            if (done)
                IsProjectSaved = false;
            return done;
        }

        bool IUndoRedoHandler.FinalReleasePage(PageContainer page)
        {
            // Pages hold nothing that needs releasing when the manager discards them.
            return true;
        }

        bool IUndoRedoHandler.FinalReleaseTouchItem(TouchPageItem item)
        {
            // Cuts the item's link to its wrapper when the manager discards it for good.
            item.WrapperModel = null;
            return true;
        }

        void IUndoRedoHandler.UpdateUndoRedoState()
        {
            // Both are raised after every change in the manager's history so menu states follow.
            RaisePropertyChanged("CanUndo");
            RaisePropertyChanged("CanRedo");
        }

        #endregion Undo and redo

        #region Device output: compile, export, firmware

        /// <summary>
        /// Compiles every page to &lt;data&gt;/compile (s.dat, p&lt;N&gt;.dat, tmp/, info/StructureInfo.txt).
        /// The merged page backgrounds are built first on this (UI) thread, as RenderTargetBitmap
        /// needs it; the compiler itself runs on a worker thread.
        /// </summary>
        internal async Task<bool> CompileProject()
        {
            string dataPath = GetProjectDataPath();
            // Busy also blocks a second compile while one runs. A missing project or page list
            // returns before the log is shown.
            if (Busy || Project == null || Project.PageContainerList == null)
            {
                return false;
            }
            ShowHideCompileView(true);
            // A document without a file has no data folder; the log shows a single message asking
            // for a save.
            if (string.IsNullOrEmpty(dataPath))
            {
                compileLogLines.Clear();
                compileLogLines.Add(Properties.Resources.str_Das_Speichern_des_Dokumentes);
                return false;
            }

            // Busy blocks CmdCommand; UIServices shows the busy state in the window.
            Busy = true;
            UIServices.SetBusyState(true);
            try
            {
                // Every page's merged image must exist before the compiler reads the files. Errors
                // are caught per page, so one failing page does not stop the loop.
                foreach (PageContainer page in Project.PageContainerList)
                {
                    BuildMergedPageBkImageToCompile(page);
                }
                Compiler compiler = new Compiler(SpecialModeActive, Project, TouchSize, Project.PageContainerList,
                    GetInternalImagePath(), dataPath, compileLogLines);
                // Only the compiler leaves the UI thread; it writes into the same log collection
                // the panel shows.
                await Task.Run(() => compiler.Run());
                return compiler.BuildOk;
            }
            catch (Exception ex)
            {
                // The exception's message goes to the log, and the compile counts as failed.
                compileLogLines.Add(Properties.Resources.str_Error + ": " + ex.Message);
                return false;
            }
            finally
            {
                // Reset in finally, so a failure cannot leave the commands disabled.
                Busy = false;
                UIServices.SetBusyState(false);
            }
        }

        /// <summary>
        /// Asks ProjectWindow for the removable drive, compiles first when the setting asks for it,
        /// then copies the changed pages and the special pages flat to the drive root.
        /// </summary>
        internal async Task<bool> ExportBuild()
        {
            string dataPath = GetProjectDataPath();
            // Export needs a saved project, because it reads the compile output from the data
            // folder.
            if (Busy || Project == null || string.IsNullOrEmpty(dataPath))
            {
                return false;
            }

            // Cleared first, so only a path chosen in this dialog round lets the export go on.
            buildExportPathChosen = false;
            RaiseCommand("ExportBuild");
            if (!buildExportPathChosen || string.IsNullOrEmpty(LastBuildExportRootPath))
            {
                return false;
            }

            // The compile runs before Busy is set here, because CompileProject returns false at
            // once while Busy is true. A failed compile stops the export.
            if (Properties.Settings.Default.CompileOnExport && !await CompileProject())
            {
                return false;
            }

            Busy = true;
            UIServices.SetBusyState(true);
            ShowHideCompileView(true);
            try
            {
                // Reads the compile output and data tree entry 4, and writes to the drive chosen
                // above.
                BuildExport export = new BuildExport(SpecialModeActive, Project, Project.PageContainerList,
                    GetGlobalResourcesTouchRootPath(),
                    Path.Combine(dataPath, TouchGlobals.Relative_Compiler_Path),
                    Path.Combine(dataPath, Globals.dataTreePathes[4]),
                    LastBuildExportRootPath, compileLogLines);
                // Busy stays set until the export's task completes, because the finally block runs
                // after the await.
                return await export.Start();
            }
            finally
            {
                Busy = false;
                UIServices.SetBusyState(false);
            }
        }

        /// <summary>
        /// Asks ProjectWindow for the *.upd file, and for the drive when none is known yet, then
        /// copies the file under its own name to the drive root.
        /// </summary>
        internal async Task<bool> ExportFirmwareFile()
        {
            if (Busy)
            {
                return false;
            }

            // The firmware dialog always comes first; a cancelled dialog ends the command before
            // any drive is asked for.
            firmwareFileChosen = false;
            RaiseCommand("ExportFirmwareFile");
            if (!firmwareFileChosen || string.IsNullOrEmpty(LastFirmwareUpdateFilePath))
            {
                return false;
            }
            // The drive dialog is raised only when no stored path exists or that folder is gone.
            if (string.IsNullOrEmpty(LastBuildExportRootPath) || !Directory.Exists(LastBuildExportRootPath))
            {
                buildExportPathChosen = false;
                RaiseCommand("EditBuildExportPath");
                if (!buildExportPathChosen || string.IsNullOrEmpty(LastBuildExportRootPath))
                {
                    return false;
                }
            }

            Busy = true;
            UIServices.SetBusyState(true);
            ShowHideCompileView(true);
            try
            {
                // Example: "C:\fw\panel.upd" with a drive root of "E:\" gives "E:\panel.upd".
                string target = Path.Combine(LastBuildExportRootPath, Path.GetFileName(LastFirmwareUpdateFilePath));
                FileCopyHandler copy = new FileCopyHandler(LastFirmwareUpdateFilePath, target, true, compileLogLines);
                return await copy.Start();
            }
            finally
            {
                Busy = false;
                UIServices.SetBusyState(false);
            }
        }

        #endregion

        #region Device output: page and control images

        /// <summary>
        /// Loads a rendered bitmap as the BitmapImage that ImageHelper's overlay methods take.
        /// </summary>
        private static BitmapImage ToBitmapImage(BitmapSource source)
        {
            // The rendered bitmap is re-encoded to PNG in memory, because the overlay methods take
            // a BitmapImage.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the stream can be disposed
                // when the using block ends.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // Freezing makes the image read-only and usable from other threads.
                image.Freeze();
                return image;
            }
        }

        private static TextWithFormat ControlTextFormat(ControlImageAndTextInfo info, Point position)
        {
            return new TextWithFormat
            {
                text = info.ControlText,
                position = position,
                fontFamilyName = info.FontFamilyName,
                emSize = info.FontSize,
                fontStyleName = info.FontStyleName,
                fontWeightName = info.FontWeightName,
                fontStretchName = info.FontStretchName,
                fgColorName = info.TextColorName,
            };
        }

        private static TextWithFormat ControlSymbolFormat(ControlImageAndTextInfo info, Point position)
        {
            // The symbol is always drawn in normal style, weight and stretch, whatever the text
            // uses.
            return new TextWithFormat
            {
                text = info.ControlSymbolText,
                position = position,
                fontFamilyName = info.SymbolFontFamilyName,
                emSize = info.SymbolFontSize,
                fontStyleName = "Normal",
                fontWeightName = "Normal",
                fontStretchName = "Normal",
                fgColorName = info.SymbolTextColorName,
            };
        }

        /// <summary>
        /// Renders the state's text at its own size and stores that size in ControlTextImageDimX/Y.
        /// </summary>
        public BitmapSource CreateTextImage(TouchPageControlItem item, ControlImageAndTextInfo info, string propName = null)
        {
            if (item == null || info == null)
            {
                return null;
            }
            BitmapSource image = null;
            // Without text, both sizes are set to 0 and null is returned, so the merge below
            // leaves the text out of the bounds.
            if (!string.IsNullOrEmpty(info.ControlText))
            {
                // Drawn at (0, 0) on a bitmap sized to the text, so the pixel size is the text's
                // own size.
                image = ImageHelper.RenderTextOntoSelfSizedBitmap(ControlTextFormat(info, new Point(0, 0)));
            }
            info.ControlTextImageDimX = image != null ? image.PixelWidth : 0;
            info.ControlTextImageDimY = image != null ? image.PixelHeight : 0;
            return image;
        }

        /// <summary>
        /// Renders the state's symbol at its own size and stores that size in ControlSymbolImageDimX/Y.
        /// </summary>
        public BitmapSource CreateSymbolImage(TouchPageControlItem item, ControlImageAndTextInfo info, string propName = null)
        {
            if (item == null || info == null)
            {
                return null;
            }
            BitmapSource image = null;
            // Same as for the text: an empty symbol stores sizes of 0.
            if (!string.IsNullOrEmpty(info.ControlSymbolText))
            {
                image = ImageHelper.RenderTextOntoSelfSizedBitmap(ControlSymbolFormat(info, new Point(0, 0)));
            }
            info.ControlSymbolImageDimX = image != null ? image.PixelWidth : 0;
            info.ControlSymbolImageDimY = image != null ? image.PixelHeight : 0;
            return image;
        }

        /// <summary>
        /// Scales the state's imported image (resources/images) down to fit the control and writes it
        /// to the internal image folder as InternalBkImageFile; then merges the state when asked.
        /// </summary>
        public void RecreateControlItemBgImages(TouchPageControlItem item, int index, bool resetPosition, bool mergeToCompile)
        {
            string internalPath = GetInternalImagePath();
            // An invalid index, a missing state or an unsaved project leaves the state untouched
            // and skips the merge as well.
            if (item == null || item.ImageAndTextInfoList == null || index < 0 || index >= item.ImageAndTextInfoList.Count
                || item.ImageAndTextInfoList[index] == null || string.IsNullOrEmpty(internalPath))
            {
                return;
            }
            ControlImageAndTextInfo info = item.ImageAndTextInfoList[index];

            // No image or no control size clears the internal file and image size but leaves the
            // image position as it was.
            if (string.IsNullOrEmpty(info.BkImageFile) || item.DimX <= 0 || item.DimY <= 0)
            {
                info.InternalBkImageFile = null;
                info.BkImageDimX = 0;
                info.BkImageDimY = 0;
            }
            else
            {
                try
                {
                    // Stretch.Uniform keeps the aspect ratio, so the frame can be narrower than
                    // the control on one side; its real pixel size is read back below.
                    BitmapFrame frame = ImageHelper.CreateResizedImage(
                        AppHelper.BuildFullFilePathWithPath(info.BkImageFile, GetResourcesImagePath()),
                        item.DimX, item.DimY, Stretch.Uniform, false);
                    // The name is built from the id in eight hex digits and the state index, so
                    // each state of each control has its own file.
                    string file = ImageHelper.SaveMin24BitPng(frame,
                        Path.Combine(internalPath, string.Format("c{0:X8}_{1}_bk.png", item.UniqueId, index)));
                    info.BkImageDimX = frame.PixelWidth;
                    info.BkImageDimY = frame.PixelHeight;
                    // The image is centred again when asked, or when the old position would put
                    // any part outside the control. Example: a control of 80 by 80 with a frame of
                    // 80 by 40 gives (0, 20).
                    if (resetPosition || info.BkImagePosX < 0 || info.BkImagePosY < 0
                        || info.BkImagePosX + frame.PixelWidth > item.DimX || info.BkImagePosY + frame.PixelHeight > item.DimY)
                    {
                        info.BkImagePosX = (item.DimX - frame.PixelWidth) / 2;
                        info.BkImagePosY = (item.DimY - frame.PixelHeight) / 2;
                    }
                    // Only the file name is stored; the folder always comes from
                    // GetInternalImagePath.
                    info.InternalBkImageFile = Path.GetFileName(file);
                }
                catch (Exception ex)
                {
                    // A failure keeps the previous file name and sizes, and the merge below still
                    // runs with them.
                    Console.Error.WriteLine("RecreateControlItemBgImages: " + ex.Message);
                }
            }

            if (mergeToCompile)
            {
                MergeControlBkImageToCompile(item, index);
            }
        }

        /// <summary>
        /// Draws the state's image, text and symbol onto one transparent bitmap of the merged bounds
        /// (MergedBkImagePosX/Y/DimX/DimY, relative to the control) and writes it to the internal
        /// image folder as InternalMergedBkImageFile, the file the compiler reads.
        /// </summary>
        public void MergeControlBkImageToCompile(TouchPageControlItem item, int index)
        {
            // Same guards as RecreateControlItemBgImages, so nothing is written outside a saved
            // project.
            string internalPath = GetInternalImagePath();
            if (item == null || item.ImageAndTextInfoList == null || index < 0 || index >= item.ImageAndTextInfoList.Count
                || item.ImageAndTextInfoList[index] == null || string.IsNullOrEmpty(internalPath))
            {
                return;
            }
            ControlImageAndTextInfo info = item.ImageAndTextInfoList[index];

            // Both render calls are made for their side effect: they store the text and symbol
            // sizes that the merge calculation reads.
            CreateTextImage(item, info);
            CreateSymbolImage(item, info);
            // A failed calculation or empty bounds clears the merged file name, so no stale merged
            // file stays referenced.
            if (!info.CalculateImageTextMergePosAndSize(item.DimX, item.DimY) || info.MergedBkImageDimX <= 0 || info.MergedBkImageDimY <= 0)
            {
                info.InternalMergedBkImageFile = null;
                return;
            }

            // Every part is drawn relative to the merged origin. Example: with the merged area at
            // (5, 10), text at (20, 30) lands at (15, 20).
            int ox = info.MergedBkImagePosX;
            int oy = info.MergedBkImagePosY;
            try
            {
                BitmapSource merged;
                // With no image, a transparent bitmap of the merged size is the base.
                if (!string.IsNullOrEmpty(info.InternalBkImageFile))
                {
                    merged = ImageHelper.RenderImageOntoFixSizedBitmap(info.MergedBkImageDimX, info.MergedBkImageDimY,
                        Path.Combine(internalPath, info.InternalBkImageFile), new Point(info.BkImagePosX - ox, info.BkImagePosY - oy));
                }
                else
                {
                    merged = ImageHelper.BitmapSourceFromBrush(Brushes.Transparent, info.MergedBkImageDimX, info.MergedBkImageDimY, PixelFormats.Pbgra32);
                }
                if (!string.IsNullOrEmpty(info.ControlText))
                {
                    merged = ImageHelper.RenderTextOntoFixSizedBitmap(merged,
                        ControlTextFormat(info, new Point(info.ControlTextImagePosX - ox, info.ControlTextImagePosY - oy)));
                }
                if (!string.IsNullOrEmpty(info.ControlSymbolText))
                {
                    merged = ImageHelper.RenderTextOntoFixSizedBitmap(merged,
                        ControlSymbolFormat(info, new Point(info.ControlSymbolImagePosX - ox, info.ControlSymbolImagePosY - oy)));
                }
                // Bgra32 keeps the alpha channel, so the control's background shows through around
                // the parts.
                string file = ImageHelper.SavePng(merged,
                    Path.Combine(internalPath, string.Format("c{0:X8}_{1}_m.png", item.UniqueId, index)), PixelFormats.Bgra32);
                info.InternalMergedBkImageFile = Path.GetFileName(file);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("MergeControlBkImageToCompile: " + ex.Message);
            }
        }

        public void BuildMergedCurrentPageBkImageToCompile()
        {
            // With no selected page, the called method returns without drawing.
            BuildMergedPageBkImageToCompile(SelectedPage);
        }

        /// <summary>
        /// Draws the page background (image or colour) and its static items, in the page's draw
        /// order, into one page-sized image: InternalMergedBkImageFile, image 0 of the page file.
        /// Also writes the page's InternalBkImageFile and each image item's InternalBkImageFile.
        /// </summary>
        /// <summary>
        /// Scales an image item's imported image (resources/images) to the item's size and writes it
        /// to the internal image folder as its InternalBkImageFile, the picture the layout draws;
        /// false when the item has no image or no size.
        /// </summary>
        private bool CreateImageItemInternalImage(TouchPageImageItem image, string internalPath)
        {
            // Such items are skipped by the page merge and keep whatever internal file they had.
            if (string.IsNullOrEmpty(image.BkImageFile) || image.DimX <= 0 || image.DimY <= 0)
            {
                return false;
            }
            // Stretch.Fill scales to exactly DimX by DimY, without keeping the aspect ratio.
            BitmapFrame frame = ImageHelper.CreateResizedImage(
                AppHelper.BuildFullFilePathWithPath(image.BkImageFile, GetResourcesImagePath()),
                image.DimX, image.DimY, Stretch.Fill, true);
            // Example: UniqueId 255 gives "s000000FF.png", one file per item that every rebuild
            // overwrites.
            string file = ImageHelper.SaveMin24BitPng(frame,
                Path.Combine(internalPath, string.Format("s{0:X8}.png", image.UniqueId)));
            image.InternalBkImageFile = Path.GetFileName(file);
            return true;
        }

        internal void BuildMergedPageBkImageToCompile(PageContainer page)
        {
            string internalPath = GetInternalImagePath();
            // The panel size depends on the project's orientation, so the merged image matches the
            // compiled page size.
            int width = Convert.ToInt32(TouchSize.Width);
            int height = Convert.ToInt32(TouchSize.Height);
            if (page == null || string.IsNullOrEmpty(internalPath) || width <= 0 || height <= 0)
            {
                return;
            }
            // Example: a UniqueId of 26 gives "0000001A", used in every file name of this page.
            string id = page.UniqueId.ToString("X8");
            try
            {
                // background
                string bkFile;
                if (page.UseBkImage() && !string.IsNullOrEmpty(page.BkImageFile))
                {
                    // Crop mode fills the panel and cuts off the overflow; any other mode
                    // stretches to the exact size.
                    Stretch stretch = page.PageBgImageScaleMode == (int)PageBackgroundImageScaleMode.ScaleModeCrop
                        ? Stretch.UniformToFill : Stretch.Fill;
                    BitmapFrame frame = ImageHelper.CreateResizedImage(
                        AppHelper.BuildFullFilePathWithPath(page.BkImageFile, GetResourcesBgImagePath()), width, height, stretch, true);
                    bkFile = ImageHelper.SaveMin24BitPng(frame, Path.Combine(internalPath, "pg" + id + "_bk.png"));
                    // An image background leaves no colour-based file name behind.
                    page.InternalColorBasedBkImageFile = null;
                }
                else
                {
                    // A missing colour name means black; an unknown name throws and is caught
                    // below, and the page keeps its previous files.
                    Color color = (Color)ColorConverter.ConvertFromString(string.IsNullOrEmpty(page.BgColorName) ? "Black" : page.BgColorName);
                    bkFile = ImageHelper.CreateColorBasedBkImage("pg" + id + "_bk.png", internalPath, width, height, color, PixelFormats.Pbgra32);
                    page.InternalColorBasedBkImageFile = Path.GetFileName(bkFile);
                }
                // Both branches store the background's file name; the canvas is then built from
                // that saved file.
                page.InternalBkImageFile = Path.GetFileName(bkFile);
                BitmapImage canvas = ToBitmapImage(ImageHelper.RenderImageOntoFixSizedBitmap(width, height, bkFile, new Point(0, 0)));

                // static items, bottom layer first
                List<TouchPageStaticItem> items = page.StaticPageItems ?? new List<TouchPageStaticItem>();
                // A page without a draw order uses 8, 4, 2, 1. Each entry is cast to
                // StaticItemType, and an entry that matches no case draws nothing.
                int[] order = page.StaticObjectsDrawOrder ?? new int[] { 8, 4, 2, 1 };
                // Reversed so the last entry is drawn first and ends up at the bottom.
                foreach (int layer in order.Reverse())
                {
                    BitmapSource drawn = null;
                    switch ((StaticItemType)layer)
                    {
                        case StaticItemType.StaticItemImage:
                            List<ImageFileWithPosition> images = new List<ImageFileWithPosition>();
                            // Writing each item's internal image here also refreshes the file the
                            // layout shows; items without a file or a size are left out.
                            foreach (TouchPageImageItem image in items.OfType<TouchPageImageItem>())
                            {
                                if (CreateImageItemInternalImage(image, internalPath))
                                {
                                    images.Add(new ImageFileWithPosition { file = image.InternalBkImageFile, position = new Point(image.PosX, image.PosY) });
                                }
                            }
                            drawn = ImageHelper.RenderImageOntoFixSizedBitmap(canvas, internalPath, images);
                            break;
                        case StaticItemType.StaticItemLine:
                            // The line is centred on its width. Example: a horizontal line at (10,
                            // 20), 4 wide and 100 long, runs from (10, 22) to (110, 22) and covers
                            // rows 20 to 24.
                            drawn = ImageHelper.RenderLineOntoFixSizedBitmap(canvas, items.OfType<TouchPageLineItem>().Select(line =>
                                line.Orientation == OrientationOptions.horizontal
                                    ? new ItemLine { p1 = new Point(line.PosX, line.PosY + line.LineWidth / 2.0), p2 = new Point(line.PosX + line.LineLength, line.PosY + line.LineWidth / 2.0), lineWidth = line.LineWidth, bgColorName = line.BgColorName }
                                    : new ItemLine { p1 = new Point(line.PosX + line.LineWidth / 2.0, line.PosY), p2 = new Point(line.PosX + line.LineWidth / 2.0, line.PosY + line.LineLength), lineWidth = line.LineWidth, bgColorName = line.BgColorName }).ToList());
                            break;
                        case StaticItemType.StaticItemBorder:
                            // The rectangle is inset by half the line width so the stroke stays
                            // inside the box. Example: position (10, 10), size 100 by 50 and width
                            // 4 give (12, 12, 96, 46); Math.Max keeps a line wider than the box
                            // from giving a negative size.
                            drawn = ImageHelper.RenderRectangleOntoFixSizedBitmap(canvas, items.OfType<TouchPageBorderItem>().Select(border => new ItemRectangle
                            {
                                rectangle = new Rect(border.PosX + border.LineWidth / 2.0, border.PosY + border.LineWidth / 2.0,
                                    Math.Max(0, border.DimX - border.LineWidth), Math.Max(0, border.DimY - border.LineWidth)),
                                bgColorName = border.BgColorName,
                                fgColorName = border.FgColorName,
                                lineWidth = border.LineWidth,
                                cornerRadiusX = border.CornerRadiusX,
                                cornerRadiusY = border.CornerRadiusY,
                            }).ToList());
                            break;
                        case StaticItemType.StaticItemText:
                            drawn = ImageHelper.RenderTextOntoFixSizedBitmap(canvas, items.OfType<TouchPageTextItem>().Select(text => new TextWithFormat
                            {
                                text = text.Text,
                                position = new Point(text.PosX, text.PosY),
                                fontFamilyName = text.FontFamilyName,
                                emSize = text.FontSize,
                                fontStyleName = text.FontStyleName,
                                fontWeightName = text.FontWeightName,
                                fontStretchName = text.FontStretchName,
                                fgColorName = text.FgColorName,
                            }).ToList());
                            break;
                    }
                    // A layer that returns nothing leaves the canvas as it is. Otherwise the
                    // result becomes the input of the next layer, converted because the overlay
                    // methods take a BitmapImage.
                    if (drawn != null)
                    {
                        canvas = ToBitmapImage(drawn);
                    }
                }

                // Bgr24 drops alpha, so the page image is fully opaque.
                string merged = ImageHelper.SavePng(canvas, Path.Combine(internalPath, "pg" + id + "_m.png"), PixelFormats.Bgr24);
                page.InternalMergedBkImageFile = Path.GetFileName(merged);
            }
            catch (Exception ex)
            {
                // The page keeps its previous merged file name, so the compiler may read an older
                // image.
                Console.Error.WriteLine("BuildMergedPageBkImageToCompile: " + ex.Message);
            }
        }

        #endregion


        #region Event handlers

        /// <summary>
        /// The layout's selection becomes the project's.
        /// </summary>
        public void TouchLayoutVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchLayoutViewModel layoutVm = sender as TouchLayoutViewModel;
            // Other properties of the layout are ignored here.
            if (layoutVm != null && e.PropertyName == "SelectedItemVm")
                SelectedItemVm = layoutVm.SelectedItemVm;
        }

        /// <summary>
        /// The page list's selection becomes the project's.
        /// </summary>
        public void TouchPageCollectionVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchPageCollectionViewModel pageColVm = sender as TouchPageCollectionViewModel;
            // Setting SelectedPage moves the Model_PropertyChanged subscription to the new page.
            if (pageColVm != null && e.PropertyName == "SelectedPage")
                SelectedPage = pageColVm.SelectedPage;
        }

        /// <summary>
        /// The page view follows the project's page; a page that it reports selects that page.
        /// </summary>
        public void TouchPageVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchPageViewModel pageVm = sender as TouchPageViewModel;
            // A null selection is ignored, so clearing the page view never clears the project's
            // page.
            if (pageVm != null && e.PropertyName == "SelectedPage" && pageVm.SelectedPage != null)
                SelectedPage = pageVm.SelectedPage;
        }

        private void Project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every project property marks it unsaved; only an orientation change also resizes the
            // panel.
            IsProjectSaved = false;
            if (e.PropertyName == "TouchOrientation")
                RaisePropertyChanged("TouchSize");
        }

        /// <summary>
        /// Any change of the selected page or item changes the project; a new background image
        /// is passed on to the page view.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reached only from the selected page and the selected item, as the two setters
            // subscribe just those.
            IsProjectSaved = false;
            // Re-raised under its own name so the page view reloads the background.
            if (e.PropertyName == "BkImageFile" && sender == SelectedPage)
                RaisePropertyChanged("BkImageFile");

            // A picked picture of an image item is made at once, so the layout shows it before a
            // compile; cleared first, so it redraws when the file name stays the same.
            if (e.PropertyName == "BkImageFile" && sender is TouchPageImageItem image)
            {
                string internalPath = GetInternalImagePath();
                // Without a data folder the image cannot be written, and the item keeps its old
                // internal file.
                if (string.IsNullOrEmpty(internalPath))
                    return;
                // Cleared before the rebuild, so a failed rebuild leaves no stale picture
                // referenced.
                image.InternalBkImageFile = null;
                try
                {
                    CreateImageItemInternalImage(image, internalPath);
                }
                catch (Exception ex)
                {
                    // Only logged, because the handler is called from a property setter and the
                    // edit itself must not fail.
                    Console.Error.WriteLine("CreateImageItemInternalImage: " + ex.Message);
                }
            }
        }

        private void PaletteColor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsProjectSaved = false;
            // Re-raised so bindings to the palette list redraw with the edited colour.
            RaisePropertyChanged("DefaultPaletteColorNameList");
        }

        #endregion Event handlers
    }
}
