/*
 * Hosts the menu shell of the program: it registers the project window and its document type with
 * the shared document factory, loads the recent-file list, opens a first project window and, given
 * a command-line argument, a file in it. Open, new and recent-file commands are passed to the
 * active project window, or the first one found, which does the loading. The recent-file command
 * is a static, lazily built delegate command whose integer parameter indexes the recent list. The
 * Window menu is rebuilt on every activation, and closing is refused while the factory still holds
 * documents.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO.MemoryMappedFiles;
using TouchDesigner.Helper;
using System.Windows.Media.Effects;

namespace TouchDesigner
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads through to the document factory singleton, so every MainWindow and the factory
        /// share one recent-files handler and list.
        /// </summary>
        public TouchDesigner.RecentFileHistory.RecentFilesMenuHandler RecentFilesMenuHandler
        {
            get
            {
                return DocumentManagement.DocumentFactory.Instance.RecentFilesMenuHandler;
            }
        }

        /// <summary>
        /// Static, so it is built once per process by the first read of GoCommand and stays bound
        /// to that instance's OnGoCommand and CanGoCommand.
        /// </summary>
        static ICommand goCommand;

        public ICommand GoCommand
        {
            get
            {
                if (goCommand == null)
                {
                    goCommand = new ViewModelCore.DelegateCommand<object>(this.OnGoCommand, this.CanGoCommand);
                }
                return goCommand;
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            // Runs first so the factory knows which document type belongs to ProjectWindow before
            // the first project window below is created.
            RegisterWindowDocTypes();

            RecentFilesMenuHandler.MaxListEntries = 10;

            //0. load list of the recently used files from the user settings
            if (!RecentFilesMenuHandler.InitialLoaded)
            {
                // The handler is shared, so the loaded flag keeps a second MainWindow from reading
                // the settings again; GoCommand is passed along for the entries it creates.
                RecentFilesMenuHandler.LoadRecentFilesFromSettings(GoCommand);
            }

            string swPath;
            string[] args = Environment.GetCommandLineArgs();

            CreateProjectWindow();
            

            Title = AppInfo.GetProductName();
            // GetCommandLineArgs puts the program path at index 0, so only the second element is
            // taken as a document to open; further arguments are ignored.
            swPath = args[0];

            
            if (args.Length > 1)
            {
                swPath = args[1];
                OpenShellFile(swPath);
            }

            
        }

        private void OpenShellFile(string filePath)
        {
            // Null and empty paths, such as the result of a cancelled file dialog, do nothing.
            if(filePath == null || string.IsNullOrEmpty(filePath))
            {
                return;
            }
            //// open the doc by command line args also
            if (!string.IsNullOrEmpty(filePath))
            {
                // With no project window open, the path is dropped.
                Windows.ProjectWindow wnd = GetActivateFirstDocWindow();
                if (wnd != null)
                {
                    wnd.OpenDocument(filePath);
                }
            }
        }

        public void AddRecentFile(string filePath)
        {
            RecentFilesMenuHandler.AddRecentFile(filePath, GoCommand);
        }

        public void SaveRecentFilesToSettings()
        {
            RecentFilesMenuHandler.SaveRecentFilesToSettings();
        }

        public void RemoveRecentFile(string filePath)
        {
            RecentFilesMenuHandler.RemoveFileEntry(filePath);
        }

        internal void CreateProjectWindow()
        {
            Windows.ProjectWindow wnd = new Windows.ProjectWindow();
            wnd.Top = 100;
            wnd.Left = 400;
            wnd.Show();
        }

        /// <summary>
        /// Returns the chosen full path, or null when the user cancels or closes the dialog, since
        /// only a true ShowDialog result is taken.
        /// </summary>
        string OpenFileDialog(string startPath, bool save)
        {
            string retStr = null;
            Microsoft.Win32.OpenFileDialog dlg = null;
            Microsoft.Win32.SaveFileDialog sdlg = null;
            Microsoft.Win32.FileDialog fileDlg = null;

            if (save)
                fileDlg = sdlg = new Microsoft.Win32.SaveFileDialog();
            else
                fileDlg = dlg = new Microsoft.Win32.OpenFileDialog();

            // Only one of dlg and sdlg is non-null; fileDlg refers to the same object and is used
            // below for the shared show and read steps.
            if (dlg != null)
            {
                // Set filter for file extension and default file extension
                dlg.DefaultExt = "*" + ViewModels.Globals.DocumentFileExt;
                // Both branches filter on the document extension from Globals, so only files
                // ending in that extension are listed.
                dlg.Filter = string.Format("TouchDesigner Files|*{0}", ViewModels.Globals.DocumentFileExt);
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(startPath);
            }
            else if (sdlg != null)
            {
                sdlg.DefaultExt = "*" + ViewModels.Globals.DocumentFileExt;
                sdlg.Filter = string.Format("TouchDesigner Files|*{0}", ViewModels.Globals.DocumentFileExt);
                // Unlike the open branch, the save dialog is pre-filled with the file name part of
                // startPath.
                sdlg.FileName = System.IO.Path.GetFileName(startPath);
                sdlg.InitialDirectory = System.IO.Path.GetDirectoryName(startPath);
            }

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = fileDlg.ShowDialog();

            // Get the selected file name
            if (result == true)
            {
                retStr = fileDlg.FileName.ToString();
            }
            return retStr;
        }

        private void RegisterWindowDocTypes()
        {
            System.Type docTypes = null;

            docTypes = typeof(TouchDesigner.TouchDocuments.TouchProjectDocument);

            // Registers the pairing of ProjectWindow with TouchProjectDocument in the shared
            // factory, once per MainWindow constructed.
            TouchDesigner.DocumentManagement.DocumentFactory.Instance.RegisterDocumentType(typeof(TouchDesigner.Windows.ProjectWindow), docTypes);
        }

        private void OpenDocument()
        { // Configure open file dialog box 
            string startPath = null;
            string getFilePath = null;

            // Falls back to the current directory when no project root path is set.
            startPath = TouchDesigner.TouchDocuments.TouchProjectDocument.GetProjectRootPath();
            if(string.IsNullOrEmpty(startPath))
            {
                startPath = ".";
            }
            getFilePath = OpenFileDialog(startPath, false);
            // The first project window loads the file, or opens a new window for it.
            OpenShellFile(getFilePath);
        }

        /// <summary>
        /// Builds a project window with its own view model and a new or loaded document. It then
        /// wires the child panels' view models to the project view model through PropertyChanged
        /// events and delegates, so create, delete, copy and paste requests from the panels run in
        /// the project view model.
        /// </summary>
        private void OpenNewProjectWindow(string filePath)
        {
            // create a new viewmodel
            ViewModels.ProjectViewModel projectVM = new ViewModels.ProjectViewModel();

            // create a new window and register the viewmodel with it
            Windows.ProjectWindow wnd =  new Windows.ProjectWindow(projectVM);

            // create a new doc
            TouchDesigner.TouchDocuments.TouchProjectDocument doc = TouchDesigner.DocumentManagement.DocumentFactory.Instance.GetDocument(wnd, true) as TouchDesigner.TouchDocuments.TouchProjectDocument;

            if (string.IsNullOrEmpty (filePath))
            {
                doc.OnNewDocument(null, false);
            }
            else
            {
                doc.OnOpenDocument(filePath, false);
            }

            // register the doc with the viewmodel
            projectVM.Document = doc;

            // The window is shown before its child views are looked up by name; each lookup
            // searches the window's logical tree and yields null when no element has that name.
            wnd.Show();

            this.ApplyTemplate();

            // Each panel's view model is taken from its view's DataContext; a missing view, or a
            // DataContext of another type, leaves that view model null and its wiring below is
            // skipped.
            Views.TouchPageCollectionView pageCollView = LogicalTreeHelper.FindLogicalNode(wnd, "UCTouchPageCollectionView") as Views.TouchPageCollectionView;

            ViewModels.TouchPageCollectionViewModel touchPageCollectionVM = null;
            if(pageCollView != null)
            {
                touchPageCollectionVM = pageCollView.DataContext as ViewModels.TouchPageCollectionViewModel;
            }


            Views.TouchPageView touchPageVM = LogicalTreeHelper.FindLogicalNode(wnd, "UCTouchPageView") as Views.TouchPageView;
            ViewModels.TouchPageViewModel touchPageViewVM = null;
            if (touchPageVM != null)
            {
                touchPageViewVM = touchPageVM.DataContext as ViewModels.TouchPageViewModel;
            }



            Views.TouchStaticItemView touchStaticItemVM = LogicalTreeHelper.FindLogicalNode(wnd, "UCTouchStaticItemView") as Views.TouchStaticItemView;
            ViewModels.TouchStaticItemViewModel touchStaticItemViewmVM = null;
            if (touchStaticItemVM != null)
            {
                touchStaticItemViewmVM = touchStaticItemVM.DataContext as ViewModels.TouchStaticItemViewModel;
            }

            Views.TouchControlItemView touchControlItemVM = LogicalTreeHelper.FindLogicalNode(wnd, "UCTouchControlItemView") as Views.TouchControlItemView;
            ViewModels.TouchControlItemViewModel touchControlItemViewmVM = null;
            if (touchControlItemVM != null)
            {
                touchControlItemViewmVM = touchControlItemVM.DataContext as ViewModels.TouchControlItemViewModel;
            }

            Views.TouchLayoutView touchLayoutVM = LogicalTreeHelper.FindLogicalNode(wnd, "UCTouchLayoutView") as Views.TouchLayoutView;
            ViewModels.TouchLayoutViewModel touchLayoutViewmVM = null;
            if (touchLayoutVM != null)
            {
                touchLayoutViewmVM = touchLayoutVM.DataContext as ViewModels.TouchLayoutViewModel;
            }

            if (projectVM != null)
            {
                // register a command for property changed
                if (touchLayoutViewmVM != null)
                {
                    // Events run both ways here: the layout view model hears project changes, and
                    // the project view model hears layout changes.
                    projectVM.PropertyChanged += new PropertyChangedEventHandler(touchLayoutViewmVM.ProjectVM_PropertyChanged);
                    touchLayoutViewmVM.PropertyChanged += new PropertyChangedEventHandler(projectVM.TouchLayoutVM_PropertyChanged);
                    // The layout's copy, paste, delete and cursor-position requests are forwarded
                    // as delegates to the project view model's methods.
                    touchLayoutViewmVM.TouchItemCopyDelegate = new ViewModels.TouchLayoutViewModel.TouchLayoutItemCopyHandler(projectVM.CreateTouchPageItems);
                    touchLayoutViewmVM.TouchItemPasteDelegate = new ViewModels.TouchLayoutViewModel.TouchLayoutItemPasteHandler(projectVM.PasteTouchPageItems);
                    touchLayoutViewmVM.StaticItemDeleteDelegate = new ViewModels.TouchLayoutViewModel.TouchLayoutStaticItemDeleteHandler(projectVM.DeleteTouchPageStaticItem);
                    touchLayoutViewmVM.ControlItemDeleteDelegate = new ViewModels.TouchLayoutViewModel.TouchLayoutControlItemDeleteHandler(projectVM.DeleteTouchPageControlItem);
                    touchLayoutViewmVM.TouchPageItemsDeleteDelegate = new ViewModels.TouchLayoutViewModel.TouchLayoutTouchPageItemsDeleteHandler(projectVM.DeleteTouchPageControlItems);
                    touchLayoutViewmVM.UpdateCursorPosDelegate = new ViewModels.TouchLayoutViewModel.UpdateCursorPosHandler(projectVM.UpdateLayoutViewCursorPos);
                }

                if (touchPageCollectionVM != null)
                {
                    projectVM.PropertyChanged += new PropertyChangedEventHandler(touchPageCollectionVM.ProjectVM_PropertyChanged);
                    touchPageCollectionVM.PageCreateDelegate = new ViewModels.TouchPageCollectionViewModel.TouchPageCreateHandler(projectVM.CreateTouchPage);
                    touchPageCollectionVM.PageDeleteDelegate = new ViewModels.TouchPageCollectionViewModel.TouchPageDeleteHandler(projectVM.DeleteTouchPage);
                    touchPageCollectionVM.Document = doc;
                }

                if (touchPageViewVM != null)
                {
                    projectVM.PropertyChanged += new PropertyChangedEventHandler(touchPageViewVM.ProjectVM_PropertyChanged);
                }

                if (touchStaticItemViewmVM != null)
                {
                    projectVM.PropertyChanged += new PropertyChangedEventHandler(touchStaticItemViewmVM.ProjectVM_PropertyChanged);
                    touchStaticItemViewmVM.StaticItemCreateDelegate = new ViewModels.TouchStaticItemViewModel.TouchPageStaticItemCreateHandler(projectVM.CreateTouchPageStaticItem);
                    // The static and control item panels share the project view model's delete
                    // methods with the layout panel, so a delete from either panel takes the same
                    // path.
                    touchStaticItemViewmVM.StaticItemDeleteDelegate = new ViewModels.TouchStaticItemViewModel.TouchPageStaticItemDeleteHandler(projectVM.DeleteTouchPageStaticItem);
                }
                if (touchControlItemViewmVM != null)
                {
                    projectVM.PropertyChanged += new PropertyChangedEventHandler(touchControlItemViewmVM.ProjectVM_PropertyChanged);
                    touchControlItemViewmVM.ControlItemCreateDelegate = new ViewModels.TouchControlItemViewModel.TouchPageControlItemCreateHandler(projectVM.CreateTouchPageControlItem);
                    touchControlItemViewmVM.ControlItemDuplicateDelegate = new ViewModels.TouchControlItemViewModel.TouchPageControlItemDuplicateHandler(projectVM.DuplicateTouchPageControlItem);
                    touchControlItemViewmVM.ControlItemDeleteDelegate = new ViewModels.TouchControlItemViewModel.TouchPageControlItemDeleteHandler(projectVM.DeleteTouchPageControlItem);
                }
            }
        }

        private void ActivateFirstDocWindow()
        {
            // Compares exact runtime types, so a class derived from ProjectWindow is not matched;
            // the first match in Application.Current.Windows order is activated.
            foreach (Window wnd in Application.Current.Windows)
            {
                if (wnd.GetType() == typeof(Windows.ProjectWindow))
                {
                    wnd.Activate();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the active project window if there is one, otherwise the first project window in
        /// collection order, or null when none exists; e.g. with P1 and an active P2 it returns P2,
        /// and with neither active it returns P1. It does not activate the window it returns.
        /// </summary>
        private Windows.ProjectWindow GetActivateFirstDocWindow()
        {
            Windows.ProjectWindow retWnd = null;
            foreach (Window wnd in Application.Current.Windows)
            {
                if (wnd.GetType() == typeof(Windows.ProjectWindow))
                {
                    if (wnd.IsActive)
                    {
                        retWnd = wnd as Windows.ProjectWindow;
                        break;
                    }
                    if(retWnd == null)
                    {
                        retWnd = wnd as Windows.ProjectWindow;
                    }
                }
            }
            return retWnd;
        }

        private void OnGoCommand(object obj)
        {
            int dataIndex = -1;
            string filePath = null;

            // The parameter is expected to be a boxed int index into the recent-file entries; any
            // other type leaves filePath null.
            if (obj.GetType() == typeof(int))
            {
                dataIndex = ((int)obj);
                // An index outside the entry list throws inside the try and is swallowed, so the
                // command then does nothing; e.g. index 5 with three entries opens no file.
                try
                {
                    filePath = RecentFilesMenuHandler.RecentFiles.Entries[dataIndex].FilePath;
                }
                catch(Exception)
                {

                }
            }

            if (!string.IsNullOrEmpty(filePath))
            {
                Windows.ProjectWindow wnd = GetActivateFirstDocWindow();
                if (wnd != null)
                {
                    wnd.OpenDocument(filePath);
                }
            }
        }

        /// <summary>
        /// Always true, so this command never disables the recent-file menu entries.
        /// </summary>
        private bool CanGoCommand(object obj)
        {
            return true;
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // The menu is rebuilt from scratch on each activation, so windows closed since the
            // last one drop out, and numbering follows the current collection order.
            windowMenuItem.Items.Clear();
            int i = 0;
            foreach (Window wnd in Application.Current.Windows)
            {
                if (wnd.GetType() == typeof(Windows.ProjectWindow))
                {
                    i++;
                    WindowMenuItem itemMenu = new WindowMenuItem();
                    itemMenu.Window = wnd;
                    // Numbering starts at 1, and the leading underscore marks an access key; e.g.
                    // the second project window gets the header "_2 Window 2" and is reached with
                    // the 2 key.
                    itemMenu.Header = "_" + i.ToString() + " Window " + i.ToString();
                    itemMenu.Click += new RoutedEventHandler(menuItem_Click);
                    windowMenuItem.Items.Add(itemMenu);
                }
            }
        }

        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            WindowMenuItem itemMenu = sender as WindowMenuItem;
            itemMenu.Window.Activate();
        }

        private void OnNewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnNewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The first project window creates the document, as its own File > New does.
            Windows.ProjectWindow wnd = GetActivateFirstDocWindow();
            if (wnd != null)
            {
                wnd.OpenNewProjectWindowOrLoadDocument(null);
            }
        }

        private void OnOpenCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;

        }

        private void OnOpenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // open a new project window and load the selected file
            OpenDocument();
        }

        private void OnCloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // While the factory holds any document, the close is cancelled and a project window is
            // brought forward instead, so the main window closes only after all documents are
            // gone.
            if (DocumentManagement.DocumentFactory.Instance.GetDocumentCount() > 0)
            {
                e.Cancel = true;
                ActivateFirstDocWindow();
            }
            // Called after Cancel is set, so Closing event handlers see the cancelled state.
            base.OnClosing(e);
        }
    }

    /// <summary>
    /// Menu item that carries the window it brings forward; it is built in MainWindow_Activated and
    /// read in menuItem_Click.
    /// </summary>
    public class WindowMenuItem : MenuItem
    {
        public Window Window;
    }
}
