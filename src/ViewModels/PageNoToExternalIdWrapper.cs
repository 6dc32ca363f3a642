/*
 * Binds one entry of a shared page-number array. Id is the index, and PageNo reads and writes
 * pageNoArray[Id] directly, so edits change the caller's array.
 */
using System;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels {
  public class PageNoToExternalIdWrapper : ViewModelBase {
    #region Variables

    private uint id;
    private int[] pageNoArray;

    #endregion Variables

    #region Properties

    public uint Id { get { return id; } set { SetProperty(ref id, value); } }
    public int PageNo { get { return pageNoArray[id]; } set { SetProperty(ref pageNoArray[id], value); } }

    public string TextLabel {
      // The label uses Id + 1, so index 0 is shown as 1.
      get { return String.Format("Ax.4 / 3 / 2 / 1 = {0}", id + 1); }
    }

    #endregion Properties

    #region Methods

    public PageNoToExternalIdWrapper(uint id, int[] pageNoArray) {
      Id = id;
      this.pageNoArray = pageNoArray;
    }

    #endregion Methods
  }
}
