/*
 * Holds the editing state for the page that is currently selected: its background image path, a
 * list of link targets, inactivity timeout choices and the special-mode visibility.
 * ProjectVM_PropertyChanged drives it from a ProjectViewModel. A "SelectedPage" change rebuilds
 * the link target list and sets SelectedPage, which loads the page's background file name into
 * UserBkImageFilePath. When UserBkImageFilePath later changes to a path with a directory,
 * Self_PropertyChanged copies that file into the project's resource folder and stores just the
 * file name on the page. The initialSelItemLoad flag keeps page loading from being treated as an
 * edit, and nothing is copied before a resources path has come from the project view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using TouchDesigner.DocumentManagement;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.Properties;
using TouchDesigner.TouchDocuments;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels
{
  /// <summary>
  /// Enthält ein paar Steuerkommandos und die Datenstruktur zur Anzeige in einer ListBox
  /// der verschiedenen Pages einer Anwendung (Touch-GUI).
  /// Desweiteren bewerkstelitgt der ViewModel die Kommunikation mit dem Projekt, hier konkret
  /// zwischen der ListBox und der Datenstruktur Page/Screen im Projekt.
  /// </summary>
  public class TouchPageViewModel : ViewModelBase
  {

    private PageContainer selectedPage;

    private string userBkImageFilePath;
    public string UserBkImageFilePath
    {
      get { return userBkImageFilePath; }
      set { SetProperty(ref userBkImageFilePath, value); }
    }

    /// <summary>
    /// Refreshed from the project view model on each forwarded change; while null or empty,
    /// Self_PropertyChanged does nothing, and it is the fallback for LastExternalBgImagePath.
    /// </summary>
    private string resourcesBgImagePath;


    private string lastExternalBgImagePath;
    public string LastExternalBgImagePath
    {
      get
      {
        // The getter rereads the application setting on every call and overwrites the field; an
        // empty setting falls back to the resources path.
        lastExternalBgImagePath = Settings.Default.LastExternalBgImagePath;
        if (String.IsNullOrEmpty(lastExternalBgImagePath))
          lastExternalBgImagePath = resourcesBgImagePath;
        return lastExternalBgImagePath;
      }
      set
      {
        SetProperty(ref lastExternalBgImagePath, value);
        // Empty values stay in the field but are not written to the setting, so this setter never
        // clears the stored path.
        if (!string.IsNullOrEmpty(lastExternalBgImagePath))
          Settings.Default.LastExternalBgImagePath = lastExternalBgImagePath;
      }
    }


    public PageContainer SelectedPage
    {
      get { return selectedPage; }
      // LoadVMVars runs after the assignment, so it reads the new page.
      set { SetProperty(ref selectedPage, value); LoadVMVars(); }
    }

    private PageBgOptions pageBgOptionsDummy;
    public PageBgOptions PageBgOptionsDummy // für das Combobox und den / die Edit Controls
    {
      get
      {
        return pageBgOptionsDummy;
      }
    }

    private ObservableCollection<PageContainer> observableLinkTargetList;
    public ObservableCollection<PageContainer> ObservableLinkTargetList
    {
      get { return observableLinkTargetList; }
      set { SetProperty(ref observableLinkTargetList, value); }
    }

    /// <summary>
    /// True only while LoadVMVars runs; Self_PropertyChanged ignores changes during that time, so
    /// loading a page's file name never triggers a copy.
    /// </summary>
    private bool initialSelItemLoad = false;

    private Dictionary<int, string> pageInactivityTimeoutOptions;
    public Dictionary<int, string> PageInactivityTimeoutOptions
    {
      get { return pageInactivityTimeoutOptions; }
      set { SetProperty(ref pageInactivityTimeoutOptions, value); }
    }

    private bool specialModeActive;
    public bool SpecialModeActive
    {
      get { return specialModeActive; }
      set
      {
        SetProperty(ref specialModeActive, value);
        if (specialModeActive)
        {
          SpecialModeVisibility = Visibility.Visible;
        }
        else
        {
          SpecialModeVisibility = Visibility.Collapsed;
        }
      }
    }

    /// <summary>
    /// Follows SpecialModeActive: Visible when true, Collapsed when false.
    /// </summary>
    private Visibility specialModeVisibility;

    public Visibility SpecialModeVisibility
    {
      get { return specialModeVisibility; }
      set { SetProperty(ref specialModeVisibility, value); }
    }



    /// <summary>
    /// Compared against the property names forwarded by the project view model.
    /// </summary>
    private static String propertyNameSelPage = "SelectedPage";
    private static String propertyNameBkImageFilePath = "BkImageFile";


    public TouchPageViewModel() : base()
    {
      this.PropertyChanged += Self_PropertyChanged;

      InitPageInactivityTimeoutOptions();

      // The setter body runs whatever SetProperty decides, so this moves SpecialModeVisibility
      // from the enum default Visible to Collapsed.
      SpecialModeActive = false;
    }


    public void Init()
    {

    }


    /// <summary>
    /// A null page clears the path; the flag around the assignment stops Self_PropertyChanged from
    /// copying anything.
    /// </summary>
    internal void LoadVMVars()
    {
      initialSelItemLoad = true;

      if (this.SelectedPage != null)
      {
        UserBkImageFilePath = this.SelectedPage.BkImageFile;
      }
      else
      {
        UserBkImageFilePath = null;
      }

      initialSelItemLoad = false;
    }


    /// <summary>
    /// Keys are timeouts in seconds and values are display labels, e.g. 600 shows as "10m" and 7200
    /// as "2h", while 0 is labelled "inaktiv"; a duplicate key would make Add throw.
    /// </summary>
    internal void InitPageInactivityTimeoutOptions()
    {
      Dictionary<int, string> dict = new Dictionary<int, string>();
      dict.Add(0, "inaktiv");
      dict.Add(3, "3s");
      dict.Add(4, "4s");
      dict.Add(5, "5s");
      dict.Add(7, "7s");
      dict.Add(10, "10s");
      dict.Add(15, "15s");
      dict.Add(20, "20s");
      dict.Add(25, "25s");
      dict.Add(30, "30s");
      dict.Add(40, "40s");
      dict.Add(50, "50s");
      dict.Add(60, "1m");
      dict.Add(120, "2m");
      dict.Add(180, "3m");
      dict.Add(240, "4m");
      dict.Add(300, "5m");
      dict.Add(10 * 60, "10m");
      dict.Add(20 * 60, "20m");
      dict.Add(30 * 60, "30m");
      dict.Add(40 * 60, "40m");
      dict.Add(50 * 60, "50m");
      dict.Add(3600, "1h");
      dict.Add(2 * 3600, "2h");
      dict.Add(3 * 3600, "3h");
      dict.Add(4 * 3600, "4h");
      dict.Add(5 * 3600, "5h");
      dict.Add(6 * 3600, "6h");
      dict.Add(7 * 3600, "7h");
      dict.Add(8 * 3600, "8h");
      this.PageInactivityTimeoutOptions = dict;
    }

    /// <summary>
    /// Returns without change when the project or its page list is null; otherwise the list is
    /// cleared or created, and it is filled only when the selected page has a name.
    /// </summary>
    protected void UpdatePageContainerList(ProjectViewModel prjVm)
    {
      if (prjVm.Project == null || prjVm.Project.PageContainerList == null)
        return;
      var newPageContainerList = prjVm.Project.PageContainerList;

      if (observableLinkTargetList != null)
      {
        observableLinkTargetList.Clear();
      }
      else
      {
        // Assigning through the property sets the field before the Add calls below use it.
        this.ObservableLinkTargetList = new ObservableCollection<PageContainer>();
      }

      if (prjVm.SelectedPage != null && !String.IsNullOrEmpty(prjVm.SelectedPage.Name))
      {
        // die Default-Seiten hinzufügen

        PageContainer page;

        // Fixed entries with fixed ids and labels come first; they are new objects on every
        // rebuild.
        page = new PageContainer(255, "-----");
        observableLinkTargetList.Add(page);
        page = new PageContainer(241, "Blind-Page");
        observableLinkTargetList.Add(page);
        page = new PageContainer(247, "ISYGLT-Bus-Adr");
        observableLinkTargetList.Add(page);
        page = new PageContainer(248, Resources.rotateDisplay);
        observableLinkTargetList.Add(page);
        page = new PageContainer(253, "Touch RESET");
        observableLinkTargetList.Add(page);
        page = new PageContainer(252, "Home-Page");
        observableLinkTargetList.Add(page);
        page = new PageContainer(233, "Save Merkerbank");
        observableLinkTargetList.Add(page);

        foreach (PageContainer pageCnt in newPageContainerList)
        {
          if (!String.IsNullOrEmpty(pageCnt.Name))
          {
            // Pages are excluded by name with a case-sensitive comparison: a selected "Main" drops
            // every page named "Main" but keeps "main"; unnamed pages are always skipped.
            if (!(prjVm.SelectedPage.Name.Equals(pageCnt.Name)))
            {
              observableLinkTargetList.Add(pageCnt);
            }
          }
        }

      }
    }

    /// <summary>
    /// Event Argument des übergebenen ViewModels beachten.
    /// </summary>
    /// <param name="sender">Enthält das geänderte ViewModel</param>
    /// <param name="e">Enthält den PropertyChanged Event mit dem Namen des geänderten Attributs</param>
    public void ProjectVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (sender == null || sender.GetType() != typeof(ProjectViewModel))
        return;

      ProjectViewModel projectVM = sender as ProjectViewModel;
      // The resources path is refreshed on every event, before the property name is checked.
      resourcesBgImagePath = projectVM.GetResourcesBgImagePath();

      if (e.PropertyName.Equals(propertyNameSelPage))
      {
        // The link list is built from the project's selection, and then assigning SelectedPage
        // loads that page's background path.
        UpdatePageContainerList(projectVM);
        this.SelectedPage = projectVM.SelectedPage;
        return;
      }

      if (e.PropertyName.Equals(propertyNameBkImageFilePath))
      {
        // Reads from the page last received here, not from the project view model.
        UserBkImageFilePath = this.SelectedPage.BkImageFile;
        return;
      }

    }


    /// <summary>
    /// Darf nicht gelöscht werden, wird verwendet
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void Self_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Any edit is ignored until a resources path is known.
      if (sender != this || String.IsNullOrEmpty(resourcesBgImagePath))
        return;

      if (this.initialSelItemLoad)
        return;

      string propertyName = e.PropertyName;

      if (propertyName.Equals(nameof(UserBkImageFilePath)))
      {
        if (this.SelectedPage != null)
        {
          string imageFile;
          string newExternalUrlForBgImage = this.UserBkImageFilePath;
          if (!String.IsNullOrEmpty(newExternalUrlForBgImage))
          {
            // For "C:\img\bg.png" the file name is "bg.png" and the directory "C:\img"; a bare
            // "bg.png" has an empty directory, so the page is left unchanged.
            imageFile = Path.GetFileName(newExternalUrlForBgImage);
            if (!String.IsNullOrEmpty(Path.GetDirectoryName(newExternalUrlForBgImage)))
            {
              // copy the new bkImage File to the project folder
              if (!String.IsNullOrEmpty(AppHelper.CopyExternalImageFileToProject(newExternalUrlForBgImage, resourcesBgImagePath)))
              {

                // Hiermit die zusammengebaute imageFile propagieren ins Page-Objekt (und damit zum ViewModel zurück)
                this.SelectedPage.BkImageFile = imageFile;
                // und um auch die Textbox zu aktualisieren
                this.UserBkImageFilePath = this.SelectedPage.BkImageFile;
              }
            }
          }
        }
        return;
      }
    }



    /// <summary>
    /// Empty handler; typed input is not filtered here.
    /// </summary>
    public void PreviewTextInput(object sender, TextCompositionEventArgs e)
    {

    }

    /// <summary>
    /// True when the text contains only digits, dots and minus signs, e.g. "-1.5" gives true and
    /// "12a" false; an empty string gives true because nothing matches.
    /// </summary>
    private static bool NumberValidationTextBox(string text)
    {
      Regex regex = new Regex("[^0-9.-]+");
      return !regex.IsMatch(text);
    }

  }
}
