using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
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

        private TouchProjectDocument document;
        private Project project;
        private PageContainer selectedPage;
        private ItemViewModelBase selectedItemVm;
        private TouchPageItem selectedModelItem;
        private TouchPageItem lastCreatedItem;
        private int selectedTabIndex;
        private bool showSnapGrid;
        private bool showHideControls = true;
        private int showStaticObjectsMask = 0x0f;
        private ObservableCollection<ColorWrapper> defaultPaletteColorNameList;
        private bool busy;
        private bool isProjectSaved = true;
        private bool isLoaded;
        private bool isProjectPersistent;
        private bool specialModeActive;
        private string layoutViewCursorPosition;
        private bool compileViewVisible;
        private ObservableCollection<string> compileLogLines = new ObservableCollection<string>();
        private readonly UndoRedoMngr undoRedoMngr;
        private DelegateCommand<string> cmdCommand;

        /// <summary>
        /// Asks the window for what only it can do (dialogs, confirmations); the event data's
        /// command names the request.
        /// </summary>
        public event EventHandler<GenericEventArgs<EventData>> CommandHandler;

        public ProjectViewModel()
        {
            undoRedoMngr = new UndoRedoMngr(this);
        }

        #region Document and state

        public TouchProjectDocument Document
        {
            get { return document; }
            set
            {
                document = value;
                Project = document?.Project;
            }
        }

        public Project Project
        {
            get { return project; }
            private set
            {
                if (project != null)
                    project.PropertyChanged -= Project_PropertyChanged;
                SetProperty(ref project, value);
                if (project != null)
                    project.PropertyChanged += Project_PropertyChanged;
                defaultPaletteColorNameList = null;
                RaisePropertyChanged("TouchSize");
                RaisePropertyChanged("PageContainerList");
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
            set { SetProperty(ref busy, value); }
        }

        public bool SpecialModeActive
        {
            get { return specialModeActive; }
            set { SetProperty(ref specialModeActive, value); }
        }

        public bool IsBusy()
        {
            return Busy;
        }

        /// <summary>
        /// Called once the document and the other view models are joined: repairs what a loaded
        /// project lacks and selects its first page.
        /// </summary>
        public void PostInit()
        {
            if (Project == null)
                return;

            Project.PostInit();
            RaisePropertyChanged("TouchSize");
            RaisePropertyChanged("PageContainerList");
            SelectedPage = Project.GetFirstPage();
            IsProjectSaved = true;
            RaiseCommand("UISyncAppSettings");
        }

        public void UpdateCanExecuteStates()
        {
            CmdCommand.RaiseCanExecuteChanged();
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// After Save As the project lies in another folder: the views take the new paths with
        /// the page they reload.
        /// </summary>
        public void ResetAllProjectRelatedWorkPath()
        {
            RaisePropertyChanged("SelectedPage");
        }

        public string LastExternalImagePath
        {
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
                RaisePropertyChanged("LastBuildExportRootPath");
            }
        }

        public string LastFirmwareUpdateFilePath
        {
            get { return Properties.Settings.Default.LastFirmwareUpdateFilePath; }
            set
            {
                Properties.Settings.Default.LastFirmwareUpdateFilePath = value;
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
            string projectPath = Document?.ProjectPath;
            return String.IsNullOrEmpty(projectPath) ? null : Path.Combine(projectPath, "TouchDesigner");
        }

        private string GetProjectDataSubPath(int dataTreeIndex)
        {
            string dataPath = GetProjectDataPath();
            return dataPath == null ? null : Path.Combine(dataPath, Globals.dataTreePathes[dataTreeIndex]);
        }

        public string GetInternalImagePath()
        {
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
        internal static string GetGlobalResourcesTouchPath()
        {
            return Path.Combine(AppHelper.GetAppPath(), "resources", "touch");
        }

        /// <summary>
        /// The folder of the special pages for the project's orientation; its subfolders are the
        /// styles.
        /// </summary>
        public string GetGlobalRelativeResourcesTouchOrientationPath()
        {
            bool horizontal = Project != null && Project.TouchOrientation == TouchOrientationOptions.Horizontal;
            return Path.Combine(GetGlobalResourcesTouchPath(),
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
                if (selectedPage != null)
                    selectedPage.PropertyChanged -= Model_PropertyChanged;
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
                if (selectedModelItem != null)
                    selectedModelItem.PropertyChanged -= Model_PropertyChanged;
                SetProperty(ref selectedItemVm, value);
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
            LayoutViewCursorPosition = String.Format("X: {0}  Y: {1}", Convert.ToInt32(posX), Convert.ToInt32(posY));
        }

        /// <summary>
        /// The project's 48 palette colours, each edited in place through its wrapper.
        /// </summary>
        public ObservableCollection<ColorWrapper> DefaultPaletteColorNameList
        {
            get
            {
                if (defaultPaletteColorNameList == null && Project != null && Project.DefaultPaletteColorNames != null)
                {
                    defaultPaletteColorNameList = new ObservableCollection<ColorWrapper>();
                    for (int i = 0; i < Project.DefaultPaletteColorNames.Count; i++)
                    {
                        ColorWrapper color = new ColorWrapper(i, Project.DefaultPaletteColorNames);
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

            Project.InitDefaultPalette(true);
            defaultPaletteColorNameList = null;
            IsProjectSaved = false;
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

        public void ShowHideCompileView(bool show)
        {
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
                if (cmdCommand == null)
                {
                    cmdCommand = new DelegateCommand<string>(
                        p => RaiseCommand(p),
                        p => Project != null && !Busy);
                }
                return cmdCommand;
            }
        }

        private void RaiseCommand(string command)
        {
            CommandHandler?.Invoke(this, new GenericEventArgs<EventData>(new EventData(command)));
        }

        /// <summary>
        /// The page list asks to delete its selected page; the window confirms it first.
        /// </summary>
        internal void TouchPageCollectionVM_CommandHandler(object sender, GenericEventArgs<EventData> e)
        {
            if (e?.EventData?.Command == "DeletePage")
                RaiseCommand("RequestDeletePage");
        }

        #endregion Commands

        #region Pages

        public void CreateTouchPage()
        {
            if (Project == null)
                return;

            PageContainer page = Project.CreateTouchPagee();
            if (page == null)
                return;

            undoRedoMngr.AddUndoObject(page, UndoRedoChangeType.Add);
            OnPageListChanged(page);
        }

        public void DeleteTouchPage(PageContainer page)
        {
            if (Project == null || !Project.DeletePagee(page))
                return;

            undoRedoMngr.AddUndoObject(page, UndoRedoChangeType.Delete);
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
            store.Clear();
            store.SrcName = typeof(PageContainer).Name;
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
            CopyPasteStore store = DocumentFactory.Instance.CopyPasteStore;
            if (Project == null || !store.IsPasteData(typeof(PageContainer)))
                return;

            PageContainer lastPage = null;
            foreach (PageContainer srcPage in store.Store.OfType<PageContainer>())
            {
                PageContainer page = Project.CopyTouchPagee(srcPage);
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
            IsProjectSaved = false;
            RaisePropertyChanged("PageContainerList");
            SelectedPage = pageToSelect;
        }

        #endregion Pages

        #region Items

        public TouchPageStaticItem CreateTouchPageStaticItem(StaticItemType type)
        {
            TouchPageStaticItem item = SelectedPage?.CreateStaticItem(type);
            OnItemAdded(item);
            return item;
        }

        public void DuplicateTouchPageStaticItem(TouchPageStaticItem item)
        {
            if (item == null || SelectedPage == null)
                return;
            OnItemAdded(SelectedPage.DuplicateTouchPageStaticItem(item, item.PosX + DuplicateOffset, item.PosY + DuplicateOffset));
        }

        public void DeleteTouchPageStaticItem(TouchPageStaticItem item)
        {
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
                TouchPageItem clone = ClassCopy.DeepClone(wrapped.item);
                clone.PosX = Convert.ToInt32(wrapped.position.X);
                clone.PosY = Convert.ToInt32(wrapped.position.Y);
                clones.Add(clone);
            }

            CopyPasteStore store = DocumentFactory.Instance.CopyPasteStore;
            store.Clear();
            store.SrcName = typeof(TouchPageItem).Name;
            store.Store = clones.ToArray();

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
            if (SelectedPage == null || !store.IsPasteData(typeof(TouchPageItem)))
                return;

            foreach (TouchPageItem srcItem in store.Store.OfType<TouchPageItem>())
            {
                if ((activePage == ActivePage.StaticObjects && !(srcItem is TouchPageStaticItem))
                    || (activePage == ActivePage.Controls && !(srcItem is TouchPageControlItem)))
                    continue;

                TouchPageItem item = SelectedPage.CreateItemByClone(srcItem, srcItem.PosX, srcItem.PosY);
                if (item == null)
                    continue;
                pasteClones?.Add(item);
                OnItemAdded(item);
            }
        }

        private void OnItemAdded(TouchPageItem item)
        {
            if (item == null)
                return;

            undoRedoMngr.AddUndoObject(item, SelectedPage.UniqueId, UndoRedoChangeType.Add);
            IsProjectSaved = false;
            LastCreatedItem = item;
        }

        private void OnItemDeleted(TouchPageItem item)
        {
            undoRedoMngr.AddUndoObject(item, SelectedPage.UniqueId, UndoRedoChangeType.Delete);
            IsProjectSaved = false;
            if (LastCreatedItem == item)
                LastCreatedItem = null;
        }

        #endregion Items

        #region Undo and redo

        public bool CanUndo
        {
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
            return ApplyChange(info, info.ChangeType == UndoRedoChangeType.Delete);
        }

        bool IUndoRedoHandler.RedoLastAction(ChangeInfo info)
        {
            return ApplyChange(info, info.ChangeType == UndoRedoChangeType.Add);
        }

        /// <summary>
        /// Puts the page or item of the change back (restore) or takes it away again.
        /// </summary>
        private bool ApplyChange(ChangeInfo info, bool restore)
        {
            if (Project == null || info == null)
                return false;

            if (info.IsPageInstanceChange())
            {
                PageContainer page = info.Page;
                if (restore)
                    Project.RestorePageEntry(page);
                else if (!Project.DeletePagee(page))
                    return false;
                OnPageListChanged(restore ? page : (SelectedPage == page ? Project.GetFirstPage() : SelectedPage));
                return true;
            }

            PageContainer itemPage = Project.PageContainerList?.FirstOrDefault(p => p.UniqueId == info.UniquePageId);
            if (itemPage == null || !info.IsItemInstanceChange())
                return false;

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
            if (done)
                IsProjectSaved = false;
            return done;
        }

        bool IUndoRedoHandler.FinalReleasePage(PageContainer page)
        {
            return true;
        }

        bool IUndoRedoHandler.FinalReleaseTouchItem(TouchPageItem item)
        {
            item.WrapperModel = null;
            return true;
        }

        void IUndoRedoHandler.UpdateUndoRedoState()
        {
            RaisePropertyChanged("CanUndo");
            RaisePropertyChanged("CanRedo");
        }

        #endregion Undo and redo

        #region Event handlers

        /// <summary>
        /// The layout's selection becomes the project's.
        /// </summary>
        public void TouchLayoutVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchLayoutViewModel layoutVm = sender as TouchLayoutViewModel;
            if (layoutVm != null && e.PropertyName == "SelectedItemVm")
                SelectedItemVm = layoutVm.SelectedItemVm;
        }

        /// <summary>
        /// The page list's selection becomes the project's.
        /// </summary>
        public void TouchPageCollectionVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TouchPageCollectionViewModel pageColVm = sender as TouchPageCollectionViewModel;
            if (pageColVm != null && e.PropertyName == "SelectedPage")
                SelectedPage = pageColVm.SelectedPage;
        }

        /// <summary>
        /// The page view follows the project's page; a page that it reports selects that page.
        /// </summary>
        public void TouchPageVM_PropertyChangedd(object sender, PropertyChangedEventArgs e)
        {
            TouchPageViewModel pageVm = sender as TouchPageViewModel;
            if (pageVm != null && e.PropertyName == "SelectedPage" && pageVm.SelectedPage != null)
                SelectedPage = pageVm.SelectedPage;
        }

        private void Project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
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
            IsProjectSaved = false;
            if (e.PropertyName == "BkImageFile" && sender == SelectedPage)
                RaisePropertyChanged("BkImageFile");
        }

        private void PaletteColor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsProjectSaved = false;
            RaisePropertyChanged("DefaultPaletteColorNameList");
        }

        #endregion Event handlers
    }
}
