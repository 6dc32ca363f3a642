/*
 * Hosts one open project in a WPF window. The window owns a ProjectViewModel as its DataContext
 * and routes menu commands, keyboard shortcuts and view-model command events to document
 * operations; it also stores window layout and language in the application settings. Opening goes
 * through OpenNewProjectWindowOrLoadDocument, which has DocumentFactory bind a
 * TouchProjectDocument to a window, reusing this window while it has none or creating a new
 * ProjectWindow. It then finds the child views by name and wires their view models to the project
 * view model. Save As ends in a background copy that keeps the view model Busy until a dispatcher
 * callback clears it. OnClosing gates closing: unsaved changes cancel it and queue a save prompt
 * that later closes the window itself.
 */
namespace TouchDesigner.Windows
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Win32;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using TouchDesigner.About;
    using TouchDesigner.DocumentManagement;
    using TouchDesigner.Helper;
    using TouchDesigner.Models;
    using TouchDesigner.TouchDocuments;
    using TouchDesigner.ViewModels;
    using TouchDesigner.Views;
    using System.Globalization;
    using System.Threading;
    using Application = System.Windows.Application;
    using Rectangle = System.Windows.Shapes.Rectangle;
    using WindowState = System.Windows.WindowState;
    using System.Windows.Threading;
    using System.Windows.Data;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Markup;
    using TouchDesigner.Properties;
    #endregion Using Directives

    /// <summary>
    /// Interaction logic for ProjectWindow
    /// </summary>
    public partial class ProjectWindow : Window
    {
        /// <summary>
        /// The view model set by the constructor and used as DataContext. Methods here read either
        /// this property or DataContext; OpenNewProjectWindowOrLoadDocument assigns DataContext
        /// from the same instance, so both refer to one view model.
        /// </summary>
        public ProjectViewModel PrjVm { get; set; }

        /// <summary>
        /// Creates its own view model. The document type is registered before InitializeComponent
        /// builds the content. UISyncAppSettings runs after InitializeComponent because it needs
        /// the menuItemLanguages menu created from XAML and returns early without it.
        /// </summary>
        public ProjectWindow()
        {
            this.PrjVm = new ProjectViewModel();
            this.DataContext = this.PrjVm;

            this.RegisterWindowDocTypes();

            this.InitializeComponent();

            // The no-project hint stays in the title until a document is loaded and BuildAppTitle
            // replaces it.
            this.Title = AppInfo.GetProductName() + Properties.Resources.NoProjectHint;

            // Command events raised by the view model are routed to HandleCommand, which
            // dispatches them by their string name.
            this.PrjVm.CommandHandler += new EventHandler<GenericEventArgs<EventData>>(this.HandleCommand);
            this.UISyncAppSettings();
            this.RegisterKeyBoradListener();
        }

        /// <summary>
        /// Same order of setup as the default constructor, but with a caller-supplied view model
        /// that becomes both PrjVm and DataContext and gets the CommandHandler subscription.
        /// </summary>
        public ProjectWindow(ProjectViewModel vm)
        {
            this.PrjVm = vm;
            this.DataContext = vm;

            this.RegisterWindowDocTypes();

            this.InitializeComponent();

            this.Title = AppInfo.GetProductName() + Properties.Resources.NoProjectHint;

            vm.CommandHandler += new EventHandler<GenericEventArgs<EventData>>(this.HandleCommand);
            this.UISyncAppSettings();
            this.RegisterKeyBoradListener();
        }


        /// <summary>
        /// Handles the Loaded event of the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        internal void RegisterKeyBoradListener()
        {
           // A handler on this window sees its KeyDown events, including already-handled ones.
           // KeyDownHandler filters on sender == this. The handler goes away with the window.
           this.AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(this.KeyDownHandler), true);
        }
        /// <summary>
        /// Handles two shortcuts: Ctrl+Alt+Shift+S toggles the special mode and Ctrl+D duplicates
        /// the selected item. e.Handled is never set here, so the keystroke still reaches other
        /// handlers.
        /// </summary>
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (sender == this) 
            {
                
                // The modifiers are masked and compared. For S, all three modifiers must be down:
                // Ctrl+Shift+S yields Control|Shift, which differs from the full mask, so nothing
                // happens. For D, only Control is tested, so Ctrl+Alt+D also matches.
                if ((e.Key == Key.S) && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift))
                {
                    this.ToggleSpecialModeActive();
                }
                else if ((e.Key == Key.D) && (Keyboard.Modifiers & (ModifierKeys.Control)) == (ModifierKeys.Control))
                {
                    this.HandleKeyboardDuplicationRequest();
                }
            }
        }

        /// <summary>
        /// Deletes the selected page after the user confirms. With no project view model or no
        /// selected page it returns without asking. It is reached from HandleCommand through the
        /// RequestDeletePage command.
        /// </summary>
        public void RequestDeletePage()
        {
            // get selected page
            ProjectViewModel prjVM;
            prjVM = this.DataContext as ProjectViewModel;
            if (prjVM == null)
                return;
            var selectedPageItem = prjVM.SelectedPage;

            if (selectedPageItem == null)
                return;

            // Only an explicit OK deletes; Cancel, or closing the box, leaves the page in place.
            if (this.ConfirmDeletePageOperation(selectedPageItem) == true)
            {
                prjVM.DeletePage(selectedPageItem);
            }
        }
        /// <summary>
        /// Returns true only for OK in an OK/Cancel message box. The page name is passed as the
        /// format argument for the str_Loschen_Bestatigen resource text.
        /// </summary>
        private bool ConfirmDeletePageOperation(PageContainer item)
        {
            bool retVal = false;

            string title = Properties.Resources.str_Loschen_Bestatigen_Title;
            string ask = String.Format(Properties.Resources.str_Loschen_Bestatigen, item.Name);

            if (MessageBoxResult.OK == MessageBox.Show(ask, title, MessageBoxButton.OKCancel))
            {
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// Shared by Ctrl+D and the Edit menu. It casts DataContext and calls the view model
        /// directly, so it needs a ProjectViewModel as DataContext.
        /// </summary>
        private void HandleKeyboardDuplicationRequest()
        {
            (this.DataContext as ProjectViewModel).DuplicateSelectedTouchPageItem();
        }

        /// <summary>
        /// Edit > Duplicate Item: the same as Ctrl+D.
        /// </summary>
        private void DuplicateItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleKeyboardDuplicationRequest();
        }

        /// <summary>
        /// View > Images, Lines, Rectangles, Texts: the item's Tag is its bit in the mask, and its
        /// check mark, toggled by the click, follows the bit.
        /// </summary>
        private void StaticObjectsVisibility_Click(object sender, RoutedEventArgs e)
        {
            // Example: with a mask of 5 and a Tag of 4, the XOR gives 1 and clears that bit; a
            // second click restores 5.
            this.PrjVm.ShowStaticObjectsMask ^= Convert.ToInt32((sender as MenuItem).Tag);
        }
        /// <summary>
        /// Flips the window-local flag and pushes its new value to the project view model and to
        /// the view models of the page and control-item views, found by name in the logical tree.
        /// Each target is optional: a missing view or a DataContext of another type is skipped, and
        /// the flag still toggles.
        /// </summary>
        private void ToggleSpecialModeActive()
        {
            ProjectViewModel prjVm = null;
            TouchPageViewModel touchPgVm = null;
            TouchControlItemViewModel touchCntItemVm = null;
            FrameworkElement ui = null;

            prjVm = this.DataContext as ProjectViewModel;

            // FindLogicalNode searches by x:Name below this window. The as-cast yields null when
            // that name is absent or belongs to an element of another type.
            ui = LogicalTreeHelper.FindLogicalNode(this, "UCTouchPageView") as TouchPageView;
            if (ui != null)
            {
                touchPgVm = ui.DataContext as TouchPageViewModel;
            }
            ui = LogicalTreeHelper.FindLogicalNode(this, "UCTouchControlItemView") as TouchControlItemView;
            if (ui != null)
            {
                touchCntItemVm = ui.DataContext as TouchControlItemViewModel;
            }

            // The flag lives in this window, so each project window tracks its own mode; the view
            // models only receive copies of it.
            this.specialModeChange = !this.specialModeChange;

            if (prjVm != null)
            {
                prjVm.SpecialModeActive = this.specialModeChange;
            }
            if (touchPgVm != null)
            {
                touchPgVm.SpecialModeActive = this.specialModeChange;
            }
            if (touchCntItemVm != null)
            {
                touchCntItemVm.SpecialModeActive = this.specialModeChange;
            }
        }

        /// <summary>
        /// Shows an open or save dialog and returns the chosen full path, or null when the user
        /// cancels or the dialog throws. For open, the filter lists the project extension and three
        /// auto-save backup extensions. For save, only the project extension is offered, and the
        /// suggested file name comes from startPath.
        /// </summary>
        private string OpenFileDialog(string startPath, bool save)
        { 
            string filePath = null;

            OpenFileDialog dlg = null;
            SaveFileDialog saveDlg = null;
            FileDialog fileDlg = null;
            if (save) 
            {
                fileDlg = saveDlg = new SaveFileDialog();
            }
            else
            {
                fileDlg = dlg = new OpenFileDialog();
            }

            // Exactly one of dlg and saveDlg is non-null, chosen by save. fileDlg aliases
            // whichever one exists, so ShowDialog and FileName below work for both.
            if (dlg != null)
            {
                dlg.DefaultExt = "*" + Globals.DocumentFileExt;
                dlg.Filter = "TouchDesigner Files|*" + Globals.DocumentFileExt
                    + "|Datensicherung|*" + Globals.DocumentAutoFileExt1
                    + "|Datensicherung|*" + Globals.DocumentAutoFileExt2
                    + "|Datensicherung|*" + Globals.DocumentAutoFileExt3;
                if (!String.IsNullOrEmpty(startPath))
                {
                    // startPath is treated as a file path and its directory is taken: C:\P\a.ext
                    // becomes C:\P. With "." GetDirectoryName returns an empty string,
                    // Directory.Exists is false, and the full current directory is used instead.
                    startPath = Path.GetDirectoryName(startPath);
                    if (!Directory.Exists(startPath))
                    {
                        startPath = Path.GetFullPath(".");
                    }
                    dlg.InitialDirectory = startPath;
                }
            }
            else if (saveDlg != null)
            {
                saveDlg.DefaultExt = "*" + Globals.DocumentFileExt;
                saveDlg.Filter = "TouchDesigner Files|*" + Globals.DocumentFileExt;
                // The save dialog proposes the file name of startPath. Its start folder is the
                // parent of the project root path.
                saveDlg.FileName = Path.GetFileName(startPath);
                string path = null;
                path = TouchProjectDocument.GetProjectRootPath();
                path = Path.GetDirectoryName(path); // go up one folder (get project folder root dir from Programdata\TouchDesigner\Projects)

                // When no project root path is set, the start folder is two levels above startPath
                // instead: C:\A\B\p.ext gives C:\A.
                if (String.IsNullOrEmpty(path))
                {
                    path = Path.GetDirectoryName(startPath);
                    path = Path.GetDirectoryName(path); // go up one folder (get project folder root dir from somewhere within projectFilePath)
                }
                saveDlg.InitialDirectory = path;
            }

            Nullable<bool> retVal = null;
            // A dialog that fails to show is logged to standard error and treated like a cancel,
            // so callers only need to test the result for null or empty.
            try
            {
                retVal = fileDlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            if (retVal == true)
            {
                filePath = fileDlg.FileName.ToString();
            }

            return filePath;
        }

        /// <summary>
        /// Registers TouchProjectDocument as the document type for ProjectWindow in the shared
        /// DocumentFactory instance. Both constructors call this before building the window
        /// content.
        /// </summary>
        private void RegisterWindowDocTypes()
        {
            Type projDocType = null;
            projDocType = typeof(TouchProjectDocument);
            DocumentFactory.Instance.RegisterDocumentType(typeof(ProjectWindow), projDocType);
        }
        /// <summary>
        /// Builds the title from a fixed prefix plus " - " and the project name. Example: a project
        /// named Demo gives the prefix followed by " - Demo". When the document is null or has no
        /// name, the unsaved-project hint is appended instead.
        /// </summary>
        protected string BuildAppTitle(TouchProjectDocument document)
        {
            string appTitle = "TouchDesigner";
            if ((document != null) && (String.IsNullOrEmpty(document.ProjectName) == false))
            {
                appTitle = appTitle + " - " + document.ProjectName;
            }
            else
            {
                appTitle += Properties.Resources.UnsavedProjectHint;
            }
            return appTitle;
        }
        /// <summary>
        /// Starts the open dialog from the project root path, or "." when none is set, and loads
        /// the chosen file. A cancelled dialog does nothing, and exceptions from loading are only
        /// written to standard error.
        /// </summary>
        private void OpenDocument()
        {
            string startPath = null;
            string selectedPath = null;

            startPath = TouchProjectDocument.GetProjectRootPath();
            if (String.IsNullOrEmpty(startPath))
            {
                startPath = ".";
            }
            selectedPath = this.OpenFileDialog(startPath, false);

            if (String.IsNullOrEmpty(selectedPath) == false)
            {
                try
                {
                    this.OpenNewProjectWindowOrLoadDocument(selectedPath);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Opens a known path without a dialog. Null or empty paths are ignored here, whereas
        /// OnNewExecuted passes null on purpose to create a new project.
        /// </summary>
        internal void OpenDocument(string filePath)
        {
            if (String.IsNullOrEmpty(filePath) == false)
            {
                try
                {
                    this.OpenNewProjectWindowOrLoadDocument(filePath);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Creates a new project when filePath is null or empty, or loads filePath, either into
        /// this window or into a new one. After a successful load, the child view models are wired
        /// to the project view model, the window is shown, and data sharing and auto-save are
        /// started. A failed load shows a warning, drops the path from the recent files and
        /// releases the document binding.
        /// </summary>
        internal void OpenNewProjectWindowOrLoadDocument(string filePath)
        {
            bool projectWindowIsEmpty = true;
            ProjectViewModel vm = null;
            ProjectWindow prjWnd;

            TouchProjectDocument doc = null;
            TouchProjectDocument existingDoc;

            bool fileLoadError = false;

            // Checked before any window is created, so choosing a file that is already open has no
            // visible effect.
            if (DocumentFactory.Instance.AllreadyOpen(filePath))
            {
                return;
            }

            // With false, GetDocument only looks up the binding. A null result means this window
            // has no document yet and can take the new one; otherwise a fresh ProjectWindow is
            // created.
            existingDoc = DocumentFactory.Instance.GetDocument(this, false) as TouchProjectDocument;
            if (existingDoc == null)
            {
                prjWnd = this;
                vm = this.PrjVm;
            }
            else
            {
                prjWnd = new ProjectWindow();
                vm = prjWnd.PrjVm;
            }

            // With true, the factory creates the document and binds it to prjWnd; it is then
            // either initialised as new or loaded from the path.
            doc = DocumentFactory.Instance.GetDocument(prjWnd, true) as TouchProjectDocument;
            if (String.IsNullOrEmpty(filePath))
            {
                doc.OnNewDocument(null, false);
            }
            else if (doc.OnOpenDocument(filePath, false) == true) // load the document
            {
                // projectWindowIsEmpty stays true for a new project. Such a project is therefore
                // neither marked persistent nor added to the recent files below.
                projectWindowIsEmpty = false;
            }
            else
            {
                // This branch requires an open MainWindow, because the FirstOrDefault result is
                // used directly to update the recent file list.
                fileLoadError = true;
                MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                mainWindow.RemoveRecentFile(filePath);
            }

            if ( true != fileLoadError)
            {
                // Everything from here on wires child views found by x:Name in prjWnd. A view that
                // is not found, or has a DataContext of another type, is simply not connected.
                vm.Document = doc;
                TouchPageCollectionView pageColView = null;
                TouchPageCollectionViewModel pageColVm = null;
                pageColView = LogicalTreeHelper.FindLogicalNode(prjWnd, "UCTouchPageCollectionView")
                             as TouchPageCollectionView;
                if (pageColView != null)
                {
                    pageColVm = pageColView.DataContext as TouchPageCollectionViewModel;
                }

                TouchPageView pageView = null;
                TouchPageViewModel pageVm = null;
                pageView = LogicalTreeHelper.FindLogicalNode(prjWnd, "UCTouchPageView")
                         as TouchPageView;
                if (pageView != null)
                {
                    pageVm = pageView.DataContext as TouchPageViewModel;
                }

                TouchStaticItemView staticView = null;
                TouchStaticItemViewModel staticVm = null;
                staticView = LogicalTreeHelper.FindLogicalNode(prjWnd, "UCTouchStaticItemView")
                           as TouchStaticItemView;
                if (staticView != null)
                {
                    staticVm = staticView.DataContext as TouchStaticItemViewModel;
                }

                TouchControlItemView controlView = null;
                TouchControlItemViewModel controlVm = null;
                controlView = LogicalTreeHelper.FindLogicalNode(prjWnd, "UCTouchControlItemView")
                            as TouchControlItemView;
                if (controlView != null)
                {
                    controlVm = controlView.DataContext as TouchControlItemViewModel;
                }

                TouchLayoutView layoutView = null;
                TouchLayoutViewModel layoutVm = null;
                layoutView = LogicalTreeHelper.FindLogicalNode(prjWnd, "UCTouchLayoutView") as TouchLayoutView;
                if (layoutView != null)
                {
                    layoutVm = layoutView.DataContext as TouchLayoutViewModel;
                    // The layout view subscribes to its own view model's UI update requests here,
                    // outside the vm check below.
                    layoutVm.UIUpdateRequest += layoutView.UpdateUIActiveItemState;
                }

                TouchProjectParamsView prjParamsView = null;
                prjParamsView = LogicalTreeHelper.FindLogicalNode(prjWnd, "UCTouchProjectParamsView") 
                              as TouchProjectParamsView;

                // Each connection runs both ways. The project view model's PropertyChanged reaches
                // the child view models, and child PropertyChanged events come back through the
                // project view model's handlers. The delegates let a child view model ask the
                // project view model to create, copy, paste or delete pages and items without
                // holding a reference to it.
                if (vm != null)
                {
                    if (layoutVm != null)
                    {
                        // Handle property changes for layout View
                        // Handle notifications from layout view model into main window view model
                        vm.PropertyChanged += layoutVm.ProjectVM_PropertyChanged;
                        layoutVm.PropertyChanged += vm.TouchLayoutVM_PropertyChanged;

                        // Register Event handler for touch layout view
                        layoutVm.TouchItemCopyDelegate = new TouchLayoutViewModel.TouchLayoutItemCopyHandler(vm.CreateTouchPageItems);
                        layoutVm.TouchItemPasteDelegate = new TouchLayoutViewModel.TouchLayoutItemPasteHandler(vm.PasteTouchPageItems);
                        layoutVm.StaticItemDeleteDelegate = new TouchLayoutViewModel.TouchLayoutStaticItemDeleteHandler(vm.DeleteTouchPageStaticItem);
                        layoutVm.ControlItemDeleteDelegate = new TouchLayoutViewModel.TouchLayoutControlItemDeleteHandler(vm.DeleteTouchPageControlItem);
                        layoutVm.TouchPageItemsDeleteDelegate = new TouchLayoutViewModel.TouchLayoutTouchPageItemsDeleteHandler(vm.DeleteTouchPageControlItems);
                        layoutVm.UpdateCursorPosDelegate = new TouchLayoutViewModel.UpdateCursorPosHandler(vm.UpdateLayoutViewCursorPos);
                    }

                    if (pageColVm != null)
                    {
                        pageColVm.PropertyChanged += vm.TouchPageCollectionVM_PropertyChanged;
                        vm.PropertyChanged += pageColVm.ProjectVM_PropertyChanged;
                        pageColVm.PageCreateDelegate = new TouchPageCollectionViewModel.TouchPageCreateHandler(vm.CreateTouchPage);
                        pageColVm.PageDeleteDelegate = new TouchPageCollectionViewModel.TouchPageDeleteHandler(vm.DeleteTouchPage);
                        pageColVm.PageCopyDelegate = new TouchPageCollectionViewModel.TouchPageCopyHandler(vm.CreateTouchPages);
                        pageColVm.PagePasteDelegate = new TouchPageCollectionViewModel.TouchPagePasteHandler(vm.PasteTouchPages);
                        // The page collection view model is the only child that also receives the
                        // document directly.
                        pageColVm.Document = doc;
                    }

                    if (pageVm != null)
                    {
                        pageVm.PropertyChanged += vm.TouchPageVM_PropertyChanged;
                        vm.PropertyChanged += pageVm.ProjectVM_PropertyChanged;
                    }

                    if (staticVm != null)
                    {
                        vm.PropertyChanged += staticVm.ProjectVM_PropertyChanged;
                        staticVm.StaticItemCreateDelegate = new TouchStaticItemViewModel.TouchPageStaticItemCreateHandler(vm.CreateTouchPageStaticItem);
                        staticVm.StaticItemDuplicateDelegate = new TouchStaticItemViewModel.TouchPageStaticItemDuplicateHandler(vm.DuplicateTouchPageStaticItem);
                        staticVm.StaticItemDeleteDelegate = new TouchStaticItemViewModel.TouchPageStaticItemDeleteHandler(vm.DeleteTouchPageStaticItem);
                    }

                    if (controlVm != null)
                    {
                        vm.PropertyChanged += controlVm.ProjectVM_PropertyChanged;
                        controlVm.ControlItemCreateDelegate = new TouchControlItemViewModel.TouchPageControlItemCreateHandler(vm.CreateTouchPageControlItem);
                        controlVm.ControlItemDuplicateDelegate = new TouchControlItemViewModel.TouchPageControlItemDuplicateHandler(vm.DuplicateTouchPageControlItem);
                        controlVm.ControlItemDeleteDelegate = new TouchControlItemViewModel.TouchPageControlItemDeleteHandler(vm.DeleteTouchPageControlItem);
                    }

                    // DataContext is set to the wired view model before command states are
                    // refreshed and PostInit runs. The title is built only after vm.Document was
                    // assigned above, and IsLoaded is set last.
                    prjWnd.DataContext = vm;
                    vm.UpdateCanExecuteStates();
                    vm.PostInit();
                    prjWnd.Title = this.BuildAppTitle(vm.Document);
                    vm.IsLoaded = true;
                }

                // Show is called both for a reused window and for a new one; a new window created
                // on the failure branch is never shown.
                prjWnd.Show();

                this.ApplyTemplate();

                // Only a document loaded from a file is marked persistent and added to the main
                // window's recent files. A new project stays non-persistent until SaveDocument
                // stores it.
                if (projectWindowIsEmpty == false)
                {
                    vm.IsProjectPersistent = true;

                    MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                    mainWindow.AddRecentFile(filePath);
                }

                // The auto-save service is given this window's dispatcher, or the application's
                // dispatcher when this window has none.
                Dispatcher dispatcher = this.Dispatcher;
                if (dispatcher == null)
                {
                    dispatcher = Application.Current.Dispatcher;
                }
                
                // Data sharing and auto-save start only on the success path. On the failure branch
                // neither starts, and the document binding is released instead.
                doc.AddDataShareService(vm);

                doc.StartAutoSaveService(dispatcher);
            }
            else
            {
                string msgTitle = Properties.Resources.str_Zugriffsfehler;
                string msgStr = Properties.Resources.str_Das_Projekt_konnte_nicht_geladen;
                MessageBox.Show(String.Format("{0}\n {1}", msgStr, filePath), msgTitle, MessageBoxButton.OK, MessageBoxImage.Warning);

                // Releasing the binding frees prjWnd again. When prjWnd is a new window it stays
                // hidden.
                DocumentFactory.Instance.ReleaseDocument(prjWnd);
                doc = null;
            }
        }

        /// <summary>
        /// Saves the current document and returns true on success. It returns false when there is
        /// no document, the dialog is cancelled, or OnSaveDocument fails. A document without a file
        /// path counts as new: a path is built in the project base folder and the user must pick a
        /// target, just as with Save As.
        /// </summary>
        private bool SaveDocument(bool saveAs)
        {
            TouchProjectDocument doc = null;

            string srcPath = null;
            string filePath = null;
            string projectFilePath = null;
            bool isNewFile = false;
            ProjectViewModel vm;

            vm = this.DataContext as ProjectViewModel;
            doc = vm?.Document;

            if (doc == null)
            {
                return false;
            }

            projectFilePath = doc?.DocumentFilePath;
            if (String.IsNullOrEmpty(projectFilePath))
            {
                projectFilePath = doc.BuildProjectFilePath(null, false); // must be new create project (project base path folder)
                isNewFile = true;
            }

            // the save logic can't handle the auto save backup files, so save them as a regular project file
            if (projectFilePath.EndsWith(Globals.DocumentAutoFileExt1)
            || projectFilePath.EndsWith(Globals.DocumentAutoFileExt2)
            || projectFilePath.EndsWith(Globals.DocumentAutoFileExt3)) // project save file!
            {
                // Backup files end in one of three auto-save extensions of the same length. That
                // extension is cut off before the regular project extension is appended.
                projectFilePath = projectFilePath.Substring(0, (projectFilePath.Length - Globals.DocumentAutoFileExt1.Length)); // strip extension
                // The base name is kept, so the save goes to, or the dialog proposes, a regular
                // project file next to the backup.
                projectFilePath += Globals.DocumentFileExt;
            }

            // A new file or a Save As always goes through the dialog, seeded with the computed
            // path. A cancel returns false, and nothing is written.
            if (isNewFile || saveAs)
            {
                srcPath = this.OpenFileDialog(projectFilePath, true);
                if (String.IsNullOrEmpty(srcPath))
                    return false;
            }
            else
                srcPath = projectFilePath;

            if (doc.OnSaveDocument(srcPath, saveAs) == true)
            {
                // After any successful save, the project is marked saved, so closing no longer
                // prompts unless the document itself reports changes.
                vm.IsProjectSaved = true;
                // A new or renamed project gets a fresh title, is marked persistent and, once the
                // document holds a file path, is added to the recent files.
                if (isNewFile || saveAs)
                {
                    this.Title = this.BuildAppTitle(vm.Document);
                    vm.IsProjectPersistent = true;

                    if (String.IsNullOrEmpty(doc.DocumentFilePath) == false)
                    {
                        MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                        mainWindow.AddRecentFile(doc.DocumentFilePath);
                    }
                }
                // After Save As, the work paths are reset and the background copy is started. It
                // receives the directory of the path computed before the dialog and the document's
                // ProjectPath as read after OnSaveDocument, in that order.
                if (saveAs == true)
                {
                    vm.ResetAllProjectRelatedWorkPath();

                    string dstPath = Path.GetDirectoryName(projectFilePath);
                    string srcProjDirPath = doc.ProjectPath;
                    this.AsyncPostSaveAsCopy(doc, dstPath, srcProjDirPath);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes the document of the current view model and does nothing without one. The factory
        /// binding is released in OnClosing, not here.
        /// </summary>
        private void CloseDocument()
        {
            TouchProjectDocument doc = null;
            doc = (this.DataContext as ProjectViewModel)?.Document;
            if (doc == null)
            {
                return;
            }
            doc.CloseDocument();
        }

        /// <summary>
        /// Matches the signature of TouchProjectDocument.PostSaveAsDocument, so that method can be
        /// held in a variable and called inside the task.
        /// </summary>
        private delegate void DelPostSaveAs(string srcPath, string dstPath);

        /// <summary>
        /// Marks the view model and the UI busy, then runs PostSaveAsDocument on a thread-pool
        /// task. The continuation posts PostSaveAsCopyFinished back to the dispatcher, which clears
        /// both flags. While Busy is set, the Close command is disabled and OnClosing cancels. The
        /// catch covers exceptions thrown while the task is being started. Without a
        /// ProjectViewModel, no copy runs.
        /// </summary>
        private void AsyncPostSaveAsCopy(TouchProjectDocument doc, string srcPath, string dstPath)
        {
            ProjectViewModel prjVM = this.DataContext as ProjectViewModel;
            if (prjVM != null)
            {
                // prevent save events while copy operation in progress
                prjVM.Busy = true;
                UIServices.SetBusyState(true);

                try
                {
                    DelPostSaveAs del = doc.PostSaveAsDocument;
                    AsyncCallback cb = new AsyncCallback(this.PostSaveAsCopyCallback);
                    // The task runs PostSaveAsDocument on a thread-pool thread. The callback is
                    // then invoked on that thread, not on the UI thread.
                    IAsyncResult ar = System.Threading.Tasks.Task.Run(() => del(srcPath, dstPath)).ContinueWith(t => cb(t));
                }
                catch (Exception)
                {
                    prjVM.Busy = false;
                    UIServices.SetBusyState(false);
                }
            }
        }
        /// <summary>
        /// A parameterless delegate used to hand PostSaveAsCopyFinished to Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void DelNoArgs();

        /// <summary>
        /// Runs on the continuation's thread-pool thread, so it does not touch UI state itself. It
        /// queues the finish step on the window's dispatcher at ApplicationIdle priority. The task
        /// passed as ar is not inspected, so a failed copy still ends the busy state.
        /// </summary>
        private void PostSaveAsCopyCallback(IAsyncResult ar)
        {
            // Execute completion hooks - create delegate
            DelNoArgs noArgHook = new DelNoArgs(this.PostSaveAsCopyFinished);
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, noArgHook);
        }
        /// <summary>
        /// Runs on the UI thread and clears the two busy flags set in AsyncPostSaveAsCopy, which
        /// enables closing again.
        /// </summary>
        private void PostSaveAsCopyFinished()
        {
            ProjectViewModel prjVM = this.DataContext as ProjectViewModel;
            if (prjVM != null)
            {
                // copy operation finished, allow save events again
                prjVM.Busy = false;
                UIServices.SetBusyState(false);
            }
        }

        /// <summary>
        /// Reads version information from the entry assembly, the executable that started the
        /// process, and shows it in the about dialog owned by this window.
        /// </summary>
        private void ShowApplicationInfo()
        {
            AssemblyVersionInformation info = new AssemblyVersionInformation(Assembly.GetEntryAssembly());
            AboutDlg.ShowWindow(info, this);
        }

        /// <summary>
        /// Shown after a language change: the new culture is stored and applied to threads, but UI
        /// text that is already built is not refreshed here.
        /// </summary>
        private void ShowApplyChangesRestartHint()
        {
            string theMessageBoxText = Properties.Resources.ApplyChangesWithRestartHint;
            string caption = "Info";

            MessageBoxButton btn = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Asterisk;

            MessageBox.Show(theMessageBoxText, caption, btn, icon);
        }


        /// <summary>
        /// Activates the first ProjectWindow other than callerWindow in the application's window
        /// list, if any, so that focus stays on a project window. The exact type comparison skips
        /// subclasses.
        /// </summary>
        private static void ActivateFirstDocWindow(Window callerWindow)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(ProjectWindow))
                {
                    if (callerWindow != window)
                    {
                        window.Activate();
                        break;
                    }
                }
            }
        }

        private delegate void SaveChangedCallback();
        /// <summary>
        /// Guards against a second queued prompt. It is set when the prompt is queued and cleared
        /// only when the user cancels or the save fails; after Yes or No the window closes instead.
        /// </summary>
        private bool saveChangedInProgress = false;
        /// <summary>
        /// Defers the prompt with BeginInvoke at ContextIdle, so it is shown after OnClosing has
        /// returned rather than inside it. Close attempts made while a prompt is queued or open are
        /// ignored.
        /// </summary>
        protected void ShowSaveChangedRequest()
        {
            if (this.saveChangedInProgress == true)
                return;

            this.saveChangedInProgress = true;

            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new SaveChangedCallback(this.OnShowSaveChangedRequest));
        }

        /// <summary>
        /// Pushes the focused TextBox text to its binding source before saving. A TextBox binding
        /// updates on focus loss by default, so an edit still in progress would otherwise be
        /// missing from the model.
        /// </summary>
        private void SaveCurrentEditField()
        {
            TextBox textBox = Keyboard.FocusedElement as TextBox;
            if (textBox != null)
            {
                BindingExpression be = textBox.GetBindingExpression(TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateSource();
                }
            }
        }

        protected void OnShowSaveChangedRequest()
        {
            string cap = AppInfo.GetProductName();

            MessageBoxResult result;

            // The prompt offers Yes, No and Cancel, with Yes as the default.
            result = MessageBox.Show(TouchDesigner.Properties.Resources.str_Anderungen_speichern + "?", cap, 
                                     MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
            // A successful save (Yes) and No fall through to mark the project saved and close the
            // window. That way OnClosing no longer cancels. Cancel, or a save that is cancelled or
            // fails, resets the flag and keeps the window open.
            if (result == MessageBoxResult.Yes)
            {
                // For a project that was never saved, SaveDocument(false) still opens the file
                // dialog. Choosing Yes and then cancelling that dialog therefore keeps the window
                // open.
                if (!this.SaveDocument(false))
                {
                    this.saveChangedInProgress = false;
                    return;
                }
            }
            else if (result == MessageBoxResult.No)
            {
                // Do nothing
            }
            else if (result == MessageBoxResult.Cancel)
            {
                this.saveChangedInProgress = false;
                return;
            }

            ProjectViewModel vm = this.DataContext as ProjectViewModel;
            if (vm != null)
            {
                vm.IsProjectSaved = true;
            }

            // The document is closed first. Close then runs OnClosing again, which passes the
            // saved check unless the document still reports changes.
            this.CloseDocument();
            this.Close();
        }

        /// <summary>
        /// New and Open are always enabled.
        /// </summary>
        private void OnNewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// A null path makes OpenNewProjectWindowOrLoadDocument create an empty project, in this
        /// window if it has no document yet, otherwise in a new window.
        /// </summary>
        private void OnNewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.OpenNewProjectWindowOrLoadDocument(null);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }

        private void OnOpenCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnOpenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.OpenDocument();
        }

        private void OnSaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// The focused edit field is committed first, so pending text is included in the save.
        /// </summary>
        private void OnSaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.SaveCurrentEditField();
            this.SaveDocument(false);
        }

        /// <summary>
        /// Save As is enabled only once the document has a file path; for a project that was never
        /// saved, Save already asks for a path.
        /// </summary>
        private void OnSaveAsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (String.IsNullOrEmpty((this.DataContext as ProjectViewModel)?.Document?.DocumentFilePath) == false)
                e.CanExecute = true;
        }
        private void OnSaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.SaveCurrentEditField();
            this.SaveDocument(true);
        }
        private void OnUndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Without a view model the null-conditional yields null, and the comparison with true
            // turns that into false.
            e.CanExecute = (this.DataContext as ProjectViewModel)?.CanUndo == true;
        }
        private void OnUndoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            (this.DataContext as ProjectViewModel)?.Undo();
        }

        private void OnRedoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same null handling as undo: no view model means Redo is disabled.
            e.CanExecute = (this.DataContext as ProjectViewModel)?.CanRedo == true;
        }
        private void OnRedoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            (this.DataContext as ProjectViewModel)?.Redo();
        }

        private void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowApplicationInfo();
        }

        /// <summary>
        /// Close is disabled while the view model is Busy, for example during the Save As copy.
        /// </summary>
        private void OnCloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ProjectViewModel prjVM = this.DataContext as ProjectViewModel;
            if (prjVM != null)
            {
                if (prjVM.Busy == true)
                {
                    e.CanExecute = false;
                    return;
                }
            }
            e.CanExecute = true;
        }
        /// <summary>
        /// With unsaved changes, the prompt is queued and this method returns; the prompt later
        /// closes the window itself. Otherwise Close runs OnClosing, which still checks the
        /// document's change state.
        /// </summary>
        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ProjectViewModel prjVM = this.DataContext as ProjectViewModel;
            if (prjVM != null)
            {
                if (prjVM.IsProjectSaved == false)
                {
                    this.ShowSaveChangedRequest();
                    return;
                }
            }
            this.Close();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // PrjVm is assigned before InitializeComponent in both constructors, so it is already
            // available here.
            this.PrjVm.ShowHideCompileView(false); // suppress show compile instantly !!!
        }

        /// <summary>
        /// Restores the saved window bounds once the window handle exists, before the window is
        /// first shown. Any exception while reading the settings leaves the default bounds and
        /// column widths.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            try
            {
                double top = Properties.Settings.Default.MainWndTop;
                double left = Properties.Settings.Default.MainWndLeft;
                double width = Properties.Settings.Default.MainWndWidth;
                double height = Properties.Settings.Default.MainWndHeight;
                bool maximized = Properties.Settings.Default.MainWndMaximized;

                // A maximized state wins. Otherwise the bounds are used only if they are positive,
                // no larger than the virtual screen, and overlap it by at least 100 units
                // horizontally and 75 vertically. Example: on a screen 1920 wide starting at 0,
                // left 1850 with width 400 fails, because 1850 + 100 = 1950 is not below 1920.
                if (maximized)
                {
                    this.WindowState = WindowState.Maximized;
                }
                else if ((width > 0) && (height > 0) &&
                       (left + width - 100) > SystemParameters.VirtualScreenLeft &&
                       (top + height - 75) > SystemParameters.VirtualScreenTop &&
                       (left + 100) < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth &&
                       (top + 75) < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight &&
                       width <= SystemParameters.VirtualScreenWidth &&
                       height <= SystemParameters.VirtualScreenHeight)
                {
                    this.Top = top;
                    this.Left = left;
                    this.Height = height;
                    this.Width = width;
                }

                // The two column widths are restored even when the saved bounds were rejected
                // above.
                this.Column0.Width = Properties.Settings.Default.MainWndSplitter1Position;
                this.Column1.Width = Properties.Settings.Default.MainWndSplitter2Position;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// When the window is maximized, RestoreBounds supplies the normal-state bounds, so a later
        /// unmaximize has a usable size; the maximized flag is stored separately. The values are
        /// written to disk by Settings.Default.Save in OnClosing.
        /// </summary>
        private void SaveWindowLayoutSettings()
        {
            if (WindowState == WindowState.Maximized)
            {
                Properties.Settings.Default.MainWndTop = this.RestoreBounds.Top;
                Properties.Settings.Default.MainWndLeft = this.RestoreBounds.Left;
                Properties.Settings.Default.MainWndHeight = this.RestoreBounds.Height;
                Properties.Settings.Default.MainWndWidth = this.RestoreBounds.Width;
                Properties.Settings.Default.MainWndMaximized = true;
            }
            else
            {
                Properties.Settings.Default.MainWndTop = this.Top;
                Properties.Settings.Default.MainWndLeft = this.Left;
                Properties.Settings.Default.MainWndWidth = this.Width;
                Properties.Settings.Default.MainWndHeight = this.Height;
                Properties.Settings.Default.MainWndMaximized = false;
            }

            Properties.Settings.Default.MainWndSplitter1Position = this.Column0.Width;
            Properties.Settings.Default.MainWndSplitter2Position = this.Column1.Width;
        }
        /// <summary>
        /// Saves the recent files and layout settings on every close attempt, including cancelled
        /// ones. Unsaved changes, or a busy view model, cancel the close. Only the unsaved case
        /// queues the save prompt; a busy close has no effect until the copy finishes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            IDocument doc;
            ProjectViewModel vm;
            bool saveTriggered = false;
            bool busyDetected = false;

            // check for exit app
            MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null)
            {
                mainWindow.SaveRecentFilesToSettings();
            }

            // Save Member var from App instance
            SaveWindowLayoutSettings();
            Properties.Settings.Default.Save();

            // Without a bound document, the window closes with no prompt.
            doc = DocumentFactory.Instance.GetDocument(this, false);
            if (doc != null)
            {
                vm = this.DataContext as ProjectViewModel;
                if (vm != null)
                {
                    // Unsaved means either the document reports changes or the view model was
                    // never marked saved.
                    saveTriggered = doc.IsChanged() || (vm.IsProjectSaved == false); 
                    busyDetected = vm.Busy == true;
                }

                if (saveTriggered == true || busyDetected == true)
                {
                    e.Cancel = true;

                    // Stuff that needs to be asked or done before closing.
                    if (saveTriggered == true)
                    {
                        this.ShowSaveChangedRequest();
                    }

                    return;
                }

                // The document is closed and released only when the window really closes. Then
                // another project window is activated, so focus does not go to the main window.
                doc.CloseDocument();
                DocumentFactory.Instance.ReleaseDocument(this);
                ActivateFirstDocWindow(this);
            }
        }

        /// <summary>
        /// Runs after OnClosing has released this window's binding. Once no documents remain in the
        /// factory, the application's main window is closed as well.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if ((DocumentFactory.Instance.GetDocumentCount() == 0) && (Application.Current.MainWindow != null))
            {
                Application.Current.MainWindow.Close();
            }
        }

        /// <summary>
        /// Special mode state for this window. It starts off, is toggled by Ctrl+Alt+Shift+S and is
        /// copied into the view models.
        /// </summary>
        private bool specialModeChange = false;


        /// <summary>
        /// Rebuilds the Window menu on every activation. Project windows are numbered from 1 in
        /// Application.Windows order. The leading underscore makes the number an access key, so "_2
        /// Window 2" is reached with the 2 key.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {

            windowMenuItem.Items.Clear();

            int i = 0;

            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() != typeof(ProjectWindow))
                    continue;
                i++;
                WindowMenuItem wm_MenuItem = new WindowMenuItem();

                wm_MenuItem.Window = window;
                wm_MenuItem.Header = "_" + i.ToString() + " Window " + i.ToString();
                wm_MenuItem.Click += new RoutedEventHandler(menuItem_Click);
                windowMenuItem.Items.Add(wm_MenuItem);
            }
        }

        #region windows
        /// <summary>
        /// Checks only the clicked language item and stores the first two characters of its Tag as
        /// the language, limited to de or en with de as the fallback. Example: a Tag of en-US
        /// stores en and passes en-US to SwitchLanguage. Afterwards the restart hint is shown.
        /// Exceptions are swallowed.
        /// </summary>
        private void ChangeLanguage_Click(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem item in menuItemLanguages.Items)
            {
                item.IsChecked = false;
            }

            string lang = "de";
            try
            {
                (sender as MenuItem).IsChecked = true;
                string tag = (sender as MenuItem).Tag.ToString();
                if (tag.Length >= 2)
                    lang = tag.Substring(0, 2); // only de oder en used for language settings
                if ((lang.Equals("de") == false) && (lang.Equals("en") == false))
                {
                    lang = "de";
                }

                TouchDesigner.Properties.Settings.Default.Language = lang;

                this.SwitchLanguage(tag);

                ShowApplyChangesRestartHint();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns early when the current culture already has this name. Otherwise it sets the
        /// culture on the current thread, as the default for new threads, and on the generated
        /// Resources class, so later resource lookups use it. A name that CultureInfo does not know
        /// throws CultureNotFoundException.
        /// </summary>
        public void SwitchLanguage(string inFiveCharLang)
        {
            if (CultureInfo.CurrentCulture.Name.Equals(inFiveCharLang))
                return;

            CultureInfo ci = new CultureInfo(inFiveCharLang);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            TouchDesigner.Properties.Resources.Culture = ci;
        }

        /// <summary>
        /// Each item carries the window it was built for in MainWindow_Activated.
        /// </summary>
        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            ((WindowMenuItem)sender).Window.Activate();
        }

        #endregion windows

        #region Commands

        /// <summary>
        /// Handles the command from a view model by the event data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TouchDesigner.Helper.EventData"/> instance containing the event data.</param>
        private void HandleCommand(object sender, EventArgs e)
        {
            // View-model commands arrive as string names in EventData. Events of another type, or
            // with a missing or empty command, are ignored.
            GenericEventArgs<EventData> args = e as GenericEventArgs<EventData>;
            if (args == null)
            {
                return;
            }

            EventData eventData = args.EventData;
            if ((eventData == null) || (string.IsNullOrEmpty(eventData.Command)))
            {
                return;
            }

            string cmd = eventData.Command;
            // Command names not listed here fall through without effect.
            switch ( cmd )
            {
                case "ExportFirmwareFile":
                    {
                        this.RequestExportFirmwareFile();
                    }
                    break;
                case "ExportBuild":
                    {
                        this.RequestBuildExportPath();
                    }
                    break;
                case "EditAutoSaveSettings":
                    {
                        this.EditAutoSaveSettings();
                    }
                    break;
                case "EditSnapGridAndSelectionSettings":
                    {
                        this.EditSnapGridAndSelectionSettings();
                    }
                    break;
                case "EditBuildExportSettings":
                    {
                        this.EditBuildExportSettings();
                    }
                    break;
                case "EditBuildExportPath":
                    {
                        this.EditBuildExportPath();
                    }
                    break;
                case "UISyncAppSettings":
                    {
                        this.UISyncAppSettings();
                    }
                    break;
                case "RequestDeletePage":
                    {
                        this.RequestDeletePage();
                    }
                    break;
            }
        }
        /// <summary>
        /// Shows the auto-save dialog modally over this window, only if the dialog created a view
        /// model of the expected type. Nothing is read back here.
        /// </summary>
        private void EditAutoSaveSettings()
        {
            if (this.PrjVm != null)
            {
                EditAutoSaveSettingsDlg dlg = new EditAutoSaveSettingsDlg();
                dlg.Owner = this;

                if ((dlg.DataContext is EditAutoSaveSettingsViewModel) == false)
                {
                    return;
                }

                dlg.ShowDialog();
            }
        }
        /// <summary>
        /// Same pattern as the auto-save dialog: the dialog is shown modally only when its view
        /// model has the expected type, and nothing is read back.
        /// </summary>
        private void EditSnapGridAndSelectionSettings()
        {
            if (this.PrjVm != null)
            {
                EditSnapGridAndSelectionSettingsDlg dlg = new EditSnapGridAndSelectionSettingsDlg();
                dlg.Owner = this;

                if ((dlg.DataContext is EditSnapGridAndSelectionSettingsViewModel) == false)
                {
                    return;
                }

                dlg.ShowDialog();
            }
        }
        /// <summary>
        /// Does nothing while the project is busy. The dialog's view model receives the project,
        /// the styles path and the stored CompileOnExport flag before Init. After the modal dialog
        /// closes, CompileOnExport is copied back into the settings however the dialog was closed.
        /// </summary>
        private void EditBuildExportSettings()
        {
            if (this.PrjVm != null)
            {
                if (this.PrjVm.Busy == true)
                {
                    return;
                }

                EditBuildExportSettingsDlg dlg = new EditBuildExportSettingsDlg();
                dlg.Owner = this;

                EditBuildExportSettingsViewModel vm = dlg.DataContext as EditBuildExportSettingsViewModel;
                if (vm == null)
                {
                    return;
                }
 
                vm.ModelItem = this.PrjVm.Project;
                vm.StylesPath = this.PrjVm.GetGlobalRelativeResourcesTouchOrientationPath();
                vm.CompileOnExport = TouchDesigner.Properties.Settings.Default.CompileOnExport;
                vm.Init();

                dlg.ShowDialog();
                TouchDesigner.Properties.Settings.Default.CompileOnExport = vm.CompileOnExport;
            }
        }
        private void EditBuildExportPath()
        {
            this.RequestBuildExportPath();
        }
        /// <summary>
        /// Checks the first language item whose Tag starts with the stored language, using de when
        /// none is stored; other items are not unchecked. Returns early when the menu does not
        /// exist yet.
        /// </summary>
        private void UISyncAppSettings()
        {
            if (this.menuItemLanguages == null)
                return;

            string lang = TouchDesigner.Properties.Settings.Default.Language;
            if (String.IsNullOrEmpty(lang))
            {
                lang = "de";
            }
            foreach (MenuItem item in this.menuItemLanguages.Items)
            {
                if (item.Tag.ToString().StartsWith(lang))
                {
                    item.IsChecked = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Lets the user pick a .upd file. The dialog starts in the global firmware folder, or at
        /// the location in Globals.MyComputerUUID when that folder is missing. A chosen path is
        /// stored on the view model as LastFirmwareUpdateFilePath.
        /// </summary>
        private void RequestExportFirmwareFile()
        {
            string initPath, selectedPath = null;

            if (this.PrjVm != null)
            {
                initPath = this.PrjVm.GetGlobalResourcesFirmwarePath();
                if (String.IsNullOrEmpty(initPath) || !Directory.Exists(initPath))
                {
                    initPath = Globals.MyComputerUUID; // for open MyComputer by default
                }

                if (initPath != null)
                {
                    Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                    // Filter files by extension 
                    dlg.Filter = "Firmware Files|*.upd";

                    dlg.RestoreDirectory = true;

                    if (!String.IsNullOrEmpty(initPath))
                    {
                        dlg.InitialDirectory = initPath;
                    }

                    // Display OpenFileDialog by calling ShowDialog method 
                    Nullable<bool> retVal = dlg.ShowDialog();
                    if (retVal == true)
                    {
                        selectedPath = dlg.FileName.ToString();

                        if (selectedPath != null && selectedPath.Equals(Globals.MyComputerUUID) == false)
                        {
                            this.PrjVm.LastFirmwareUpdateFilePath = selectedPath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick an export folder but stores only its drive root, and only when that
        /// drive is removable; otherwise a warning is shown and the previous path stays. The dialog
        /// starts at the root of the last export path, or at the Globals.MyComputerUUID location
        /// when none is set or the path no longer exists.
        /// </summary>
        private void RequestBuildExportPath()
        {
            string initPath = null;
            string startPath = null;
            string selectedPath = null;

            if (this.PrjVm != null)
            {
                initPath = this.PrjVm.LastBuildExportRootPath;
                if (String.IsNullOrEmpty(initPath) || !Directory.Exists(initPath))
                {
                    initPath = Globals.MyComputerUUID; // for open MyComputer by default
                }

                if (initPath != null)
                {
                    string caption = Properties.Resources.str_Pfad_auswahlen + "...";

                    CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                    dlg.Title = caption;
                    dlg.IsFolderPicker = true;
                    dlg.AddToMostRecentlyUsedList = false;
                    dlg.AllowNonFileSystemItems = true;
                    dlg.EnsureFileExists = true;
                    dlg.EnsurePathExists = true;
                    dlg.EnsureReadOnly = false;
                    dlg.EnsureValidNames = true;
                    dlg.Multiselect = false;
                    dlg.ShowPlacesList = true;

                    if (String.IsNullOrEmpty(initPath) || initPath.Equals(Globals.MyComputerUUID))
                    {
                        startPath = Globals.MyComputerUUID;
                    }
                    else
                    {
                        // Example: a last export path of E:\Builds\X gives E:\, so the dialog
                        // opens at the drive rather than the last folder.
                        startPath = Path.GetPathRoot(initPath); // without subfolders
                        if (!Directory.Exists(startPath))
                        {
                            startPath = Path.GetFullPath(".");
                        }
                    }
                   
                    dlg.InitialDirectory = startPath;

                    if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        try
                        {
                            selectedPath = dlg.FileName;
                            if (selectedPath != null && selectedPath.Equals(Globals.MyComputerUUID) == false)
                            {
                                // Example: selecting E:\Builds yields E:\, which is stored only
                                // when DriveInfo reports that drive as removable.
                                startPath = Directory.GetDirectoryRoot(selectedPath); // drive letter only, ignore folder hierarchy
                                DriveInfo drvInfo = new DriveInfo(startPath);
                                if (drvInfo.DriveType != DriveType.Removable)
                                {
                                    caption = Properties.Resources.str_Warnung;
                                    MessageBox.Show(Properties.Resources.str_Der_Export_erlaubt_als_Ziel_nur_USB, caption,
                                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                                }
                                else
                                {
                                    this.PrjVm.LastBuildExportRootPath = startPath;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions from resolving the root or the drive are written to
                            // standard error, and nothing is stored.
                            Console.Error.WriteLine(e.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Has the event handler signature so it can be attached to an event; it hides the compile
        /// view when a project view model exists.
        /// </summary>
        internal void DoHideCustDetail(object sender, EventArgs e)
        {
            if (this.PrjVm != null)
            {
                this.PrjVm.ShowHideCompileView(false);
            }
        }

        #endregion Commands
    }

}
