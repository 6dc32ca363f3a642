/*
 * Drives the control-item editing panel. It holds one sub view model per control type, switches to
 * the one matching the item selected in the project, and offers commands to create, duplicate and
 * delete control items, which it passes to delegates assigned by its owner.
 * ProjectVM_PropertyChanged is the entry point: a page change resets the selection and rebuilds
 * the link-target list, and an item change rebuilds the child-target list and picks the matching
 * sub view model. It also copies and pastes one image-and-text entry between control items: a
 * button click picks the entry index, the copy command remembers it as the source, and the paste
 * commands apply it and then forget it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.Models;
using TouchDesigner.Properties;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// Gets project state only through ProjectVM_PropertyChanged, so that handler must be attached
    /// to the project view model's PropertyChanged for the panel to follow the selection.
    /// </summary>
    class TouchControlItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Signatures of the owner's handlers; this class only invokes them, and the actual
        /// creation, duplication and removal happen inside them.
        /// </summary>
        public delegate void TouchPageControlItemCreateHandler(ControlItemType type);
        public delegate void TouchPageControlItemDeleteHandler(TouchPageControlItem item);
        public delegate void TouchPageControlItemDuplicateHandler(TouchPageControlItem item);

        /// <summary>
        /// currentViewModel is the sub view model shown for the selected item. preselectedViewModel
        /// is the type picked in the creation combo, and picking a real type starts creation.
        /// </summary>
        private ControlItemBaseViewModel currentViewModel;
        private ControlItemBaseViewModel preselectedViewModel;

        /// <summary>
        /// One instance per control type, filled in the constructor. Index 0 is the none entry,
        /// which SetPreCreateNewItemState relies on, and HandleSelectedItemVm finds entries by
        /// exact runtime type.
        /// </summary>
        private List<ControlItemBaseViewModel> subViewModels;

        private PageContainer selectedPage;
        private ItemViewModelBase selectedItemVm;

        private ObservableCollection<PageContainer> observableLinkTargetList;
        private ObservableCollection<TouchPageControlItem> observableChildTargetList;

        private string imageResourcePath;
        private string internalImagePath;

        /// <summary>
        /// Copy/paste state. The action index and item come from the last clicked image-and-text
        /// button, and the source index and item from the last copy; -1 and null mean nothing is
        /// chosen.
        /// </summary>
        private int _selectedImageAndTextInfoActionIndex;
        private TouchPageControlItem _selectedActionItem = null;
        private int _selectedImageAndTextInfoSrcIndex;
        private TouchPageControlItem _selectedSrcItem = null;

        /// <summary>
        /// Placeholder placed first in the child-target list so that a no-child choice exists.
        /// </summary>
        private TouchPageControlNoneItem unusedItem;

        private bool specialModeActive;
        private Visibility specialModeVisibility;

        private Visibility typeSelComboVisibility;
        private Visibility typeInfoVisibility;

        /// <summary>
        /// Set while a real type is preselected so that CreateItem may proceed; CreateItem clears
        /// it again before the create delegate runs.
        /// </summary>
        private bool createNewInitialized;

        /// <summary>
        /// Built lazily by their getters, so the constructor can call
        /// ResetSelectedImageAndTextInfoSrc, which raises their can-execute changes, without
        /// creating them first.
        /// </summary>
        private DelegateCommand<string> cmdCreateItem = null;
        private DelegateCommand<string> cmdDuplicateItem = null;
        private DelegateCommand<string> cmdDeleteItem = null;
        private DelegateCommand<string> cmdCopyImageAndTextFormat = null;
        private DelegateCommand<string> cmdPasteImageAndTextFormatForTarget = null;
        private DelegateCommand<string> cmdPasteImageAndTextFormatForAll = null;

        /// <summary>
        /// Created on first access so that the constructor's Add calls have a list to fill.
        /// </summary>
        public List<ControlItemBaseViewModel> SubViewModels
        {
            get
            {
                if (subViewModels == null)
                {
                    subViewModels = new List<ControlItemBaseViewModel>();
                }
                return subViewModels;
            }
        }
        public ControlItemBaseViewModel PreselectedViewModel
        {
            get { return preselectedViewModel; }
            // Picking any type other than none immediately creates an item of that type through
            // CreateItem. Null or the none entry only clears the creation flag, which is how
            // SetPreCreateNewItemState resets the combo without creating anything.
            set
            {
                SetProperty(ref preselectedViewModel, value);
                if (preselectedViewModel == null || preselectedViewModel.ControlModelType == ControlItemType.ControlItemNone)
                {
                    createNewInitialized = false;
                }
                else
                {
                    createNewInitialized = true;
                    CreateItem();
                }
            }
        }
        public ControlItemBaseViewModel CurrentViewModel
        {
            get { return currentViewModel; }
            set { SetProperty(ref currentViewModel, value); }
        }
        public PageContainer SelectedPage
        {
            get { return selectedPage; }
            // A page change ends any pending creation, re-evaluates every command and drops the
            // copied image-and-text source, so a copied entry never carries over to another page.
            set
            {
                SetProperty(ref selectedPage, value);
                SetPreCreateNewItemState(true);

                CmdCreateItem.RaiseCanExecuteChanged();
                CmdDuplicateItem.RaiseCanExecuteChanged();
                CmdDeleteItem.RaiseCanExecuteChanged();

                ResetSelectedImageAndTextInfoSrc();
                CmdCopyImageAndTextFormat.RaiseCanExecuteChanged();
                CmdPasteImageAndTextFormatForTarget.RaiseCanExecuteChanged();
                CmdPasteImageAndTextFormatForAll.RaiseCanExecuteChanged();
            }
        }
        public ItemViewModelBase SelectedItemVm
        {
            get { return selectedItemVm; }
            // Does the same resets as SelectedPage, and shows the type info area only while an
            // item is selected. Because this setter calls SetPreCreateNewItemState(true),
            // assigning null here collapses the type combo.
            set
            {
                SetProperty(ref selectedItemVm, value);
                SetPreCreateNewItemState(true);

                CmdCreateItem.RaiseCanExecuteChanged();
                CmdDuplicateItem.RaiseCanExecuteChanged();
                CmdDeleteItem.RaiseCanExecuteChanged();

                ResetSelectedImageAndTextInfoSrc();
                CmdCopyImageAndTextFormat.RaiseCanExecuteChanged();
                CmdPasteImageAndTextFormatForTarget.RaiseCanExecuteChanged();
                CmdPasteImageAndTextFormatForAll.RaiseCanExecuteChanged();

                if (value != null)
                {
                    TypeInfoVisibility = Visibility.Visible;
                }
                else
                {
                    TypeInfoVisibility = Visibility.Hidden;
                }
            }
        }
        public TouchPageControlNoneItem UnusedItem
        {
            get { return unusedItem; }
            set { this.unusedItem = value; }
        }
        public bool SpecialModeActive
        {
            get { return specialModeActive; }
            // Visibility follows the flag: Visible when on, Collapsed when off. The constructor
            // sets the flag to false, so the area starts collapsed.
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

        public Visibility SpecialModeVisibility
        {
            get { return specialModeVisibility; }
            set { SetProperty(ref specialModeVisibility, value); }
        }

        /// <summary>
        /// Filled from the project on each page change in ProjectVM_PropertyChanged.
        /// </summary>
        public string ImageResourcePath
        {
            get { return imageResourcePath; }
            set { imageResourcePath = value; }
        }
        /// <summary>
        /// Also filled on page change, and raised by name after a single paste so that bindings
        /// re-read the images.
        /// </summary>
        public string InternalImagePath
        {
            get { return internalImagePath; }
            set { SetProperty(ref internalImagePath, value); }
        }

        /// <summary>
        /// Link targets for the current page, rebuilt by UpdatePageContainerList.
        /// </summary>
        public ObservableCollection<PageContainer> ObservableLinkTargetList
        {
            get { return observableLinkTargetList; }
            set { SetProperty(ref observableLinkTargetList, value); }
        }
        /// <summary>
        /// Candidate child items of the selected control item, rebuilt by
        /// UpdatePageTouchControlItemList.
        /// </summary>
        public ObservableCollection<TouchPageControlItem> ObservableChildTargetList
        {
            get { return observableChildTargetList; }
            set { SetProperty(ref observableChildTargetList, value); }
        }

        public Visibility TypeSelComboVisibility
        {
            get { return typeSelComboVisibility; }
            set { SetProperty(ref typeSelComboVisibility, value); }
        }

        public Visibility TypeInfoVisibility
        {
            get { return typeInfoVisibility; }
            set { SetProperty(ref typeInfoVisibility, value); }
        }
        /// <summary>
        /// The order of the Add calls fixes the order of SubViewModels, with the none entry first.
        /// The panel starts on that entry with the type combo collapsed and the type info hidden.
        /// </summary>
        public TouchControlItemViewModel()
        {
            SubViewModels.Add(new ControlNoneItemViewModel());
            SubViewModels.Add(new PushButtonItemViewModel());
            SubViewModels.Add(new LinkButtonItemViewModel());
            SubViewModels.Add(new LinkMenuItemViewModel());
            SubViewModels.Add(new BitmapValueItemViewModel());
            SubViewModels.Add(new DimButtonItemViewModel());
            SubViewModels.Add(new ValueEditItemViewModel());
            SubViewModels.Add(new SliderItemViewModel());
            SubViewModels.Add(new SliderViewItemViewModel());
            SubViewModels.Add(new BargraphItemViewModel());
            SubViewModels.Add(new ColorButtonItemViewModel());
            SubViewModels.Add(new ColorEditItemViewModel());
            SubViewModels.Add(new SwTimeItemViewModel());

            CurrentViewModel = SubViewModels[0];
            TypeSelComboVisibility = Visibility.Collapsed;
            TypeInfoVisibility = Visibility.Hidden;
            createNewInitialized = false;

            // UnusedItem must exist before any child-target list is built, because that list
            // starts with it.
            UnusedItem = new TouchPageControlNoneItem();
            ResetSelectedImageAndTextInfoSrc();
            SpecialModeActive = false;
        }

        /// <summary>
        /// Forgets both the clicked action target and the copied source, then re-evaluates the
        /// three copy/paste commands, so both pastes stay disabled until the next copy.
        /// </summary>
        private void ResetSelectedImageAndTextInfoSrc()
        {
            _selectedImageAndTextInfoActionIndex = -1;
            _selectedActionItem = null;
            _selectedImageAndTextInfoSrcIndex = -1;
            _selectedSrcItem = null;

            CmdCopyImageAndTextFormat.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForTarget.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForAll.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// All six commands ignore their string parameter; each runs an On method and asks the
        /// matching Can method whether it is enabled.
        /// </summary>
        public DelegateCommand<string> CmdCreateItem
        {
            get
            {
                if (cmdCreateItem == null)
                {
                    cmdCreateItem = new DelegateCommand<string>(
                        p => { this.OnPreCreateItem(); },
                        p => this.CanCreateItem());
                }
                return cmdCreateItem;
            }
        }

        public DelegateCommand<string> CmdDuplicateItem
        {
            get
            {
                if (cmdDuplicateItem == null)
                {
                    cmdDuplicateItem = new DelegateCommand<string>(
                        p => { this.OnDuplicateItem(); },
                        p => this.CanDuplicateItem());
                }
                return cmdDuplicateItem;
            }
        }
        public DelegateCommand<string> CmdDeleteItem
        {
            get
            {
                if (cmdDeleteItem == null)
                {
                    cmdDeleteItem = new DelegateCommand<string>(
                        p => { this.OnDeleteItem(); },
                        p => this.CanDeleteItem());
                }
                return cmdDeleteItem;
            }
        }

        public DelegateCommand<string> CmdCopyImageAndTextFormat
        {
            get
            {
                if (cmdCopyImageAndTextFormat == null)
                {
                    cmdCopyImageAndTextFormat = new DelegateCommand<string>(
                        p => { this.OnCopyImageAndTextFormat(); },
                        p => this.CanCopyImageAndTextFormat());
                }
                return cmdCopyImageAndTextFormat;
            }
        }

        public DelegateCommand<string> CmdPasteImageAndTextFormatForTarget
        {
            get
            {
                if (cmdPasteImageAndTextFormatForTarget == null)
                {
                    cmdPasteImageAndTextFormatForTarget = new DelegateCommand<string>(
                        p => { this.OnPasteImageAndTextFormatForTarget(); },
                        p => this.CanPasteImageAndTextFormatForTarget());
                }
                return cmdPasteImageAndTextFormatForTarget;
            }
        }
        public DelegateCommand<string> CmdPasteImageAndTextFormatForAll
        {
            get
            {
                if (cmdPasteImageAndTextFormatForAll == null)
                {
                    cmdPasteImageAndTextFormatForAll = new DelegateCommand<string>(
                        p => { this.OnPasteImageAndTextFormatForAll(); },
                        p => this.CanPasteImageAndTextFormatForAll());
                }
                return cmdPasteImageAndTextFormatForAll;
            }
        }

        /// <summary>
        /// With clear true it only ends creation mode and hides the type combo. With false it
        /// enters creation mode: it clears the item selection, shows the none sub view model and
        /// resets the preselection to none, which creates nothing. The combo is made visible last
        /// because the SelectedItemVm setter calls this method with true and would collapse it
        /// again.
        /// </summary>
        private void SetPreCreateNewItemState(bool clear)
        {
            if (clear)
            {
                createNewInitialized = false;
                TypeSelComboVisibility = Visibility.Collapsed;
            }
            else
            {
                SelectedItemVm = null;
                CurrentViewModel = SubViewModels[0];
                PreselectedViewModel = SubViewModels[0];
                TypeSelComboVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Assigned by the owner; when a delegate is null, the matching action does nothing.
        /// </summary>
        public TouchPageControlItemCreateHandler ControlItemCreateDelegate;
        public TouchPageControlItemDuplicateHandler ControlItemDuplicateDelegate;
        public TouchPageControlItemDeleteHandler ControlItemDeleteDelegate;

        /// <summary>
        /// Proceeds only after the preselection setter has set createNewInitialized. The flag and
        /// the combo are reset before the delegate call, so the owner's handler already sees
        /// creation mode ended, and the none type never reaches the delegate.
        /// </summary>
        private void CreateItem()
        {
            if (!createNewInitialized)
                return;

            SetPreCreateNewItemState(true);

            ControlItemType controlItemType = ControlItemType.ControlItemNone;
            ControlItemBaseViewModel vm = PreselectedViewModel;
            if (vm == null)
                return;

            controlItemType = vm.ControlModelType;

            if (controlItemType != ControlItemType.ControlItemNone)
            {
                ControlItemCreateDelegate?.Invoke(controlItemType);
            }
        }
        /// <summary>
        /// The create command only opens the type combo; the item itself is created when a type is
        /// picked in it.
        /// </summary>
        private void OnPreCreateItem()
        {
            SetPreCreateNewItemState(false);
        }
        /// <summary>
        /// Requires both a current sub view model and a selected page.
        /// </summary>
        private bool CanCreateItem()
        {
            if (currentViewModel == null)
            {
                return false;
            }
            return SelectedPage != null ? true : false;
        }

        /// <summary>
        /// Hands over the selected model item as a TouchPageControlItem; when run through the
        /// command, CanDuplicateItem has already checked that this cast succeeds.
        /// </summary>
        private void OnDuplicateItem()
        {
            if (SelectedItemVm != null)
            {
                TouchPageControlItem item = SelectedItemVm.ModelItem as TouchPageControlItem;
                this.ControlItemDuplicateDelegate?.Invoke(item);
            }
        }

        /// <summary>
        /// Enabled only with a selected page and a selected item whose model is a
        /// TouchPageControlItem or a subclass of it.
        /// </summary>
        private bool CanDuplicateItem()
        {
            if (SelectedPage == null)
                return false;
            if (SelectedItemVm == null)
                return false;
            if (SelectedItemVm.ModelItem == null)
                return false;

            return (typeof(TouchPageControlItem).IsAssignableFrom(SelectedItemVm.ModelItem.GetType()));
        }

        /// <summary>
        /// Uses the same selection rule and cast as duplication, passing the item to the delete
        /// delegate instead.
        /// </summary>
        private void OnDeleteItem()
        {
            if (SelectedItemVm != null)
            {
                TouchPageControlItem item = SelectedItemVm.ModelItem as TouchPageControlItem;
                ControlItemDeleteDelegate?.Invoke(item);
            }
        }
        private bool CanDeleteItem()
        {
            if (SelectedPage == null)
                return false;
            if (SelectedItemVm == null)
                return false;
            if (SelectedItemVm.ModelItem == null)
                return false;

            return (typeof(TouchPageControlItem).IsAssignableFrom(SelectedItemVm.ModelItem.GetType()));
        }

        /// <summary>
        /// Mouse handler for an image-and-text button. The entry index comes from the button's
        /// name, and the target item comes from the button's DataContext.
        /// </summary>
        public void SetSelectedImageAndTextActionTarget(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string srcImageName = "";
            int tmpIdx = -1;
            int iconIdx = -1;

            // Raised both at the start and again at the end, so command states are refreshed even
            // when an early return leaves the state unchanged.
            CmdCopyImageAndTextFormat.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForTarget.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForAll.RaiseCanExecuteChanged();

            if (SelectedItemVm == null)
                return;

            if (SelectedItemVm.ModelItem == null)
                return;

            if (!(sender is System.Windows.Controls.Button))
                return;

            System.Windows.Controls.Button buttonAsSrc = sender as System.Windows.Controls.Button;
            if (buttonAsSrc == null)
                return;

            srcImageName = buttonAsSrc.Name;
            if (!String.IsNullOrEmpty(buttonAsSrc.Name))
            {
                srcImageName = buttonAsSrc.Name;

                // The index is the text from the first digit of the name to its end. Example: for
                // a button named img12 the first digit is at position 3, so "12" is parsed and the
                // index is 12. A name with no digit, or with letters after its first digit,
                // returns without a change.
                var isDigit = "0123456789".ToCharArray();
                tmpIdx = srcImageName.IndexOfAny(isDigit);
                if (tmpIdx == -1)
                    return;
                srcImageName = srcImageName.Substring(tmpIdx);
                tmpIdx = -1;
                if (!int.TryParse(srcImageName, out iconIdx))
                    return;
            }
            else
            {
                return;
            }
            _selectedImageAndTextInfoActionIndex = iconIdx;

            // A ControlItemBaseViewModel context makes the panel's selected item the target, while
            // a ControlViewModel context supplies its own model item.
            if (buttonAsSrc.DataContext != null)
            {
                ControlItemBaseViewModel itemVm = buttonAsSrc.DataContext as ControlItemBaseViewModel;
                ControlViewModel controlVm = null;
                if (itemVm != null)
                {
                    _selectedActionItem = SelectedItemVm.ModelItem as TouchPageControlItem;
                }
                else
                {
                    controlVm = buttonAsSrc.DataContext as ControlViewModel;
                    if (controlVm != null)
                    {
                        _selectedActionItem = controlVm.ModelItem as TouchPageControlItem;
                    }
                }
            }
            CmdCopyImageAndTextFormat.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForTarget.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForAll.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Turns the clicked target into the paste source only when the index lies inside that
        /// item's ImageAndTextInfoList; an index out of range clears all copy/paste state. Example:
        /// with three entries, index 2 is copied and index 3 resets. Without a clicked target
        /// nothing changes.
        /// </summary>
        private void OnCopyImageAndTextFormat()
        {
            if (_selectedImageAndTextInfoActionIndex > -1 && _selectedActionItem != null)
            {
                if (_selectedImageAndTextInfoActionIndex < _selectedActionItem.ImageAndTextInfoList.Count)
                {
                    _selectedImageAndTextInfoSrcIndex = _selectedImageAndTextInfoActionIndex;
                    _selectedSrcItem = _selectedActionItem;
                }
                else
                {
                    ResetSelectedImageAndTextInfoSrc();
                }
            }
            CmdPasteImageAndTextFormatForTarget.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForAll.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Copy is offered whenever a control item is selected, even before any button is clicked;
        /// in that case OnCopyImageAndTextFormat changes nothing.
        /// </summary>
        private bool CanCopyImageAndTextFormat()
        {
            if (SelectedPage == null)
                return false;
            if (SelectedItemVm == null)
                return false;
            if (SelectedItemVm.ModelItem == null)
                return false;

            return (typeof(TouchPageControlItem).IsAssignableFrom(SelectedItemVm.ModelItem.GetType()));
        }
        /// <summary>
        /// Copies the source entry into the clicked target's entry at the action index, then
        /// announces the change so that views reload the images. Source and target may be the same
        /// item or different items. The state is reset afterwards, so each copy allows one paste.
        /// </summary>
        private void OnPasteImageAndTextFormatForTarget()
        {
            int tmpIdx = -1;
            if (_selectedImageAndTextInfoActionIndex > -1 && _selectedImageAndTextInfoSrcIndex > -1 && _selectedSrcItem != null)
            {
                tmpIdx = _selectedImageAndTextInfoActionIndex;
                if (_selectedActionItem != null)
                {
                    _selectedActionItem.UpdateImageAndTextInfoByIndex(_selectedImageAndTextInfoSrcIndex, _selectedSrcItem, tmpIdx);
                    _selectedActionItem.FireInternalControlTextFilePathesChanged("InternalMerged");
                    var srcPathName = "InternalImagePath";
                    RaisePropertyChanged(srcPathName);
                }
            }
            ResetSelectedImageAndTextInfoSrc();
            CmdPasteImageAndTextFormatForTarget.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForAll.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Requires a copied source in addition to a selected control item; the clicked target
        /// itself is checked only when the paste runs.
        /// </summary>
        private bool CanPasteImageAndTextFormatForTarget()
        {
            if (SelectedPage == null)
                return false;
            if (SelectedItemVm == null)
                return false;
            if (SelectedItemVm.ModelItem == null)
                return false;
            if (_selectedSrcItem == null)
                return false;
            if (_selectedImageAndTextInfoSrcIndex <= -1)
                return false;

            return (typeof(TouchPageControlItem).IsAssignableFrom(SelectedItemVm.ModelItem.GetType()));
        }
        /// <summary>
        /// Applies the copied entry through UpdateImageAndTextInfoAll to the selected item rather
        /// than the clicked target, then resets the copy state as the single paste does.
        /// </summary>
        private void OnPasteImageAndTextFormatForAll()
        {
            if (SelectedItemVm != null && SelectedItemVm.ModelItem != null)
            {
                if (_selectedImageAndTextInfoSrcIndex > -1 && _selectedSrcItem != null)
                {
                    TouchPageControlItem selItem = SelectedItemVm.ModelItem as TouchPageControlItem;
                    if (selItem != null)
                    {
                        selItem.UpdateImageAndTextInfoAll(_selectedImageAndTextInfoSrcIndex, _selectedSrcItem);
                    }
                }
            }
            ResetSelectedImageAndTextInfoSrc();
            CmdPasteImageAndTextFormatForTarget.RaiseCanExecuteChanged();
            CmdPasteImageAndTextFormatForAll.RaiseCanExecuteChanged();
        }
        private bool CanPasteImageAndTextFormatForAll()
        {
            if (SelectedPage == null)
                return false;
            if (SelectedItemVm == null)
                return false;
            if (SelectedItemVm.ModelItem == null)
                return false;
            if (_selectedSrcItem == null)
                return false;
            if (_selectedImageAndTextInfoSrcIndex <= -1)
                return false;

            return (typeof(TouchPageControlItem).IsAssignableFrom(SelectedItemVm.ModelItem.GetType()));
        }

        private void RegisterSelectedImageAndTextInfoSrc(TouchPageControlItem item)
        {
        }

        /// <summary>
        /// Leaves the list untouched when the project or its page list is missing. With no selected
        /// page, or one with an empty name, the list ends up cleared and empty.
        /// </summary>
        protected void UpdatePageContainerList(ProjectViewModel prjVm)
        {
            if (prjVm != null)
            {
                if (prjVm.Project != null)
                {
                    if (prjVm.Project.PageContainerList != null)
                    {
                        List<PageContainer> list = prjVm.Project.PageContainerList;
                        // Clearing the existing collection keeps bound views on the same instance;
                        // only the first call creates the collection, through the property, so
                        // that a change is raised.
                        if (observableLinkTargetList != null)
                        {
                            observableLinkTargetList.Clear();
                        }
                        else
                        {
                            ObservableLinkTargetList = new ObservableCollection<PageContainer>();
                        }

                        if (prjVm.SelectedPage != null)
                        {
                            if (!String.IsNullOrEmpty(prjVm.SelectedPage.Name))
                            {
                                // Seven fixed entries built from PageDynNameId values come first,
                                // followed by every page of the project in list order.
                                PageContainer pcSep = new PageContainer((byte)PageDynNameId.SepItem, "-----");
                                observableLinkTargetList.Add(pcSep);

                                PageContainer pcBlind = new PageContainer((byte)PageDynNameId.BlindPage, "Blind-Page");
                                observableLinkTargetList.Add(pcBlind);

                                PageContainer pcG = new PageContainer((byte)PageDynNameId.Isyglt, "ISYGLT-Bus-Adr");
                                observableLinkTargetList.Add(pcG);

                                PageContainer pc1 = new PageContainer((byte)PageDynNameId.RotateDisplay, Resources.rotateDisplay);
                                observableLinkTargetList.Add(pc1);

                                PageContainer pc2 = new PageContainer((byte)PageDynNameId.ResetUniversal, "Touch RESET");
                                observableLinkTargetList.Add(pc2);

                                PageContainer pc3 = new PageContainer((byte)PageDynNameId.HomePage, "Home-Page");
                                observableLinkTargetList.Add(pc3);

                                PageContainer pc4 = new PageContainer((byte)PageDynNameId.SaveMark, "Save Merkerbank");
                                observableLinkTargetList.Add(pc4);

                                foreach (PageContainer pc in list)
                                {
                                    observableLinkTargetList.Add(pc);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the child targets for item: UnusedItem first, then the page's other items,
        /// skipping item itself by UniqueId. A color button may only pick color edit items,
        /// compared by exact type. Example: on a page with color button A, color edit B and slider
        /// C, the list for A is UnusedItem then B.
        /// </summary>
        protected void UpdatePageTouchControlItemList(ProjectViewModel prjVm, PageContainer page, TouchPageControlItem item)
        {
            if (prjVm != null && page != null)
            {
                if (page.ControlPageItems != null)
                {
                    List<TouchPageControlItem> list = page.ControlPageItems;
                    Type colorPickerType = null;
                    if (item.GetType() == typeof(TouchPageColorButtonItem))
                    {
                        colorPickerType = typeof(TouchPageColorEditItem);
                    }
                    // Uses the same clear-or-create pattern as the link-target list.
                    if (ObservableChildTargetList != null)
                    {
                        ObservableChildTargetList.Clear();
                    }
                    else
                    {
                        ObservableChildTargetList = new ObservableCollection<TouchPageControlItem>();
                    }

                    if (list != null)
                    {
                        ObservableChildTargetList.Add(UnusedItem);

                        foreach (TouchPageControlItem tpci in list)
                        {
                            if (colorPickerType != null)
                            {
                                if (tpci.GetType() != colorPickerType)
                                    continue;
                            }
                            if (tpci.UniqueId == item.UniqueId)
                                continue;
                            ObservableChildTargetList.Add(tpci);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the model item's exact runtime type to a sub view model type, and a null view model
        /// or model maps to the none view model. The previous sub view model is detached first; the
        /// match then becomes CurrentViewModel, and both it and this class take itemVm as their
        /// selection. A model that is not a subclass of TouchPageControlItem, or a type without a
        /// mapping, leaves CurrentViewModel and SelectedItemVm unchanged, though the old sub view
        /// model stays detached.
        /// </summary>
        internal void HandleSelectedItemVm(ItemViewModelBase itemVm)
        {
            TouchPageItem modelItem = null;
            Type itemViewModelType = null;

            if (itemVm != null)
            {
                modelItem = itemVm.ModelItem;
            }
            if (modelItem == null)
            {
                itemViewModelType = typeof(ControlNoneItemViewModel);
            }
            else
            {
                if (modelItem.GetType().IsSubclassOf(typeof(TouchPageControlItem)))
                {
                    if (modelItem.GetType() == typeof(TouchPageLinkButtonItem))
                    {
                        itemViewModelType = typeof(LinkButtonItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageDimButtonItem))
                    {
                        itemViewModelType = typeof(DimButtonItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPagePushButtonItem))
                    {
                        itemViewModelType = typeof(PushButtonItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageValueEditItem))
                    {
                        itemViewModelType = typeof(ValueEditItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageSliderItem))
                    {
                        itemViewModelType = typeof(SliderItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageSliderViewItem))
                    {
                        itemViewModelType = typeof(SliderViewItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageBitmapValueItem))
                    {
                        itemViewModelType = typeof(BitmapValueItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageBargraphItem))
                    {
                        itemViewModelType = typeof(BargraphItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageSwTimeItem))
                    {
                        itemViewModelType = typeof(SwTimeItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageColorButtonItem))
                    {
                        itemViewModelType = typeof(ColorButtonItemViewModel);
                    }
                    else if (modelItem.GetType() == typeof(TouchPageColorEditItem))
                    {
                        itemViewModelType = typeof(ColorEditItemViewModel);
                    }
                    // Checked separately from the chain above; for a link menu item only this
                    // branch matches.
                    if (modelItem.GetType() == typeof(TouchPageLinkMenuItem))
                    {

                        itemViewModelType = typeof(LinkMenuItemViewModel);
                    }
                }
            }
            if (subViewModels.Count > 0)
            {
                if (CurrentViewModel != null)
                {
                    CurrentViewModel.SelectedItemVm = null;
                }
            }
            if (itemViewModelType != null)
            {
                foreach (ControlItemBaseViewModel vm in subViewModels)
                {
                    if (vm.GetType() == itemViewModelType)
                    {
                        CurrentViewModel = vm;
                        CurrentViewModel.SelectedItemVm = itemVm;
                        // Setting SelectedItemVm last ends creation mode and refreshes the
                        // commands and the type info visibility for the new item.
                        SelectedItemVm = itemVm;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Invalidates command requery on every project change before filtering by property. A page
        /// change installs the page, clears the item selection, switches to the none sub view
        /// model, then rebuilds the link targets and image paths. An item change rebuilds the child
        /// targets, only for control items and against the page already stored here, then picks the
        /// matching sub view model.
        /// </summary>
        public void ProjectVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
            if (sender != null)
            {
                if (sender.GetType() == typeof(ProjectViewModel))
                {
                    string pageName = "SelectedPage";
                    string itemName = "SelectedItemVm";

                    ProjectViewModel prjVm = sender as ProjectViewModel;

                    if (e.PropertyName.Equals(pageName))
                    {
                        // SelectedItemVm is cleared here directly and again through
                        // HandleSelectedItemVm(null), which assigns the none sub view model
                        // together with a null selection.
                        SelectedPage = ((ProjectViewModel)sender).SelectedPage;
                        SelectedItemVm = null;
                        HandleSelectedItemVm(null);
                        UpdatePageContainerList(prjVm);

                        ImageResourcePath = prjVm.GetResourcesImagePath();
                        InternalImagePath = prjVm.GetInternalImagePath();
                    }
                    else if (e.PropertyName.Equals(itemName))
                    {
                        ItemViewModelBase selItemVm = prjVm.SelectedItemVm;
                        TouchPageControlItem cItem = null;
                        if (selItemVm != null)
                        {
                            cItem = selItemVm.ModelItem as TouchPageControlItem;
                        }
                        if (cItem != null)
                        {
                            UpdatePageTouchControlItemList(prjVm, SelectedPage, cItem);
                        }
                        HandleSelectedItemVm(selItemVm);
                    }
                }
            }
        }
    }
}
