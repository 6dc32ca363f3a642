/*
 * Keeps a list of the project's page containers for a list box and offers create, delete, copy and
 * paste commands for it. Assigning Document takes the project from it and raises a "Reload"
 * change, and the object's own handler turns that into a refill of the list. The page operations
 * themselves happen elsewhere: create, copy and paste call delegates that a host assigns, and
 * delete is sent as a "DeletePage" event through CommandHandler. ProjectVM_PropertyChanged has to
 * be subscribed to a ProjectViewModel's changes to keep the list, the load flags and the selection
 * in step.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TouchDesigner.DocumentManagement;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.Properties;
using TouchDesigner.TouchDocuments;
using TouchDesigner.ViewModelCore;
using TouchDesigner.Views;

namespace TouchDesigner.ViewModels
{
  /// <summary>
  /// Enthält ein paar Steuerkommandos und die Datenstruktur zur Anzeige in einer ListBox
  /// der verschiedenen Pages einer Anwendung (Touch-GUI).
  /// Desweiteren bewerkstelitgt der ViewModel die Kommunikation mit dem Projekt, hier konkret
  /// zwischen der ListBox und der Datenstruktur Page/Screen im Projekt.
  /// </summary>
  public class TouchPageCollectionViewModel : ViewModelBase
  {
    public delegate void TouchPageCreateHandler();
    public delegate void TouchPageDeleteHandler(PageContainer page);
    /// <summary>
    /// CopySelectedPagesForPaste always passes false for the bool; what it means is up to the
    /// assigned handler.
    /// </summary>
    public delegate void TouchPageCopyHandler(PageContainer[] pages, bool direcCopy);
    public delegate void TouchPagePasteHandler();

    /// <summary>
    /// Once created, this same collection is cleared and refilled on each update rather than
    /// replaced, so bindings to it keep the same object.
    /// </summary>
    private ObservableCollection<PageContainer> observablePageCntList;
    private bool isLoaded;
    /// <summary>
    /// CanCreatePage returns this value, so pages can only be created while it is true.
    /// </summary>
    private bool isProjectPersistent;
    private PageContainer selectedPage;
    private TouchProjectDocument document;
    /// <summary>
    /// Only replaced when a non-null document is assigned; assigning a null Document keeps the
    /// previous project.
    /// </summary>
    protected Project project;

    /// <summary>
    /// Receives delete requests whose EventData is named "DeletePage" and carries the selected page
    /// as its only payload object.
    /// </summary>
    public event EventHandler<GenericEventArgs<EventData>> CommandHandler;

    /// <summary>
    /// These delegates stay null unless a host assigns them; the calls use ?., so an unassigned
    /// delegate makes its command do nothing.
    /// </summary>
    public TouchPageCreateHandler PageCreateDelegate;
    public TouchPageDeleteHandler PageDeleteDelegate;
    public TouchPageCopyHandler PageCopyDelegate;
    public TouchPagePasteHandler PagePasteDelegate;

    public TouchProjectDocument Document
    {
      get { return document; }
      // The setter goes through UpdateDocument and raises no PropertyChanged for Document itself.
      set { UpdateDocument(value); }
    }

    public ObservableCollection<PageContainer> ObservablePageCntList
    {
      get { return observablePageCntList; }
      set { SetProperty(ref observablePageCntList, value); }
    }

    public PageContainer SelectedPage
    {
      get { return selectedPage; }
      set
      {
        SetProperty(ref selectedPage, value);
        // All four commands are re-queried on a selection change, including create and paste,
        // whose predicates do not read the selection.
        CmdCreatePage.RaiseCanExecuteChanged();
        CmdDeletePage.RaiseCanExecuteChanged();
        CmdCopyPage.RaiseCanExecuteChanged();
        CmdPastePage.RaiseCanExecuteChanged();
      }
    }

    public TouchPageCollectionViewModel() : base()
    {
      this.PropertyChanged += Self_PropertyChanged;
    }

    /// <summary>
    /// Each command is built lazily on first access and then cached; neither the action nor the
    /// predicate uses the command parameter.
    /// </summary>
    private DelegateCommand<string> cmdCreatePage;
    public DelegateCommand<string> CmdCreatePage
    {
      get
      {
        if (cmdCreatePage == null)
        {
          cmdCreatePage = new DelegateCommand<string>((p) =>
          {
            CreatePage();
          },
          (p) =>
          {
            return CanCreatePage();
          });
        }
        return cmdCreatePage;
      }
    }

    private DelegateCommand<PageContainer> cmdDeletePage;
    public DelegateCommand<PageContainer> CmdDeletePage
    {
      get
      {
        if (cmdDeletePage == null)
        {
          cmdDeletePage = new DelegateCommand<PageContainer>((p) =>
          {
            DeletePage();
          },
          (p) =>
          {
            return CanDeletePage();
          });
        }
        return cmdDeletePage;
      }
    }

    private DelegateCommand<PageContainer> cmdCopyPage;
    public DelegateCommand<PageContainer> CmdCopyPage
    {
      get
      {
        if (cmdCopyPage == null)
        {
          cmdCopyPage = new DelegateCommand<PageContainer>((p) =>
          {
            CopySelectedPagesForPaste();
          },
          (p) =>
          {
            return CanCopySelectedPagesForPaste();
          });
        }
        return cmdCopyPage;
      }

    }

    private DelegateCommand<PageContainer> cmdPastePage;
    public DelegateCommand<PageContainer> CmdPastePage
    {
      get
      {
        if (cmdPastePage == null)
        {
          cmdPastePage = new DelegateCommand<PageContainer>((p) =>
          {
            PastePage();
          },
          (p) =>
          {
            return CanPastePage();
          });
        }
        return cmdPastePage;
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
      // CreatePage's availability depends on this flag, so its command is re-queried here.
      set { SetProperty(ref isProjectPersistent, value); CmdCreatePage.RaiseCanExecuteChanged(); }
    }

    private void CreatePage()
    {
      PageCreateDelegate?.Invoke();
    }

    private bool CanCreatePage()
    {
      return IsProjectPersistent;
    }

    /// <summary>
    /// Unlike the command path, this overload calls PageDeleteDelegate directly and skips
    /// CommandHandler; a null item is ignored.
    /// </summary>
    internal void DeletePage(PageContainer item)
    {
      if (item != null)
        PageDeleteDelegate?.Invoke(item);
    }

    /// <summary>
    /// Deletes the current selection by raising CommandHandler, not by calling PageDeleteDelegate.
    /// </summary>
    private void DeletePage()
    {
      PageContainer item = SelectedPage;
      if (item == null)
        return;
      GenericEventArgs<EventData> args = new GenericEventArgs<EventData>
                                        (new EventData("DeletePage", new object[] { item }));
      CommandHandler(this, args);
    }

    private bool CanDeletePage()
    {
      if (SelectedPage != null)
        return true;
      return false;
    }

    internal void CopySelectedPagesForPaste()
    {
      if (SelectedPage != null)
      {
        PageContainer item = SelectedPage;
        // The single selected page is wrapped in a one-element array; paste is re-queried
        // afterwards because the copy may have filled the paste store.
        PageCopyDelegate?.Invoke(new PageContainer[] { item }, false);
        CmdPastePage.RaiseCanExecuteChanged();
      }
    }

    internal bool CanCopySelectedPagesForPaste()
    {
      if (SelectedPage != null)
        return true;
      return false;
    }

    private void PastePage()
    {
      PagePasteDelegate?.Invoke();
    }

    /// <summary>
    /// Paste availability depends only on the shared copy/paste store holding PageContainer data,
    /// not on the selection.
    /// </summary>
    private bool CanPastePage()
    {
      if (DocumentFactory.Instance.CopyPasteStore.IsPasteData(typeof(PageContainer)))
        return true;
      return false;
    }

    #region private auxiliary methods

    /// <summary>
    /// "Reload" is not a real property name; it only signals Self_PropertyChanged to refill the
    /// list. With a null value the old project remains, so Reload is still raised if one was loaded
    /// before.
    /// </summary>
    private void UpdateDocument(TouchProjectDocument value)
    {
      document = value;
      if (document != null)
        project = document.Project;
      if (project != null)
      {
        RaisePropertyChanged("Reload");
      }
    }
    #endregion


    /// <summary>
    /// With no project or a null page list, the method returns and the shown entries stay as they
    /// were; otherwise the project's pages are copied in their list order.
    /// </summary>
    protected void UpdatePageContainerList()
    {
      if (project == null || project.PageContainerList == null)
        return;
      var newPageContainerList = project.PageContainerList;

      ObservableCollection<PageContainer> newObservablePageCntList;
      if (observablePageCntList != null)
      {
        observablePageCntList.Clear();
        newObservablePageCntList = observablePageCntList;
      }
      else
      {
        newObservablePageCntList = new ObservableCollection<PageContainer>();
        this.ObservablePageCntList = newObservablePageCntList;
      }

      foreach (PageContainer pageCnt in newPageContainerList)
      {
        newObservablePageCntList.Add(pageCnt);
      }
    }

    /// <summary>
    /// Event Argument des übergebenen ViewModels beachten.
    /// </summary>
    /// <param name="sender">Enthält das geänderte ViewModel</param>
    /// <param name="e">Enthält den PropertyChanged Event mit dem Namen des geänderten Attributs</param>
    internal void ProjectVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // The type is compared exactly, so senders of a type derived from ProjectViewModel are
      // ignored.
      if (sender.GetType() == typeof(ProjectViewModel))
      {
        ProjectViewModel vm = sender as ProjectViewModel;

        string propName = e.PropertyName;
        if (propName.Equals("LayoutViewCursorPosition")) // do not handle this PropertyChanged event here
          return;

        if (propName.Equals("PageContainerList"))
        {
          UpdatePageContainerList();
          return;
        }

        // These two events only ever set the local flag to true; the project view model's value is
        // not read.
        if (propName.Equals("IsLoaded"))
        {
          this.IsLoaded = true;
          return;
        }

        if (propName.Equals("IsProjectPersistent"))
        {
          this.IsProjectPersistent = true;
          return;
        }

        // Copies the project's selection; the SelectedPage setter then re-queries all commands.
        if (propName.Equals("SelectedPage") && vm != null)
        {
          this.SelectedPage = vm.SelectedPage;
        }
      }
    }

    /// <summary>
    /// Darf nicht gelöscht werden, wird verwendet
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only "Reload" refills the list, but every property change of this object re-queries the
      // delete command.
      if (sender == this && e.PropertyName.Equals("Reload"))
      {
        UpdatePageContainerList();
      }
      CmdDeletePage.RaiseCanExecuteChanged();
    }
  }
}
