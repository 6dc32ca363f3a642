/*
 * Supplies a build-export dialog with the style names found under StylesPath and a
 * compile-on-export flag. StylesPath has to be set before Init is called, because the option list
 * is built only there.
 */
using System.Collections.Generic;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels {
  public class EditBuildExportSettingsViewModel : ObservableObject {
    #region Variables

    private Project _modelItem;
    private string _stylesPath;
    private List<string> _styleOptions;
    private bool _compileOnExport;

    #endregion Variables

    #region Properties

    public Project ModelItem { get { return _modelItem; } set { SetProperty(ref _modelItem, value); } }

    public List<string> StyleOptions {
      get { return _styleOptions; }
      set { SetProperty(ref _styleOptions, value); }
    }

    public string StylesPath {
      get { return _stylesPath; }
      set { SetProperty(ref _stylesPath, value); }
    }

    public bool CompileOnExport { get { return _compileOnExport; } set { SetProperty(ref _compileOnExport, value); } }

    #endregion Properties

    #region Methods

    public EditBuildExportSettingsViewModel() {
    }

    public void Init() {
      LoadDefinedStyleNames();
    }

    /// <summary>
    /// The "-----" entry comes first, so the list is never empty, even when StylesPath is null or
    /// empty. Entries from DirectoryHelper.GetDirNames are appended after it. A fresh list instance
    /// is assigned on each call.
    /// </summary>
    private void LoadDefinedStyleNames() {
      var buildStyleList = new List<string>();
      buildStyleList.Add("-----");
      if (!string.IsNullOrEmpty(StylesPath)) {
        DirectoryHelper.GetDirNames(StylesPath, false, false, ref buildStyleList);
      }

      StyleOptions = buildStyleList;
    }

    #endregion Methods
  }
}
