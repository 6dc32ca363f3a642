/*
 * Acts as the WPF view model for the touch-page layout canvas. It mirrors the selected page of a
 * ProjectViewModel into one ObservableCollection per static item kind and per control kind, plus
 * the background brush, z-order, visibility and snap-grid state that the view binds to. Data comes
 * in through ProjectVM_PropertyChanged, which swaps the watched page and reloads everything, and
 * through TouchPage_PropertyChanged, which reloads only the collection or background named in the
 * page's change notification. Mouse clicks arrive in OnCanvasSelect, which uses
 * UpdateUIBorderSelection to keep either a single selection (SelectedItemVm/SelectedItemMain) or a
 * multi-selection list with a cached bounding rectangle; drag offsets and arrow-key moves are
 * clamped against that rectangle. Copy, paste and delete run as lazily built commands that pass
 * the real work to delegate fields the owner assigns, and their enabled state is refreshed
 * whenever a selection property changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.DocumentManagement;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.Properties;
using TouchDesigner.Validation;
using TouchDesigner.ViewModelCore;

namespace TouchDesigner.ViewModels
{
    /// <summary>
    /// Setters here that call SetProperty leave change notification to the base class. Setters that
    /// only assign the field raise nothing from this class.
    /// </summary>
    internal class TouchLayoutViewModel : ViewModelCore.ViewModelBase
    {
        /// <summary>
        /// Holds the sender of the last ProjectVM_PropertyChanged call. It stays null until that
        /// first call, and while it is null, color-button view models are built without the default
        /// palette list.
        /// </summary>
        private ProjectViewModel _prjVm = null;

        /// <summary>
        /// Set to 1 by the constructor and not changed anywhere else in this class.
        /// </summary>
        int borderThickness;

        /// <summary>
        /// These are the group highlight brushes for the static layer and the control layer, and
        /// null means no group highlight. UpdateUIBorderSelection creates them from the selection
        /// color setting, and ClearSelectedTypeGroupBorder resets both.
        /// </summary>
        System.Windows.Media.Brush staticItemBorderBrush;
        System.Windows.Media.Brush controlItemBorderBrush;

        /// <summary>
        /// This is rebuilt by UpdateBkBrush as an ImageBrush or SolidColorBrush. It is set to null
        /// when there is no selected page.
        /// </summary>
        private System.Windows.Media.Brush bkBrush = null;

        // Page management
        private PageContainer selectedPage = null;

        /// <summary>
        /// This is the single selected item's model. The page-switch path and LastCreatedItem
        /// handling write it directly, and the selection paths keep it paired with _selectedItemVm.
        /// </summary>
        private TouchPageItem _selectedItemMain = null;

        /// <summary>
        /// This is the single selected item's view model. OnCanvasSelect clears it after a Ctrl or
        /// Shift click, so it and the multi-selection list are normally not both in use.
        /// </summary>
        private ItemViewModelBase _selectedItemVm = null;

        /// <summary>
        /// This list stays null until AddMultiSelection creates it, and ClearMultiSelection sets it
        /// back to null. Several Can* checks treat "not null" as "something selected", so the list
        /// is nulled rather than left empty.
        /// </summary>
        private List<ItemViewModelBase> _selectedItemVmList = null;

        /// <summary>
        /// Holds the union of the selected models' rectangles in canvas coordinates.
        /// AddMultiSelection grows it one item at a time, ClaimMultiSelectionBoundingRect rebuilds
        /// it, and move code shifts it before moving the items.
        /// </summary>
        private Rect _multiSelectionBoundingRect = new Rect();

        /// <summary>
        /// There is one collection per static item kind, each cleared and refilled by
        /// LoadStaticCollection for its own kind only.
        /// </summary>
        private ObservableCollection<TextItemStaticViewModel> observableTextItemList = null;
        private ObservableCollection<LineItemStaticViewModel> observableLineItemList = null;
        private ObservableCollection<BorderItemStaticViewModel> observableBorderItemList = null;
        private ObservableCollection<ImageItemStaticViewModel> observableImageItemList = null;

        /// <summary>
        /// Link, dim and push buttons all use ButtonControlViewModel, but each sits in its own
        /// collection. This lets a reload of one control kind clear only its own list.
        /// </summary>
        private ObservableCollection<ButtonControlViewModel> observableLinkButtonItemList = null;
        private ObservableCollection<ButtonControlViewModel> observableDimButtonItemList = null;
        private ObservableCollection<ButtonControlViewModel> observablePushButtonItemList = null;

        /// <summary>
        /// The slider and slider-view lists share the element type. The slider list is filled with
        /// SliderControlViewModel instances, which must therefore derive from
        /// SliderViewControlViewModel.
        /// </summary>
        private ObservableCollection<ValueEditControlViewModel> observableValueEditItemList = null;
        private ObservableCollection<SliderViewControlViewModel> observableSliderItemList = null;
        private ObservableCollection<SliderViewControlViewModel> observableSliderViewItemList = null;
        private ObservableCollection<BitmapValueControlViewModel> observableBitmapValueItemList = null;
        private ObservableCollection<BargraphControlViewModel> observableBargraphItemList = null;

        /// <summary>
        /// Time-switch controls also use the plain ButtonControlViewModel.
        /// </summary>
        private ObservableCollection<ButtonControlViewModel> observableSwTimeItemList = null;

        private ObservableCollection<ColorButtonControlViewModel> observableColorButtonItemList = null;
        private ObservableCollection<ColorEditControlViewModel> observableColorEditItemList = null;

        private ObservableCollection<LinkMenuControlViewModel> observableLinkMenuItemList = null;

        /// <summary>
        /// Both paths are refreshed from the project view model on every named project change
        /// notification. UpdateBkBrush reads bkImagePath, and the item view model constructors
        /// receive internalImagePath.
        /// </summary>
        private string bkImagePath = null;
        private string internalImagePath = null;

        /// <summary>
        /// Mirrors the project's selected tab. Its setter also decides which item group counts as
        /// last selected.
        /// </summary>
        private ActivePage activePage;

        /// <summary>
        /// This square size is what all position clamping and item view models use, not touchSize.
        /// ProjectVM_PropertyChanged sets its side to the larger touch dimension.
        /// </summary>
        private Size fullViewContainerSize;

        private Size touchSize;

        private Visibility alignContextMenuVisibility = Visibility.Collapsed;

        /// <summary>
        /// The bool flag and its Visibility twin are kept in step by the ShowSnapGrid setter. The
        /// same pattern holds for showHideControls and controlsVisibility.
        /// </summary>
        private bool showSnapGrid = false;
        private Visibility snapGridVisibility = Visibility.Collapsed;

        private bool showHideControls = true;
        private Visibility controlsVisibility = Visibility.Collapsed;
        /// <summary>
        /// Controls start at z-index 10, above the constructor's static layer indices of 1 to 4.
        /// This keeps controls drawn over static items.
        /// </summary>
        private int controlBaseZIndex = 10;

        private Visibility staticImageVisibility = Visibility.Visible;
        private Visibility staticLineVisibility = Visibility.Visible;
        private Visibility staticBorderVisibility = Visibility.Visible;
        private Visibility staticTextVisibility = Visibility.Visible;

        /// <summary>
        /// Each static layer shares one z-index for all its items. LoadPageStaticItems recomputes
        /// these from the page's draw order.
        /// </summary>
        private int staticImageZIndex;
        private int staticLineZIndex;
        private int staticBorderZIndex;
        private int staticTextZIndex;

        /// <summary>
        /// These names are compared against PropertyChangedEventArgs.PropertyName in
        /// ProjectVM_PropertyChanged to pick the reaction.
        /// </summary>
        private string propertyTouchSize = "TouchSize";
        private string propertyNameSelPage = "SelectedPage";
        private string propertyNameLastCreatedItem = "LastCreatedItem";
        private string propertyNameSelTabIndex = "SelectedTabIndex";

        /// <summary>
        /// Page property names that trigger a background rebuild in TouchPage_PropertyChanged.
        /// </summary>
        private const string propertyNameBkImageFilePath = "BkImageFile";
        private const string propertyNamePageBgImageScaleMode = "PageBgImageScaleMode";

        // Last selected group of touch page items (static items or controls)
        private LastSelectedItemType lastSelectedTouchItemGroupType = LastSelectedItemType.SelectedItemGroupNone;

        // Used for toggle selection colors in same order as last one
        private bool lastSelectedTouchItemGroupTypeActive = false;

        /// <summary>
        /// Each command is created on first access of its property and then reused, so
        /// RaiseCanExecuteChanged always reaches the instance the view is bound to.
        /// </summary>
        private DelegateCommand<string> cmdCopyItem = null;
        private DelegateCommand<string> cmdPasteItem = null;
        private DelegateCommand<TouchPageItem> cmdDeleteItem = null;
        private DelegateCommand<string> cmdToggleViewCollapseItem = null;
        private DelegateCommand<string> cmdAlignSelectedItemsLeft = null;

        /// <summary>
        /// Raised with a null EventArgs after control collections load and on every canvas click,
        /// so the view can take keyboard focus.
        /// </summary>
        public event EventHandler RequestFocus;

        #region Public Properties

        public PageContainer SelectedPage
        {
            get
            {
                return selectedPage;
            }

            set
            {
                // Stores the page only. Subscribing to the page's PropertyChanged and loading its
                // items happen in ProjectVM_PropertyChanged.
                this.SetProperty<PageContainer>(ref selectedPage, value, "SelectedPage");
            }
        }

        public ItemViewModelBase SelectedItemVm
        {
            get
            {
                return _selectedItemVm;
            }

            set
            {
                // After storing the value, the four commands are told to re-query CanExecute, so
                // toolbar buttons follow the new selection at once.
                this.SetProperty<ItemViewModelBase>(ref _selectedItemVm, value, "SelectedItemVm");

                // Update Copy & Paste buttons state
                this.CmdCopySelectedItemsForPaste.RaiseCanExecuteChanged();
                this.CmdPaste.RaiseCanExecuteChanged();
                this.CmdDeleteItem.RaiseCanExecuteChanged();
                this.CmdToggleViewCollapseItem.RaiseCanExecuteChanged();
            }
        }

        internal TouchPageItem SelectedItemMain
        {
            get
            {
                return _selectedItemMain;
            }

            set
            {
                // This refreshes only copy, paste and delete, not the collapse toggle. The
                // collapse command reads SelectedItemVm only.
                this.SetProperty<TouchPageItem>(ref _selectedItemMain, value, "SelectedItemMain");

                // Update Copy & Paste buttons state
                this.CmdCopySelectedItemsForPaste.RaiseCanExecuteChanged();
                this.CmdPaste.RaiseCanExecuteChanged();
                this.CmdDeleteItem.RaiseCanExecuteChanged();
            }
        }

        public List<ItemViewModelBase> SelectedItemVmList
        {
            get
            {
                return _selectedItemVmList;
            }
            set
            {
                // Assigning null here, as ClearMultiSelection does, makes CanCopy and CanDelete
                // report false again for an empty multi-selection.
                this.SetProperty<List<ItemViewModelBase>>(ref _selectedItemVmList, value, "SelectedItemVmList");

                // Update Copy & Paste buttons state
                this.CmdCopySelectedItemsForPaste.RaiseCanExecuteChanged();
                this.CmdPaste.RaiseCanExecuteChanged();
                this.CmdDeleteItem.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Rect is a struct, so the getter returns a copy. Code that adjusts X, Y, Width or Height
        /// writes to _multiSelectionBoundingRect directly, because changing a member of the
        /// property's return value would not compile.
        /// </summary>
        public Rect MultiSelectionBoundingRect
        {
            get
            {
                return _multiSelectionBoundingRect;
            }
            set
            {
                // A plain assignment with no change notification, because the rectangle is only
                // used for internal clamping.
                this._multiSelectionBoundingRect = value;
            }
        }

        public int BorderThickness
        {
            get
            {
                return borderThickness;
            }

            set
            {
                this.SetProperty<int>(ref borderThickness, value, "BorderThickness");
            }
        }

        public System.Windows.Media.Brush StaticItemBorderBrush
        {
            get
            {
                return staticItemBorderBrush;
            }

            set
            {
                this.SetProperty<System.Windows.Media.Brush>(ref staticItemBorderBrush, value, "StaticItemBorderBrush");
            }
        }

        public System.Windows.Media.Brush ControlItemBorderBrush
        {
            get
            {
                return controlItemBorderBrush;
            }

            set
            {
                this.SetProperty<System.Windows.Media.Brush>(ref controlItemBorderBrush, value, "ControlItemBorderBrush");
            }
        }

        public Size FullViewContainerSize
        {
            get
            {
                return fullViewContainerSize;
            }

            set
            {
                // Clamping and newly created item view models take this size. Items already loaded
                // keep the size they were constructed with.
                this.SetProperty<Size>(ref fullViewContainerSize, value, "FullViewContainerSize");
            }
        }

        public Size TouchSize
        {
            get
            {
                return touchSize;
            }

            set
            {
                // Set as a copy of the project's touch size. FullViewContainerSize is derived from
                // the same values in the same handler.
                this.SetProperty<Size>(ref touchSize, value, "TouchSize");
            }
        }

        public Visibility AlignContextMenuVisibility
        {
            get
            {
                return alignContextMenuVisibility;
            }

            set
            {
                this.SetProperty<Visibility>(ref alignContextMenuVisibility, value, "AlignContextMenuVisibility");
                // Shown from the second item of a multi-selection on, when aligning becomes possible.
                this.CmdAlignSelectedItemsLeft.RaiseCanExecuteChanged();
            }
        }

        public bool ShowSnapGrid
        {
            get
            {
                return showSnapGrid;
            }

            set
            {
                // The bool is stored first, and then SnapGridVisibility is set to Visible or
                // Collapsed, so bindings to either property update.
                this.SetProperty<bool>(ref showSnapGrid, value, "ShowSnapGrid");
                if (showSnapGrid == true)
                {
                    this.SnapGridVisibility = Visibility.Visible;
                }
                else
                {
                    this.SnapGridVisibility = Visibility.Collapsed;
                }
            }
        }

        public Visibility SnapGridVisibility
        {
            get
            {
                return snapGridVisibility;
            }

            set
            {
                this.SetProperty<Visibility>(ref snapGridVisibility, value, "SnapGridVisibility");
            }
        }

        public String SnapGridColorName
        {
            get
            {
                // Settings that are null or empty fall back to the named color "Darkgray". Any
                // other string is passed through unchanged for the view to parse.
                String colorName = null;
                colorName = Settings.Default.SnapGridColorName;
                if (String.IsNullOrEmpty(colorName))
                {
                    colorName = "Darkgray";
                }

                return colorName;
            }
        }

        /// <summary>
        /// Distance of the snap grid's dots in pixels, as the settings hold it.
        /// </summary>
        public int SnapGridSpacing
        {
            get { return Settings.Default.SnapGridSpacing; }
        }

        public Visibility StaticImageVisibility
        {
            get
            {
                return staticImageVisibility;
            }

            set
            {
                this.SetProperty<Visibility>(ref staticImageVisibility, value, "StaticImageVisibility");
            }
        }

        public Visibility StaticLineVisibility
        {
            get
            {
                return staticLineVisibility;
            }

            set
            {
                this.SetProperty<Visibility>(ref staticLineVisibility, value, "StaticLineVisibility");
            }
        }

        public Visibility StaticBorderVisibility
        {
            get
            {
                return staticBorderVisibility;
            }

            set
            {
                this.SetProperty<Visibility>(ref staticBorderVisibility, value, "StaticBorderVisibility");
            }
        }

        public Visibility StaticTextVisibility
        {
            get
            {
                return staticTextVisibility;
            }

            set
            {
                this.SetProperty<Visibility>(ref staticTextVisibility, value, "StaticTextVisibility");
            }
        }

        public int StaticImageZIndex
        {
            get
            {
                return staticImageZIndex;
            }

            set
            {
                this.SetProperty<int>(ref staticImageZIndex, value, "StaticImageZIndex");
            }
        }

        public int StaticLineZIndex
        {
            get
            {
                return staticLineZIndex;
            }

            set
            {
                this.SetProperty<int>(ref staticLineZIndex, value, "StaticLineZIndex");
            }
        }

        public int StaticBorderZIndex
        {
            get
            {
                return staticBorderZIndex;
            }

            set
            {
                this.SetProperty<int>(ref staticBorderZIndex, value, "StaticBorderZIndex");
            }
        }

        public int StaticTextZIndex
        {
            get
            {
                return staticTextZIndex;
            }

            set
            {
                this.SetProperty<int>(ref staticTextZIndex, value, "StaticTextZIndex");
            }
        }

        public bool ShowHideControls
        {
            get
            {
                return showHideControls;
            }

            set
            {
                // The flag is assigned without notification. The visible effect comes from
                // ControlsVisibility, whose setter notifies.
                showHideControls = value;
                if (showHideControls == true)
                {
                    this.ControlsVisibility = Visibility.Visible;
                }
                else
                {
                    this.ControlsVisibility = Visibility.Collapsed;
                }
            }
        }

        public Visibility ControlsVisibility
        {
            get
            {
                return controlsVisibility;
            }

            set
            {
                this.SetProperty<Visibility>(ref controlsVisibility, value, "ControlsVisibility");
            }
        }

        public int ControlBaseZIndex
        {
            get
            {
                return controlBaseZIndex;
            }

            set
            {
                this.SetProperty<int>(ref controlBaseZIndex, value, "ControlBaseZIndex");
            }
        }

        public String BkImagePath
        {
            get
            {
                return bkImagePath;
            }
            set
            {
                // Set from the project's resources background path. UpdateBkBrush combines it with
                // the page's relative background file name.
                bkImagePath = value;
            }
        }

        public String InternalImagePath
        {
            get
            {
                return internalImagePath;
            }
            set
            {
                // Set from the project's internal image path, and passed to image, button and
                // control view models when they are created.
                internalImagePath = value;
            }
        }

        private ActivePage ActivePage
        {
            get
            {
                return activePage;
            }

            set
            {
                // After storing the tab, the group-selection state is reset to match it. This way
                // a group highlight toggle on the static tab starts from the static group, and on
                // the controls tab from the control group.
                this.SetProperty<ActivePage>(ref activePage, value, "ActivePage");

                if (this.ActivePage.Equals(ActivePage.StaticObjects))
                {
                    lastSelectedTouchItemGroupType = LastSelectedItemType.SelectedItemGroupStatic;
                }
                else if (this.ActivePage.Equals(ActivePage.Controls))
                {
                    lastSelectedTouchItemGroupType = LastSelectedItemType.SelectedItemGroupControl;
                }
                else
                {
                    // PageSettings and ProjectPage both map to no group.
                    lastSelectedTouchItemGroupType = LastSelectedItemType.SelectedItemGroupNone;
                }
            }
        }

        public System.Windows.Media.Brush BkBrush
        {
            get
            {
                return bkBrush;
            }

            set
            {
                this.SetProperty<System.Windows.Media.Brush>(ref bkBrush, value, "BkBrush");
            }
        }

        public ObservableCollection<TextItemStaticViewModel> ObservableTextItemList
        {
            get
            {
                return observableTextItemList;
            }
            set
            {
                // The loaders clear and refill the instance the constructor created and never
                // assign a new one through this setter, which raises no change notification.
                observableTextItemList = value;
            }
        }

        public ObservableCollection<LineItemStaticViewModel> ObservableLineItemList
        {
            get
            {
                return observableLineItemList;
            }
            set
            {
                observableLineItemList = value;
            }
        }

        public ObservableCollection<BorderItemStaticViewModel> ObservableBorderItemList
        {
            get
            {
                return observableBorderItemList;
            }
            set
            {
                observableBorderItemList = value;
            }
        }

        public ObservableCollection<ImageItemStaticViewModel> ObservableImageItemList
        {
            get
            {
                return observableImageItemList;
            }
            set
            {
                observableImageItemList = value;
            }
        }

        public ObservableCollection<ButtonControlViewModel> ObservableLinkButtonItemList
        {
            get
            {
                return observableLinkButtonItemList;
            }
            set
            {
                observableLinkButtonItemList = value;
            }
        }

        public ObservableCollection<ButtonControlViewModel> ObservableDimButtonItemList
        {
            get
            {
                return observableDimButtonItemList;
            }
            set
            {
                observableDimButtonItemList = value;
            }
        }

        public ObservableCollection<ButtonControlViewModel> ObservablePushButtonItemList
        {
            get
            {
                return observablePushButtonItemList;
            }
            set
            {
                observablePushButtonItemList = value;
            }
        }

        public ObservableCollection<ValueEditControlViewModel> ObservableValueEditItemList
        {
            get
            {
                return observableValueEditItemList;
            }
            set
            {
                observableValueEditItemList = value;
            }
        }

        public ObservableCollection<SliderViewControlViewModel> ObservableSliderItemList
        {
            get
            {
                return observableSliderItemList;
            }
            set
            {
                observableSliderItemList = value;
            }
        }

        public ObservableCollection<SliderViewControlViewModel> ObservableSliderViewItemList
        {
            get
            {
                return observableSliderViewItemList;
            }
            set
            {
                observableSliderViewItemList = value;
            }
        }

        public ObservableCollection<BitmapValueControlViewModel> ObservableBitmapValueItemList
        {
            get
            {
                return observableBitmapValueItemList;
            }
            set
            {
                observableBitmapValueItemList = value;
            }
        }

        public ObservableCollection<BargraphControlViewModel> ObservableBargraphItemList
        {
            get
            {
                return observableBargraphItemList;
            }
            set
            {
                observableBargraphItemList = value;
            }
        }
        public ObservableCollection<ButtonControlViewModel> ObservableSwTimeItemList
        {
            get
            {
                return observableSwTimeItemList;
            }
            set
            {
                observableSwTimeItemList = value;
            }
        }

        public ObservableCollection<ColorButtonControlViewModel> ObservableColorButtonItemList
        {
            get
            {
                return observableColorButtonItemList;
            }
            set
            {
                observableColorButtonItemList = value;
            }
        }

        public ObservableCollection<ColorEditControlViewModel> ObservableColorEditItemList
        {
            get
            {
                return observableColorEditItemList;
            }
            set
            {
                observableColorEditItemList = value;
            }
        }

        public ObservableCollection<LinkMenuControlViewModel> ObservableLinkMenuItemList
        {
            get
            {
                return observableLinkMenuItemList;
            }
            set
            {
                observableLinkMenuItemList = value;
            }
        }

        #endregion


        #region Move Items in Layout by Composition (MVVM) - e.g. Offset during drag

        /// <summary>
        /// Applies a drag offset. With no multi-selection, only the given item moves and is clamped
        /// into the container. With a multi-selection, the bounding rectangle is clamped first, and
        /// every selected item moves by the corrected offset, or none moves if any would leave the
        /// container.
        /// </summary>
        internal void OffsetItemPosition(ItemViewModelBase itemViewModel, TouchPageItem item,  Double dOffsetX, Double dOffsetY)
        {
            int offsetXInt = 0;
            int offsetYInt = 0;

            Double dPosX = 0.0;
            Double dPosY = 0.0;

            // This branch ignores SelectedItemVmList entirely, so a caller passing a single item
            // while a multi-selection exists goes down the multi branch instead.
            if (IsMultiSelection() == false)
            {
                if (item != null && itemViewModel != null)
                {
                    // The target position is built in double precision so the validator can
                    // correct it through ref before it is rounded.
                    dPosX = itemViewModel.ItemPosX + dOffsetX;
                    dPosY = itemViewModel.ItemPosY + dOffsetY;
                    // The validator may rewrite dPosX so the item stays inside the container
                    // width. Its return value is not needed here because the corrected value is
                    // used either way.
                    ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref dPosX, item.DimX, (double)item.DimX, FullViewContainerSize.Width);
                    ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref dPosY, item.DimY, (double)item.DimY, FullViewContainerSize.Height);

                    // Convert.ToInt32 rounds half to even, so a position of 12.5 becomes 12 and
                    // 13.5 becomes 14.
                    itemViewModel.ItemPosX = System.Convert.ToInt32(dPosX);
                    itemViewModel.ItemPosY = System.Convert.ToInt32(dPosY);
                }
            }
            else
            {
                // Rect is a struct, so this comparison is always true and the block always runs.
                if (MultiSelectionBoundingRect != null)
                {
                    // Check for visibility inside border of parent canvas
                    double dNextMboundHorz = this.MultiSelectionBoundingRect.Left + dOffsetX;
                    // The candidate rectangle origin is moved by the raw offset before being
                    // checked against the container.
                    double dNextMboundVert = this.MultiSelectionBoundingRect.Top + dOffsetY;

                    // When the validator reports false, it has corrected the bound, and the offset
                    // is reduced to what actually fits. For example, Left 10 with offset -15
                    // corrected to 0 gives offset -10.
                    if (ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref dNextMboundHorz, this.MultiSelectionBoundingRect.Width, this.MultiSelectionBoundingRect.Width, this.FullViewContainerSize.Width) == false)
                    {
                        dOffsetX = dNextMboundHorz - this.MultiSelectionBoundingRect.Left;
                    }

                    // The cached rectangle is moved before the per-item check. If that check
                    // fails, ClaimMultiSelectionBoundingRect below rebuilds it from the unchanged
                    // models.
                    this._multiSelectionBoundingRect.X = dNextMboundHorz;

                    if (ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref dNextMboundVert, this.MultiSelectionBoundingRect.Height, this.MultiSelectionBoundingRect.Height, this.FullViewContainerSize.Height) == false)
                    {
                        dOffsetY = dNextMboundVert - this.MultiSelectionBoundingRect.Top;
                    }

                    this._multiSelectionBoundingRect.Y = dNextMboundVert;


                    // No check is used for simple move, needs to be added when feature available in UI (Arrow Button, Offset-Panel)

                    bool cancelOffsetChange = false;

                    // First pass: only checks each item's rounded new position against the
                    // container, and moves nothing. This keeps the move all-or-nothing.
                    foreach (ItemViewModelBase curItemVm in this.SelectedItemVmList)
                    {
                        item = curItemVm.ModelItem;

                        offsetXInt = curItemVm.ItemPosX + System.Convert.ToInt32(dOffsetX);
                        offsetYInt = curItemVm.ItemPosY + System.Convert.ToInt32(dOffsetY);

                        // An item fails if its new left is negative or its right edge passes the
                        // container width. For example, with width 800, PosX 750, DimX 60 and
                        // offset +5, 755+60=815 fails.
                        if (offsetXInt < 0 || offsetXInt + item.DimX > this.FullViewContainerSize.Width)
                        {
                            cancelOffsetChange = true;
                            break;
                        }

                        else if (offsetYInt < 0 || offsetYInt + item.DimY > this.FullViewContainerSize.Height)
                        {
                            cancelOffsetChange = true;
                            break;
                        }
                    }

                    // Second pass: runs only when every item fits, applying the same rounded
                    // offset to each so their relative layout is preserved.
                    if (cancelOffsetChange == false)
                    {
                        foreach (ItemViewModelBase curItemVm in this.SelectedItemVmList)
                        {
                            item = curItemVm.ModelItem;

                            curItemVm.ItemPosX = curItemVm.ItemPosX + System.Convert.ToInt32(dOffsetX);
                            curItemVm.ItemPosY = curItemVm.ItemPosY + System.Convert.ToInt32(dOffsetY);
                        }
                    }
                    else
                    {
                        // A rejected move leaves the items in place, so the rectangle that was
                        // already shifted is rebuilt from their real positions.
                        this.ClaimMultiSelectionBoundingRect();
                    }
                }
            }
        }

        #endregion


        #region ViewModel

        /// <summary>
        /// Sets display defaults through the property setters, so bindings see initial values. It
        /// then creates every collection once, and the loaders reuse those collections for the life
        /// of the view model.
        /// </summary>
        public TouchLayoutViewModel()
        {
            AlignContextMenuVisibility = Visibility.Collapsed;

            ShowSnapGrid = false;

            this.StaticImageVisibility = Visibility.Visible;
            this.StaticLineVisibility = Visibility.Visible;
            this.StaticBorderVisibility = Visibility.Visible;
            this.StaticTextVisibility = Visibility.Visible;

            // These are default layer indices until a page's draw order is applied: image 1 at the
            // bottom, then line, border, and text 4. All stay below ControlBaseZIndex.
            this.StaticImageZIndex = 1;
            this.StaticLineZIndex = 2;
            this.StaticBorderZIndex = 3;
            this.StaticTextZIndex = 4;
            this.ControlBaseZIndex = 10;

            // Going through the setter makes ControlsVisibility Visible. The field initializer
            // alone would have left it Collapsed.
            this.ShowHideControls = true;

            // Starting on the page-settings tab also sets the last selected group to none through
            // the ActivePage setter.
            this.ActivePage = ActivePage.PageSettings;

            this.BorderThickness = 1;

            // create a collecton observing my models
            observableTextItemList = new ObservableCollection<TextItemStaticViewModel>();

            // create a collecton observing my models
            observableLineItemList = new ObservableCollection<LineItemStaticViewModel>();

            // create a collecton observing my models
            observableBorderItemList = new ObservableCollection<BorderItemStaticViewModel>();

            // create a collecton observing my models
            observableImageItemList = new ObservableCollection<ImageItemStaticViewModel>();


            // create a collecton observing my models
            observableLinkButtonItemList = new ObservableCollection<ButtonControlViewModel>();

            // create a collecton observing my models
            observableDimButtonItemList = new ObservableCollection<ButtonControlViewModel>();

            // create a collecton observing my models
            observablePushButtonItemList = new ObservableCollection<ButtonControlViewModel>();


            // create a collecton observing my models
            observableBitmapValueItemList = new ObservableCollection<BitmapValueControlViewModel>();

            // create a collecton observing my models
            observableValueEditItemList = new ObservableCollection<ValueEditControlViewModel>();

            // create a collecton observing my models
            observableSliderItemList = new ObservableCollection<SliderViewControlViewModel>();

            // create a collecton observing my models
            observableSliderViewItemList = new ObservableCollection<SliderViewControlViewModel>();

            // create a collecton observing my models
            observableBargraphItemList = new ObservableCollection<BargraphControlViewModel>();


            // create a collecton observing my models
            observableSwTimeItemList = new ObservableCollection<ButtonControlViewModel>();


            // create a collecton observing my models
            observableColorButtonItemList = new ObservableCollection<ColorButtonControlViewModel>();

            // create a collecton observing my models
            observableColorEditItemList = new ObservableCollection<ColorEditControlViewModel>();


            // create a collecton observing my models
            observableLinkMenuItemList = new ObservableCollection<LinkMenuControlViewModel>();
        }
  
        #endregion


        #region Visibility of Object type lists

        /// <summary>
        /// Reads one bit per static layer: 1 image, 2 line, 4 border, 8 text. For example, a mask
        /// of 5 shows images and borders and collapses lines and text. Bits above 8 are ignored.
        /// </summary>
        private void UpdateStaticObjectsVisibility(int showStateMask)
        {
            if ((showStateMask & 1) != 0)
            {
                this.StaticImageVisibility = Visibility.Visible;
            }
            else
            {
                this.StaticImageVisibility = Visibility.Collapsed;
            }

            if ((showStateMask & 2) != 0)
            {
                this.StaticLineVisibility = Visibility.Visible;
            }
            else
            {
                this.StaticLineVisibility = Visibility.Collapsed;
            }

            if ((showStateMask & 4) != 0)
            {
                this.StaticBorderVisibility = Visibility.Visible;
            }
            else
            {
                this.StaticBorderVisibility = Visibility.Collapsed;
            }

            if ((showStateMask & 8) != 0)
            {
                this.StaticTextVisibility = Visibility.Visible;
            }
            else
            {
                this.StaticTextVisibility = Visibility.Collapsed;
            }
        }
        #endregion


        #region Touch Page Backgound

        /// <summary>
        /// Builds the page background. If the page uses an image and the file loads, BkBrush
        /// becomes an ImageBrush. If the page does not use an image, or loading throws, BkBrush
        /// becomes a solid brush of the page color. With no page, the brush and every item
        /// collection are cleared.
        /// </summary>
        private void UpdateBkBrush()
        {
            bool bLoadBkImageError = false;

            if (this.SelectedPage != null)
            {
                // When the page uses an image but BkImageFile is empty, neither this block nor the
                // solid-color block below assigns BkBrush, so it keeps its previous value.
                if (this.SelectedPage.UseBkImage() == true)
                {
                    String bgImageFilePath = null;
                    BitmapImage bitmapImage = null;
                    ImageBrush imageBrush = null;

                    System.Windows.Media.Stretch stretchMode = Stretch.Fill;

                    bgImageFilePath = this.SelectedPage.BkImageFile;

                    int imageScaleMode = this.SelectedPage.PageBgImageScaleMode;

                    if (String.IsNullOrEmpty(bgImageFilePath) == false)
                    {
                        // Crop keeps the aspect ratio and fills the area (UniformToFill), while
                        // Stretch distorts to fit (Fill).
                        switch (imageScaleMode)
                        {
                            case (int)PageBackgroundImageScaleMode.ScaleModeCrop:
                                stretchMode = Stretch.UniformToFill;
                                break;

                            case (int)PageBackgroundImageScaleMode.ScaleModeStretch:
                                stretchMode = Stretch.Fill;
                                break;

                            default:
                                // This throw sits outside the try below, so an unknown scale mode
                                // propagates to the caller instead of falling back to a solid
                                // color.
                                throw new ArgumentException("Unknown scale mode for page background image!");
                        }

                        // Combine internal new resources name with the path of project resources folder
                        bgImageFilePath = AppHelper.BuildFullFilePathWithPath(bgImageFilePath, this.BkImagePath);

                        try
                        {
                            // Load and freeze BitmapImage first!
                            using (FileStream bkImageFileStream = new FileStream(bgImageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                // OnLoad makes the decoder read the whole stream during EndInit.
                                // This lets the using block close the file right afterwards
                                // without the image losing its pixels.
                                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                bitmapImage.StreamSource = bkImageFileStream;
                                bitmapImage.EndInit();
                                // Freezing makes the bitmap read-only, which WPF requires before a
                                // resource can be shared across threads. It also avoids change
                                // tracking.
                                bitmapImage.Freeze();
                            }

                            imageBrush = new ImageBrush();

                            imageBrush.Stretch = stretchMode;

                            // Hack to align image to top-left, but way it works could be looking strange -
                            // also not sure why other default init values do not work as expected
                                if (stretchMode == Stretch.UniformToFill)
                                {
                                    // With UniformToFill, the overflow is cut from the right and
                                    // bottom, so the image's top-left corner stays visible.
                                    imageBrush.AlignmentX = System.Windows.Media.AlignmentX.Left;
                                    imageBrush.AlignmentY = System.Windows.Media.AlignmentY.Top;
                                }

                            // Set image brush background image
                            imageBrush.ImageSource = bitmapImage;
                            BkBrush = imageBrush;
                        }
                        catch (Exception e)
                        {
                            // A missing or unreadable file only sets the flag. The block below
                            // then paints a solid color instead.
                            bLoadBkImageError = true;
                            Console.Error.WriteLine("Can't open bk image file: " + e.Message);
                        }

                    }
                }

                // This also runs after a failed image load, so a page always ends up with some
                // brush.
                if (this.SelectedPage.UseBkImage() == false || bLoadBkImageError == true)
                {
                    SolidColorBrush solidColor = null;

                    Color c = System.Windows.Media.Colors.White;

                    // An empty color name leaves the default White. A non-empty name is parsed by
                    // ColorConverter, which accepts named colors and hex notation such as
                    // "#FF336699".
                    if (String.IsNullOrEmpty(this.SelectedPage.BgColorName) == false)
                    {
                        c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(this.SelectedPage.BgColorName);
                    }

                    solidColor = new SolidColorBrush(c);
                    BkBrush = solidColor;
                }
            }
            else
            {
                // Clearing the item lists here means deselecting the page leaves an empty canvas.
                // Control view models are not unbound on this path.
                BkBrush = null;
                ClearPageStaticItems();
                ClearPageControlItems();
            }
        }

        /// <summary>
        /// An entry point for callers, run when a page is selected. It only rebuilds the brush.
        /// </summary>
        internal void LoadBackground()
        {
            UpdateBkBrush();
        }

        #endregion

        #region Load Page Static and Control Items


        /// <summary>
        /// Rebuilds the collection for one static kind from the page's items of the matching model
        /// type. StaticItemNone returns without touching anything.
        /// </summary>
        internal void LoadStaticCollection(PageContainer page, StaticItemType staticType)
        {
            List<TouchPageStaticItem> items;
            Type itemType = null;

            switch ((StaticItemType)staticType)
            {
                case StaticItemType.StaticItemText:
                    {
                        itemType = typeof(TouchPageTextItem);
                    }

                    break;

                case StaticItemType.StaticItemLine:
                    {
                        itemType = typeof(TouchPageLineItem);
                    }

                    break;

                case StaticItemType.StaticItemBorder:
                    {
                        itemType = typeof(TouchPageBorderItem);
                    }

                    break;

                case StaticItemType.StaticItemImage:
                    {
                        itemType = typeof(TouchPageImageItem);
                    }

                    break;

                case StaticItemType.StaticItemNone:
                    return;

                default:
                    break;
            }

            // The page filters its static items by the concrete model type resolved above, for
            // example TouchPageTextItem for StaticItemText.
            items = page.GetFilteredStaticItemListByType(itemType);

            switch (staticType)
            {
                case StaticItemType.StaticItemText:
                    {
                        // Text, border and image reloads link each model to its view model by
                        // setting WrapperModel directly. Line reloads instead go through
                        // BindEnclosedModel and release the old ones first.
                        this.ObservableTextItemList.Clear();

                        TextItemStaticViewModel viewModelText = null;

                        foreach (TouchPageStaticItem item in items)
                        {
                            viewModelText = new TextItemStaticViewModel(item as TouchPageTextItem, FullViewContainerSize);
                            // Paste later reads WrapperModel to find the view model of each pasted
                            // clone, so this back reference must be set for every loaded item.
                            item.WrapperModel = viewModelText;

                            this.ObservableTextItemList.Add(viewModelText);
                        }
                    }
                    break;

                case StaticItemType.StaticItemLine:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableLineItemList.ToArray();
                        // The old line view models are unbound from their models before the list
                        // is cleared. Otherwise the models would keep references to view models no
                        // longer shown.
                        this.ReleaseStaticObjectViewModels(oldViewModels);

                        this.ObservableLineItemList.Clear();

                        LineItemStaticViewModel viewModelLine = null;

                        foreach (TouchPageStaticItem item in items)
                        {
                            viewModelLine = new LineItemStaticViewModel(item as TouchPageLineItem, FullViewContainerSize);                 
                            // BindEnclosedModel links model and view model in both directions, as
                            // the matching Unbind in ReleaseStaticObjectViewModels expects.
                            viewModelLine.BindEnclosedModel(item);

                            this.ObservableLineItemList.Add(viewModelLine);
                        }
                    }
                    break;

                case StaticItemType.StaticItemBorder:
                    {
                        this.ObservableBorderItemList.Clear();

                        BorderItemStaticViewModel viewModelBorder = null;

                        foreach (TouchPageStaticItem item in items)
                        {
                            viewModelBorder = new BorderItemStaticViewModel(item as TouchPageBorderItem, FullViewContainerSize);
                            item.WrapperModel = viewModelBorder;

                            this.ObservableBorderItemList.Add(viewModelBorder);
                        }
                    }
                    break;

                case StaticItemType.StaticItemImage:
                    {
                        this.ObservableImageItemList.Clear();

                        ImageItemStaticViewModel viewModelImage = null;

                        foreach (TouchPageStaticItem item in items)
                        {
                            // Only image items receive the internal image path, since they need it
                            // to locate their picture.
                            viewModelImage = new ImageItemStaticViewModel(item as TouchPageImageItem, FullViewContainerSize, this.InternalImagePath);
                            item.WrapperModel = viewModelImage;

                            this.ObservableImageItemList.Add(viewModelImage);
                        }
                    }
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Calls UnbindEnclosedModel on each given view model. A null array is accepted and does
        /// nothing.
        /// </summary>
        private void ReleaseStaticObjectViewModels(ItemViewModelBase[] viewModels)
        {
            if (viewModels != null)
            {
                foreach (ItemViewModelBase viewModel in viewModels)
                {
                    viewModel.UnbindEnclosedModel();
                }
            }
        }

        /// <summary>
        /// Applies the page's static draw order to the four layer z-indices and, unless
        /// updateLayerOnly is set, reloads each listed layer's collection. A page with no draw
        /// order leaves everything as it was.
        /// </summary>
        internal void LoadPageStaticItems(PageContainer page, ProjectViewModel prjVm, bool updateLayerOnly)
        {
            if (page != null && page.StaticObjectsDrawOrder != null)
            {
                StaticItemType itemType;


                // Iterate in reverse order (F-I-L-O) - for correct rendering by Z-order
                int iNextItemIndex = page.StaticObjectsDrawOrder.Length;

                foreach (int objecttypeconst in page.StaticObjectsDrawOrder)
                {
                    itemType = (StaticItemType)objecttypeconst;

                    switch (itemType)
                    {
                        case StaticItemType.StaticItemImage:
                            this.StaticImageZIndex = iNextItemIndex;
                            break;

                        case StaticItemType.StaticItemLine:
                            this.StaticLineZIndex = iNextItemIndex;
                            break;

                        case StaticItemType.StaticItemBorder:
                            this.StaticBorderZIndex = iNextItemIndex;
                            break;

                        case StaticItemType.StaticItemText:
                            this.StaticTextZIndex = iNextItemIndex;
                            break;

                        default:
                            // An unknown type skips the decrement via continue, so the next known
                            // type takes the index the unknown one would have had.
                            Console.Error.WriteLine("LoadPageStaticItems(... - Unknown static object type constant - ignored");
                            // ignore unknown
                            continue;
                    }

                    --iNextItemIndex;

                    // A draw-order change alone only restacks layers (updateLayerOnly true). A
                    // page switch passes false so every listed layer is reloaded.
                    if (updateLayerOnly == false)
                    {
                        this.LoadStaticCollection(page, itemType);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the four static lists without unbinding their view models.
        /// </summary>
        internal void ClearPageStaticItems()
        {
            this.ObservableTextItemList.Clear();
            this.ObservableLineItemList.Clear();
            this.ObservableBorderItemList.Clear();
            this.ObservableImageItemList.Clear();
        }


        #endregion

        #region Load Page Controls

        /// <summary>
        /// Rebuilds one control kind's collection: it maps the kind to its model type, fetches the
        /// page's matching items, releases the old view models, and creates and binds new ones.
        /// When initial is false, it also raises RequestFocus.
        /// </summary>
        internal void LoadControlCollection(PageContainer page, ControlItemType controlType, Boolean initial)
        {
            List<TouchPageControlItem> items;
            Type itemType = null;

            switch ((ControlItemType)controlType)
            {
                case ControlItemType.ControlItemLinkButton:
                    {
                        itemType = typeof(TouchPageLinkButtonItem);
                    }

                    break;

                case ControlItemType.ControlItemButton:
                    {
                        itemType = typeof(TouchPageButtonItem);
                    }

                    break;

                case ControlItemType.ControlItemDimButton:
                    {
                        itemType = typeof(TouchPageDimButtonItem);
                    }

                    break;

                case ControlItemType.ControlItemPushButton:
                    {
                        itemType = typeof(TouchPagePushButtonItem);
                    }

                    break;

                case ControlItemType.ControlItemBitmapValue:
                    {
                        itemType = typeof(TouchPageBitmapValueItem);
                    }

                    break;

                case ControlItemType.ControlItemValueEdit:
                    {
                        itemType = typeof(TouchPageValueEditItem);
                    }

                    break;

                case ControlItemType.ControlItemSlider:
                    {
                        itemType = typeof(TouchPageSliderItem);
                    }

                    break;

                case ControlItemType.ControlItemSliderView:
                    {
                        itemType = typeof(TouchPageSliderViewItem);
                    }

                    break;

                case ControlItemType.ControlItemBargraph:
                    {
                        itemType = typeof(TouchPageBargraphItem);
                    }

                    break;

                case ControlItemType.ControlItemSwTime:
                    {
                        itemType = typeof(TouchPageSwTimeItem);
                    }

                    break;

                case ControlItemType.ControlItemColorButton:
                    {
                        itemType = typeof(TouchPageColorButtonItem);
                    }

                    break;

                case ControlItemType.ControlItemColorEdit:
                    {
                        itemType = typeof(TouchPageColorEditItem);
                    }

                    break;

                case ControlItemType.ControlItemLinkMenu:
                    {
                        itemType = typeof(TouchPageLinkMenuItem);
                    }

                    break;

                // Link-menu sub-items are not loaded as a collection of their own, and the None
                // kind has nothing to load. Both return before RequestFocus.
                case ControlItemType.ControlItemLinkMenuSubItem:
                    return;

                case ControlItemType.ControlItemNone:
                    return;

                default:
                    // An unlisted enum value throws, so adding a ControlItemType member needs a
                    // case here. LoadPageControlItems walks every enum value and would otherwise
                    // stop at the new one.
                    throw new ArgumentException("Unhandled ControlItemType value:" + controlType);
            }


            // ControlItemButton resolves a type above but has no case in the switch below, so its
            // fetched list fills no collection.
            items = page.GetFilteredControlItemListByType(itemType);


            ButtonControlViewModel viewModelButton = null;
            ValueEditControlViewModel viewModelValueEdit = null;
            SliderViewControlViewModel viewModelSliderView = null;
            BitmapValueControlViewModel viewModelBitmapValue = null;
            BargraphControlViewModel viewModelBargraph = null;
            ColorButtonControlViewModel viewModelColorButton = null;
            ColorEditControlViewModel viewModelColorEdit = null;
            LinkMenuControlViewModel viewModelLinkMenu = null;


            switch (controlType)
            {
                case ControlItemType.ControlItemLinkButton:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableLinkButtonItemList.ToArray();
                        // Releasing happens before Clear, so each old view model is unbound, and
                        // color buttons are unsubscribed, while the references are still in hand.
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableLinkButtonItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            // Link, dim, push and time-switch controls all get the generic
                            // ButtonControlViewModel over the base control model.
                            viewModelButton = new ButtonControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelButton.BindEnclosedModel(item);

                            this.ObservableLinkButtonItemList.Add(viewModelButton);
                        }
                    }
                    break;

                case ControlItemType.ControlItemDimButton:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableDimButtonItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableDimButtonItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            viewModelButton = new ButtonControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelButton.BindEnclosedModel(item);

                            this.ObservableDimButtonItemList.Add(viewModelButton);
                        }
                    }
                    break;

                case ControlItemType.ControlItemPushButton:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservablePushButtonItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservablePushButtonItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            viewModelButton = new ButtonControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelButton.BindEnclosedModel(item);

                            this.ObservablePushButtonItemList.Add(viewModelButton);
                        }
                    }
                    break;

                case ControlItemType.ControlItemBitmapValue:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableBitmapValueItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableBitmapValueItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            // Unlike the other controls, the bitmap-value view model is given the
                            // model cast to its concrete type.
                            viewModelBitmapValue = new BitmapValueControlViewModel(item as TouchPageBitmapValueItem, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelBitmapValue.BindEnclosedModel(item);

                            this.ObservableBitmapValueItemList.Add(viewModelBitmapValue);
                        }
                    }
                    break;

                case ControlItemType.ControlItemValueEdit:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableValueEditItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableValueEditItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            viewModelValueEdit = new ValueEditControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelValueEdit.BindEnclosedModel(item);

                            this.ObservableValueEditItemList.Add(viewModelValueEdit);
                        }
                    }
                    break;

                case ControlItemType.ControlItemSlider:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableSliderItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableSliderItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            // A SliderControlViewModel is stored through a
                            // SliderViewControlViewModel variable and list, so it must be that
                            // type or derived from it.
                            viewModelSliderView = new SliderControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelSliderView.BindEnclosedModel(item);

                            this.ObservableSliderItemList.Add(viewModelSliderView);
                        }
                    }
                    break;

                case ControlItemType.ControlItemSliderView:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableSliderViewItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableSliderViewItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            viewModelSliderView = new SliderViewControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelSliderView.BindEnclosedModel(item);

                            this.ObservableSliderViewItemList.Add(viewModelSliderView);
                        }
                    }

                    break;

                case ControlItemType.ControlItemBargraph:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableBargraphItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableBargraphItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            viewModelBargraph = new BargraphControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelBargraph.BindEnclosedModel(item);

                            this.ObservableBargraphItemList.Add(viewModelBargraph);
                        }
                    }

                    break;

                case ControlItemType.ControlItemSwTime:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableSwTimeItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableSwTimeItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            viewModelButton = new ButtonControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelButton.BindEnclosedModel(item);

                            this.ObservableSwTimeItemList.Add(viewModelButton);
                        }
                    }

                    break;

                case ControlItemType.ControlItemColorButton:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableColorButtonItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableColorButtonItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            // Each color button subscribes to this view model's PropertyChanged,
                            // so palette notifications forwarded by ProjectVM_PropertyChanged
                            // reach it. ReleaseControlViewModels undoes this on the next reload.
                            viewModelColorButton = new ColorButtonControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To get PropertyNotifies automatically forwarded - as this data is not inside model,
                            // but must be subscribed
                            this.PropertyChanged += viewModelColorButton.TouchLayoutViewModel_PropertyChanged;

                            // Pass default color list too on initial load
                            if (this._prjVm != null)
                            {
                                // The palette list is handed over only when a project view model
                                // is already known.
                                viewModelColorButton.DefaultPaletteColorNameList = this._prjVm.DefaultPaletteColorNameList;
                            }

                            // To reference each other...
                            viewModelColorButton.BindEnclosedModel(item);

                            this.ObservableColorButtonItemList.Add(viewModelColorButton);
                        }
                    }
                    break;

                case ControlItemType.ControlItemColorEdit:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableColorEditItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableColorEditItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            viewModelColorEdit = new ColorEditControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To reference each other...
                            viewModelColorEdit.BindEnclosedModel(item);

                            this.ObservableColorEditItemList.Add(viewModelColorEdit);
                        }
                    }
                    break;

                case ControlItemType.ControlItemLinkMenu:
                    {
                        // First release ViewModel (vs. Model) mappings for Delete/Propertychanged-Events
                        ItemViewModelBase[] oldViewModels = this.ObservableLinkMenuItemList.ToArray();
                        this.ReleaseControlViewModels(oldViewModels);

                        this.ObservableLinkMenuItemList.Clear();

                        foreach (TouchPageControlItem item in items)
                        {
                            viewModelLinkMenu = new LinkMenuControlViewModel(item, this.FullViewContainerSize, this.InternalImagePath);

                            // To enforce non-custom behavour on page links in link menu items
                            viewModelLinkMenu.ParentPageNo = this.SelectedPage.No;

                            // To reference each other...
                            viewModelLinkMenu.BindEnclosedModel(item);

                            // Each link menu is told its parent page number before binding.
                            // SelectedPage must therefore be set before link menus load, as it is
                            // on the page-switch path.
                            this.ObservableLinkMenuItemList.Add(viewModelLinkMenu);
                        }
                    }

                    break;

                default:
                    break;
            }

            // Loads triggered by a page change notification pass initial as false and request
            // focus each time. A full page load passes true and requests focus once at the end.
            if (initial == false)
            {
                this.RequestFocus(this, null);
            }
        }
        
        /// <summary>
        /// Unbinds each old control view model. Color buttons are also detached from this view
        /// model's PropertyChanged, so discarded instances stop receiving palette events.
        /// </summary>
        private void ReleaseControlViewModels(ItemViewModelBase[] viewModels)
        {
            if (viewModels != null)
            {
                foreach (ItemViewModelBase viewModel in viewModels)
                {
                    viewModel.UnbindEnclosedModel();

                    // Only color-button view models subscribed to PropertyChanged when loaded, so
                    // only they need unsubscribing.
                    if (viewModel is ColorButtonControlViewModel)
                    {
                        ColorButtonControlViewModel viewModelColorButton = (viewModel as ColorButtonControlViewModel);
                        this.PropertyChanged -= viewModelColorButton.TouchLayoutViewModel_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Walks every ControlItemType value, including None and LinkMenuSubItem, which return
        /// early, and raises RequestFocus once after all collections are filled.
        /// </summary>
        internal void LoadPageControlItems(PageContainer page)
        {
            foreach (ControlItemType controlItemTypeConst in Enum.GetValues(typeof(ControlItemType)))
            {
                this.LoadControlCollection(page, controlItemTypeConst, true);
            }

            this.RequestFocus(this, null);            
        }

        /// <summary>
        /// Empties every control list without unbinding or unsubscribing their view models.
        /// </summary>
        internal void ClearPageControlItems()
        {
            this.ObservableLinkButtonItemList.Clear();
            this.ObservableDimButtonItemList.Clear();
            this.ObservablePushButtonItemList.Clear();
            this.ObservableValueEditItemList.Clear();
            this.ObservableSliderItemList.Clear();
            this.ObservableSliderViewItemList.Clear();
            this.ObservableBargraphItemList.Clear();
            this.ObservableSwTimeItemList.Clear();
            this.ObservableColorButtonItemList.Clear();
            this.ObservableColorEditItemList.Clear();
            this.ObservableLinkMenuItemList.Clear();
        }
        #endregion


        #region Multi Selection

        /// <summary>
        /// Aligns every other selected item to the first selected item, which is used as the
        /// reference. It then rebuilds the bounding rectangle from the moved models. Fewer than two
        /// selected items, or a first entry with no model, does nothing.
        /// </summary>
        public void AlignMultiSelectionItems(AlignOptions alignOption)
        {
            ItemViewModelBase itemVmMaster = null;
            TouchPageItem itemMaster = null;
            TouchPageItem itemNext = null;

            int iAlignX = 0;
            int iAlignY = 0;

            if (this.SelectedItemVmList == null || this.SelectedItemVmList.Count < 2)
            {
                return;
            }

            // The reference is always the first item added to the multi-selection.
            itemVmMaster = this.SelectedItemVmList[0];
            if (itemVmMaster != null)
            {
                itemMaster = itemVmMaster.ModelItem;
            }

            if (itemMaster == null ) { return; }

            // Only one axis is computed per option. None matches no case, so nothing moves, but
            // the rectangle is still rebuilt.
            switch (alignOption)
            {
                case AlignOptions.Left:
                    iAlignX = itemMaster.PosX;
                    break;

                case AlignOptions.Top:
                    iAlignY = itemMaster.PosY;
                    break;

                case AlignOptions.Right:
                    iAlignX = itemMaster.PosX + itemMaster.DimX;
                    break;

                case AlignOptions.Bottom:
                    iAlignY = itemMaster.PosY + itemMaster.DimY;
                    break;

                case AlignOptions.HorizonMiddle:
                    // For example, PosX 100 and DimX 51 give 51/2.0 = 25.5, which Convert.ToInt32
                    // rounds to even 26, so the center line is 126.
                    iAlignX = itemMaster.PosX + System.Convert.ToInt32(itemMaster.DimX / 2.0);
                    break;

                case AlignOptions.VerticalMiddle:
                    iAlignY = itemMaster.PosY + System.Convert.ToInt32(itemMaster.DimY / 2.0);
                    break;
            }

            foreach (ItemViewModelBase itemVm in this.SelectedItemVmList)
            {
                itemNext = itemVm.ModelItem;

                // The reference model is skipped by reference comparison, so it never moves.
                if (itemNext != null && itemNext != itemMaster)
                {
                    switch (alignOption)
                    {
                        case AlignOptions.Left:
                            itemVm.ItemPosX = iAlignX;
                            break;

                        case AlignOptions.Top:
                            itemVm.ItemPosY = iAlignY;
                            break;

                        case AlignOptions.Right:
                            // Right-aligning puts each item's right edge on the reference's. For
                            // example, reference edge 150 and DimX 30 give PosX 120.
                            itemVm.ItemPosX = iAlignX - itemNext.DimX;
                            break;

                        case AlignOptions.Bottom:
                            itemVm.ItemPosY = iAlignY - itemNext.DimY;
                            break;

                        case AlignOptions.HorizonMiddle:
                            itemVm.ItemPosX = iAlignX - System.Convert.ToInt32(itemNext.DimX / 2.0);
                            break;

                        case AlignOptions.VerticalMiddle:
                            itemVm.ItemPosY = iAlignY - System.Convert.ToInt32(itemNext.DimY / 2.0);
                            break;
                    }
                }
            }

            this.ClaimMultiSelectionBoundingRect();
        }


        /// <summary>
        /// True for any non-null list with at least one entry, so a single item added through
        /// AddMultiSelection already counts as a multi-selection.
        /// </summary>
        public Boolean IsMultiSelection()
        {
            Boolean result = false;

            if (this.SelectedItemVmList != null && this.SelectedItemVmList.Count > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns the reference item used by alignment, or null when the list is null or empty.
        /// </summary>
        public ItemViewModelBase GetFirstMultiSelectionItemVm()
        {
            ItemViewModelBase itemVmMaster = null;

            if (this.SelectedItemVmList != null && this.SelectedItemVmList.Count > 0)
            {
                return this.SelectedItemVmList[0];
            }

            return itemVmMaster;
        }

        /// <summary>
        /// Matches by the model's UniqueId rather than by view model reference, so a freshly
        /// created view model for an already selected model still counts as selected.
        /// </summary>
        public Boolean IsItemInMultiSelection(ItemViewModelBase itemVm)
        {
            Boolean result = false;

            if (itemVm != null && itemVm.ModelItem != null)
            {
                if (this.SelectedItemVmList != null && this.SelectedItemVmList.Count > 0)
                {
                    foreach (ItemViewModelBase selectedMVm in this.SelectedItemVmList)
                    {
                        if (selectedMVm.ModelItem != null)
                        {
                            if (selectedMVm.ModelItem.UniqueId == itemVm.ModelItem.UniqueId)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a view model once, matching by model UniqueId, and keeps the bounding rectangle
        /// covering every member. Null view models or models are ignored.
        /// </summary>
        private void AddMultiSelection(ItemViewModelBase itemVm)
        {
            bool firstMultiSelectionItem = false;

            if (itemVm == null || itemVm.ModelItem == null)
            {
                return;
            }

            // Creating the list through the property raises its change notification and refreshes
            // the command states.
            if (SelectedItemVmList == null)
            {
                SelectedItemVmList = new List<ItemViewModelBase>();
            }

            // A model already present ends the call, so repeated Ctrl-clicks on one item neither
            // duplicate it nor enlarge the rectangle.
            foreach (ItemViewModelBase itm in this.SelectedItemVmList)
            {
                if (itm.ModelItem.UniqueId == itemVm.ModelItem.UniqueId)
                {
                    return;
                }
            }

            if (itemVm.ModelItem == null)
            {
                return;
            }

            this.SelectedItemVmList.Add(itemVm);

            // The first entry seeds the rectangle from its own position and size. Later entries
            // only widen it.
            firstMultiSelectionItem = (this.SelectedItemVmList.Count == 1);

            // Rect is a struct, so the null check is always true, and the branch depends on
            // firstMultiSelectionItem alone.
            if (this.MultiSelectionBoundingRect != null && firstMultiSelectionItem == true)
            {
                this.MultiSelectionBoundingRect = new Rect(itemVm.ModelItem.PosX, itemVm.ModelItem.PosY,
                                                           itemVm.ModelItem.DimX, itemVm.ModelItem.DimY);
            }
            else
            {
                // Width is increased before X is moved, which keeps the right edge fixed. For
                // example, rect (10,10,20,20) plus an item at (5,40) sized 10x10 ends as
                // (5,10,25,40).
                if (itemVm.ModelItem.PosX < MultiSelectionBoundingRect.Left)
                {
                    this._multiSelectionBoundingRect.Width += (MultiSelectionBoundingRect.Left - itemVm.ModelItem.PosX);
                    this._multiSelectionBoundingRect.X = itemVm.ModelItem.PosX;
                }

                if (itemVm.ModelItem.PosY < MultiSelectionBoundingRect.Top)
                {
                    this._multiSelectionBoundingRect.Height += (MultiSelectionBoundingRect.Top - itemVm.ModelItem.PosY);
                    this._multiSelectionBoundingRect.Y = itemVm.ModelItem.PosY;
                }

                // Right and Bottom are read after the left and top adjustments, which keep those
                // edges unchanged, so the comparisons still use the original far edges.
                if (itemVm.ModelItem.PosX + itemVm.ModelItem.DimX > MultiSelectionBoundingRect.Right)
                {
                    this._multiSelectionBoundingRect.Width += (itemVm.ModelItem.PosX + itemVm.ModelItem.DimX - MultiSelectionBoundingRect.Right);
                }

                if (itemVm.ModelItem.PosY + itemVm.ModelItem.DimY > MultiSelectionBoundingRect.Bottom)
                {
                    this._multiSelectionBoundingRect.Height += (itemVm.ModelItem.PosY + itemVm.ModelItem.DimY - MultiSelectionBoundingRect.Bottom);
                }
            }

            // After 2nd item we allow align options...                
            if (this.SelectedItemVmList.Count > 1)
            {
                // The menu is only shown here. It is hidden again in ClearMultiSelection.
                this.AlignContextMenuVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Recomputes the bounding rectangle from scratch out of every selected model's current
        /// position and size. This is used after alignment or a rejected move, when the cached
        /// rectangle no longer matches the items. An empty or null list leaves an empty Rect.
        /// </summary>
        private void ClaimMultiSelectionBoundingRect()
        {
            bool firstMultiSelectionItem = true;

            if (this.SelectedItemVmList == null || this.SelectedItemVmList.Count == 0)
            {
                // Just init with default values
                this.MultiSelectionBoundingRect = new Rect();
                return;
            }


            // We need to re-created Boundry for each move...
            foreach (ItemViewModelBase itemVm in this.SelectedItemVmList)
            {
                // The first entry seeds the rectangle, and each later entry widens it with the
                // same edge rules as AddMultiSelection.
                if (this.MultiSelectionBoundingRect != null && firstMultiSelectionItem == true)
                {
                    this.MultiSelectionBoundingRect = new Rect(itemVm.ModelItem.PosX, itemVm.ModelItem.PosY,
                                                                itemVm.ModelItem.DimX, itemVm.ModelItem.DimY);
                    firstMultiSelectionItem = false;
                }
                else
                {
                    if (itemVm.ModelItem.PosX < MultiSelectionBoundingRect.Left)
                    {
                        this._multiSelectionBoundingRect.Width += (MultiSelectionBoundingRect.Left - itemVm.ModelItem.PosX);
                        this._multiSelectionBoundingRect.X = itemVm.ModelItem.PosX;
                    }

                    if (itemVm.ModelItem.PosY < MultiSelectionBoundingRect.Top)
                    {
                        this._multiSelectionBoundingRect.Height += (MultiSelectionBoundingRect.Top - itemVm.ModelItem.PosY);
                        this._multiSelectionBoundingRect.Y = itemVm.ModelItem.PosY;
                    }

                    if (itemVm.ModelItem.PosX + itemVm.ModelItem.DimX > MultiSelectionBoundingRect.Right)
                    {
                        this._multiSelectionBoundingRect.Width += (itemVm.ModelItem.PosX + itemVm.ModelItem.DimX - MultiSelectionBoundingRect.Right);
                    }

                    if (itemVm.ModelItem.PosY + itemVm.ModelItem.DimY > MultiSelectionBoundingRect.Bottom)
                    {
                        this._multiSelectionBoundingRect.Height += (itemVm.ModelItem.PosY + itemVm.ModelItem.DimY - MultiSelectionBoundingRect.Bottom);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the group highlight from each selected view model, empties and then nulls the
        /// list, and hides the align menu. A null list does nothing, including leaving the menu as
        /// it is.
        /// </summary>
        private void ClearMultiSelection()
        {
            if (this.SelectedItemVmList != null)
            {
                foreach (ItemViewModelBase itm in this.SelectedItemVmList)
                {
                    if (itm != null)
                    {
                        // A null border brush is how an item view model shows as not selected.
                        itm.SelectedItemBorderBrush = null;
                    }
                }

                this.SelectedItemVmList.Clear();
                // Setting the property to null, instead of leaving an empty list, makes CanCopy,
                // CanDelete and the arrow-key move treat the selection as gone.
                this.SelectedItemVmList = null;

                this.AlignContextMenuVisibility = Visibility.Collapsed;
            }
        }
        #endregion 


        #region Priority Item Selction

        /// <summary>
        /// Only the single selected item's border is cleared. The reference itself stays until
        /// ClearSelectedItemVm.
        /// </summary>
        private void ClearSelectedItemBorder()
        {
            if (this.SelectedItemVm != null)
            {
                this.SelectedItemVm.SelectedItemBorderBrush = null;
            }
        }

        /// <summary>
        /// Removes both group highlights regardless of which one is active.
        /// </summary>
        private void ClearSelectedTypeGroupBorder()
        {
            this.StaticItemBorderBrush = null;
            this.ControlItemBorderBrush = null;
        }

        /// <summary>
        /// Clears view model and model together, and each setter refreshes the command states.
        /// </summary>
        private void ClearSelectedItemVm()
        {
            this.SelectedItemVm = null;
            this.SelectedItemMain = null;
        }


        /// <summary>
        /// Borders are cleared before the references are dropped, because clearing the single
        /// item's border needs SelectedItemVm still set.
        /// </summary>
        internal void ClearAllItemBorderAndSelection()
        {
            this.ClearSelectedItemBorder();

            this.ClearMultiSelection();

            this.ClearSelectedTypeGroupBorder();

            this.ClearSelectedItemVm();
        }

        public event EventHandler UIUpdateRequest;

        /// <summary>
        /// Raises UIUpdateRequest with empty EventArgs. It is called on the UI thread after a newly
        /// created item becomes SelectedItemMain.
        /// </summary>
        internal void UpdateUIActiveItemState()
        {
            this.UIUpdateRequest(this, new EventArgs());
        }
        #endregion


        #region Canvas and Border for selcted item

        
        /// <summary>
        /// Finds the Canvas whose DataContext is the selected view model. It prefers the single
        /// selection, falls back to the first multi-selection item, and searches under the logical
        /// node named "root", then "item_root". It returns null when nothing is selected or no
        /// canvas matches.
        /// </summary>
        internal Canvas FindSelectedCanvasByViewModel(DependencyObject logicalTreeNode)
        {
            Canvas returnedCanvas = null;
            
            // Only one of them is not null
            ItemViewModelBase selItemVm = this.SelectedItemVm;

            if (selItemVm == null)
            {
                if (this.SelectedItemVmList == null || this.SelectedItemVmList.Count == 0)
                {
                    return null;
                }
            }

            if (selItemVm == null)
            {
                selItemVm = this.SelectedItemVmList[0];
            }

            if (selItemVm == null)
            {
                return null;
            }

            // Don't search too high - Canvas could only be a child of root canvas - or non-visual Border Canvas, max.
            Canvas searchRootCanvas = LogicalTreeHelper.FindLogicalNode(logicalTreeNode, "root") as Canvas;

            // LogicalTreeHelper.FindLogicalNode looks for the name within the given node's logical
            // subtree. The result is null when the name is not found there or the node is not a
            // Canvas.
            if (searchRootCanvas != null && selItemVm != null)
            {
                returnedCanvas = MyLogicalTreeHelper.FindUIElementByDataContext<Canvas>(searchRootCanvas, selItemVm) as Canvas;
            }

            // The second search root is tried only when the first one yields no canvas.
            if (returnedCanvas == null)
            {
                searchRootCanvas = LogicalTreeHelper.FindLogicalNode(logicalTreeNode, "item_root") as Canvas;

                if (searchRootCanvas != null && selItemVm != null)
                {
                    returnedCanvas = MyLogicalTreeHelper.FindUIElementByDataContext<Canvas>(searchRootCanvas, selItemVm) as Canvas;
                }
            }

            return returnedCanvas;
        }


        /// <summary>
        /// Same two-step search as FindSelectedCanvasByViewModel, but it matches on the selected
        /// model (SelectedItemMain) and ignores any multi-selection.
        /// </summary>
        internal Canvas FindSelectedCanvasByModel(DependencyObject logicalTreeNode)
        {
            Canvas returnedCanvas = null;
      
            // Only one of them is not null
            TouchPageItem selItemMain = null;

            selItemMain = this.SelectedItemMain;
            if (selItemMain == null)
            {
               return null;
            }

            // Don't search too high - Canvas could only be a child of root canvas - or non-visual Border Canvas, max.
            Canvas searchRootCanvas = LogicalTreeHelper.FindLogicalNode(logicalTreeNode, "root") as Canvas;

            if (searchRootCanvas != null && selItemMain != null)
            {
                returnedCanvas = MyLogicalTreeHelper.FindUIElementByModel<Canvas>(searchRootCanvas, selItemMain) as Canvas;
            }

            if (returnedCanvas == null)
            {
                searchRootCanvas = LogicalTreeHelper.FindLogicalNode(logicalTreeNode, "item_root") as Canvas;

                if (searchRootCanvas != null && selItemMain != null)
                {
                    returnedCanvas = MyLogicalTreeHelper.FindUIElementByModel<Canvas>(searchRootCanvas, selItemMain) as Canvas;
                }
            }

            return returnedCanvas;
        }

        /// <summary>
        /// Returns the canvas's parent Border. If the parent is not a Border, it searches by name
        /// for a Border whose name starts with "BorderStatic" or "BorderControl". A null canvas
        /// gives null.
        /// </summary>
        internal Border FindSelectedBorder(Canvas canvas)
        {
            Border border = null;

            if (canvas != null)
            {
                border = (canvas.Parent as Border);

                if (border == null)
                {
                    String[] borderNameFilter = { "BorderStatic", "BorderControl" };

                    border = MyLogicalTreeHelper.FindUniqueUIElementByName<Border>(canvas, borderNameFilter, MyLogicalTreeHelper.StringFilterMode.StartsWith);
                }
            }

            return border;
        }

        #endregion Canvas and border for selected item


        #region Copy, Paste Commands

        /// <summary>
        /// The command parameter is one of the short align codes parsed by AlignSelectedItems.
        /// CanExecute is refreshed whenever AlignContextMenuVisibility is set.
        /// </summary>
        public DelegateCommand<string> CmdAlignSelectedItemsLeft
        {
            get
            {
                if (cmdAlignSelectedItemsLeft == null)
                {
                    cmdAlignSelectedItemsLeft = new DelegateCommand<string>((string p) =>
                    {
                        this.AlignSelectedItems(p);
                    },
                   (string p) =>
                   {
                       return this.CanAlignSelectedItems();
                   });
                }
                return cmdAlignSelectedItemsLeft;
            }
        }

        /// <summary>
        /// The toggle is enabled whenever the selected view model reports CollapseOption. The
        /// command is refreshed only by the SelectedItemVm setter.
        /// </summary>
        public DelegateCommand<string> CmdToggleViewCollapseItem
        {
            get
            {
                if (cmdToggleViewCollapseItem == null)
                {
                    cmdToggleViewCollapseItem = new DelegateCommand<string>((string p) =>
                    {
                        this.ToggleViewCollapseItem();
                    },
                   (string p) =>
                   {
                       return this.CanToggleViewCollapseItem();
                   });
                }
                return cmdToggleViewCollapseItem;
            }
        }


        /// <summary>
        /// The string parameter is ignored. Copying always works on the current selection.
        /// </summary>
        public DelegateCommand<string> CmdCopySelectedItemsForPaste
        {
            get
            {
                
                if (cmdCopyItem == null)
                {
                    cmdCopyItem = new DelegateCommand<string>((string p) =>
                    {
                        this.CopySelectedItemsForPaste();
                    },
                   (string p) =>
                   {
                       return this.CanCopySelectedItemsForPaste();
                   });
                }
                return cmdCopyItem;
            }
        }

        /// <summary>
        /// The string parameter is ignored. The enabled state depends on a selected page and on
        /// clipboard data in the shared copy/paste store.
        /// </summary>
        public DelegateCommand<string> CmdPaste
        {
            get
            {
                if (cmdPasteItem == null)
                {
                    cmdPasteItem = new DelegateCommand<string>((string p) =>
                    {
                        this.Paste();
                    },
                   (string p) =>
                   {
                       return this.CanPaste();
                   });
                }
                return cmdPasteItem;
            }
        }

        /// <summary>
        /// Typed for a TouchPageItem parameter to suit the view binding, but the parameter is not
        /// used.
        /// </summary>
        public DelegateCommand<TouchPageItem> CmdDeleteItem
        {
            get
            {
                if (cmdDeleteItem == null)
                {
                    cmdDeleteItem = new DelegateCommand<TouchPageItem>((TouchPageItem p) =>
                    {
                        // Can ignore parameter p -we use the data context of the TouchLayoutViewModel!
                        this.DeleteSelectedItems();
                    },
                   (TouchPageItem p) =>
                   {
                       return this.CanDeleteSelectedItems();
                   });
                }
                return cmdDeleteItem;
            }
        }

        /// <summary>
        /// These delegates are assigned by the owner of this view model. Copy calls its delegate
        /// without a null check, while paste and the delete delegates are checked before use.
        /// </summary>
        public TouchLayoutItemCopyHandler TouchItemCopyDelegate;

        public TouchLayoutItemPasteHandler TouchItemPasteDelegate;

        public TouchLayoutStaticItemDeleteHandler StaticItemDeleteDelegate;

        public TouchLayoutControlItemDeleteHandler ControlItemDeleteDelegate;

        /// <summary>
        /// Receives the whole multi-selection as view models in one call, unlike the single-item
        /// static and control delete delegates.
        /// </summary>
        public TouchLayoutTouchPageItemsDeleteHandler TouchPageItemsDeleteDelegate;

        public UpdateCursorPosHandler UpdateCursorPosDelegate;

        /// <summary>
        /// Maps the command parameter to an AlignOptions value: "l", "hm", "r", "t", "vm", "b". Any
        /// other string gives None, which aligns nothing.
        /// </summary>
        internal void AlignSelectedItems(String sAlignOption)
        {
            AlignOptions opt = AlignOptions.None;

            switch (sAlignOption)
            {
                case "l":
                    opt = AlignOptions.Left;
                    break;
                case "hm":
                    opt = AlignOptions.HorizonMiddle;
                    break;
                case "r":
                    opt = AlignOptions.Right;
                    break;
                case "t":
                    opt = AlignOptions.Top;
                    break;
                case "vm":
                    opt = AlignOptions.VerticalMiddle;
                    break;
                case "b":
                    opt = AlignOptions.Bottom;
                    break;
            }

            this.AlignMultiSelectionItems(opt);
        }

        /// <summary>
        /// Enabled for any non-empty multi-selection, even one item. AlignMultiSelectionItems
        /// itself returns early for fewer than two.
        /// </summary>
        internal Boolean CanAlignSelectedItems()
        {
            Boolean result = false;

            if (IsMultiSelection())
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Flips the collapsed state of the selected item, but only when it offers collapsing and
        /// is a link menu. Any other selection is left unchanged.
        /// </summary>
        internal void ToggleViewCollapseItem()
        {
            ItemViewModelBase itemVmPorg = null;

            if (itemVmPorg == null)
            {
                itemVmPorg = this.SelectedItemVm;
            }

            
            if (itemVmPorg != null  && itemVmPorg.CollapseOption == true)
            {
                // Only for super class linkmenu
                if (itemVmPorg is LinkMenuControlViewModel)
                {
                    itemVmPorg.StateCollapsed = !(itemVmPorg.StateCollapsed);
                }
            }
        }

        /// <summary>
        /// Reports only CollapseOption, so a non-link-menu item with that option enables the
        /// command although ToggleViewCollapseItem will not change it.
        /// </summary>
        internal Boolean CanToggleViewCollapseItem()
        {
            Boolean result = false;

            ItemViewModelBase itemVmOrg = null;

            if (itemVmOrg == null)
            {
                itemVmOrg = this.SelectedItemVm;
            }

            if (itemVmOrg != null)
            {
                result = itemVmOrg.CollapseOption;
            }

            return result;
        }


        /// <summary>
        /// Sends the selection to the copy delegate as items paired with their current page
        /// position, so paste can restore the layout. The single selection wins over a
        /// multi-selection, and the paste command is refreshed after any copy.
        /// </summary>
        internal void CopySelectedItemsForPaste()
        {
            TouchPageItemWithPosition wrappedOrgItem;
            
            // A single selection takes precedence. The multi-selection is used only when no single
            // item is selected.
            if (this.SelectedItemVm != null && this.SelectedItemVm.ModelItem != null)
            {
                // Clone/Copy has to include location in touch page!!!
                wrappedOrgItem = new TouchPageItemWithPosition(this.SelectedItemVm.ModelItem, 
                                                                new System.Windows.Point(this.SelectedItemVm.ModelItem.PosX, 
                                                                                        this.SelectedItemVm.ModelItem.PosY));

                    // The second argument is false. This class never asks for a direct copy.
                    this.TouchItemCopyDelegate(new TouchPageItemWithPosition[] { wrappedOrgItem }, false);

                // Ensure Paste button state (active) is updated
                this.CmdPaste.RaiseCanExecuteChanged();
            }
            else if (this.SelectedItemVmList != null && this.SelectedItemVmList.Count > 0)
            {
                // Multi-selected entries without a model are skipped. If none remain, the delegate
                // is not called.
                List<TouchPageItemWithPosition> multiSelItems = new List<TouchPageItemWithPosition>();

                foreach (ItemViewModelBase itemVm in this.SelectedItemVmList)
                {
                    if (itemVm.ModelItem != null)
                    {
                        wrappedOrgItem = new TouchPageItemWithPosition(itemVm.ModelItem,
                                                                   new System.Windows.Point(itemVm.ModelItem.PosX,
                                                                                            itemVm.ModelItem.PosY));
                        multiSelItems.Add(wrappedOrgItem);
                    }
                }

                if (multiSelItems.Count > 0)
                {
                    this.TouchItemCopyDelegate(multiSelItems.ToArray(), false);

                    // Ensure Paste button state (active) is updated
                    this.CmdPaste.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Any non-null selection enables copying, even a multi-selection list that is empty.
        /// </summary>
        internal Boolean CanCopySelectedItemsForPaste()
        {
            if (this.SelectedItemVm != null || this.SelectedItemVmList != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the paste delegate to insert clones for the active tab. It collects them in a list
        /// the delegate fills, and when more than one clone comes back, makes them the new
        /// multi-selection with the group color.
        /// </summary>
        internal void Paste()
        {
            List<TouchPageItem> pastedClones = new List<TouchPageItem>();


            // The delegate fills pastedClones in place. With no delegate, the list stays empty and
            // nothing else happens.
            if (this.TouchItemPasteDelegate != null)
            {
                this.TouchItemPasteDelegate(this.ActivePage, pastedClones);
            }

            // A single pasted clone is not selected here. Only groups of two or more become a
            // multi-selection.
            if (pastedClones.Count > 1)
            {
                this.ClearMultiSelection();

                ItemViewModelBase itemVm = null;

                Color c;
                byte[] colorBytes;

                try
                {
                    // ColorConverter throws on a missing or unparsable setting name, which the
                    // catch turns into the fixed fallback color.
                    c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(Settings.Default.ObjectGroupSelectionBorderColorName);
                }
                catch (Exception)
                {
                    // Fallback for wrong settings color name or unfetchable from .Settings
                    colorBytes = BitConverter.GetBytes((uint)0x0000FF00);
                    // BitConverter on a little-endian platform puts the lowest byte first, so
                    // bytes 2, 1 and 0 give the constant's 0xRRGGBB parts as red, green and blue.
                    c = Color.FromRgb(colorBytes[2], colorBytes[1], colorBytes[0]);
                }

                SolidColorBrush selectionBrush = new SolidColorBrush(c);

                foreach (TouchPageItem pasteClone in pastedClones)
                {
                    // Clones whose WrapperModel is not yet set have no view model to select and
                    // are skipped.
                    itemVm = pasteClone.WrapperModel;

                    if (itemVm != null)
                    {
                        this.AddMultiSelection(itemVm);

                        itemVm.SelectedItemBorderBrush = selectionBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when a page is selected and the shared copy/paste store holds data of type
        /// TouchPageItem.
        /// </summary>
        internal Boolean CanPaste()
        {
            if (SelectedPage == null)
            {
                return false;
            }

            // Well ok we could add some more checks - but ok for now...
            if (TouchDesigner.DocumentManagement.DocumentFactory.Instance.CopyPasteStore.IsPasteData(typeof(TouchDesigner.Models.TouchPageItem)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes either the single selected item, through the static or control delegate chosen
        /// by its model type, or the whole multi-selection through the items delegate. The single
        /// selection takes precedence.
        /// </summary>
        internal void DeleteSelectedItems()
        {
            if (this.SelectedItemVm != null && this.SelectedItemVm.ModelItem != null)
            {
                // Use TouchPageItem type to find out which type of item we want to delete

                if (this.SelectedItemVm.ModelItem is TouchPageStaticItem)
                {
                    if (this.StaticItemDeleteDelegate != null)
                    {
                        // Models that are neither static items nor control items match neither
                        // branch and are not deleted.
                        this.StaticItemDeleteDelegate(this.SelectedItemVm.ModelItem as TouchPageStaticItem);
                    }
                }
                else if (this.SelectedItemVm.ModelItem is TouchPageControlItem)
                {
                    if (this.ControlItemDeleteDelegate != null)
                    {
                        this.ControlItemDeleteDelegate(this.SelectedItemVm.ModelItem as TouchPageControlItem);
                    }
                }
            }

            else if (this.SelectedItemVmList != null)
            {
                if (this.TouchPageItemsDeleteDelegate != null)
                {
                    // The array is a snapshot, so the delegate may change the selection list while
                    // working through it.
                    this.TouchPageItemsDeleteDelegate(this.SelectedItemVmList.ToArray());
                }
            }
        }

        /// <summary>
        /// Any non-null selection enables deletion, even an empty multi-selection list.
        /// </summary>
        internal Boolean CanDeleteSelectedItems()
        {
            if (this.SelectedItemVm != null || this.SelectedItemVmList != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reacts to named changes on the project view model. It records the sender, refreshes the
        /// image paths, and then handles page switches, newly created items, tab changes, touch
        /// size, snap grid, layer visibility, controls visibility, palette changes and draw order.
        /// Senders that are not a ProjectViewModel, and empty property names, are ignored.
        /// </summary>
        public void ProjectVM_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            String propertyName = e.PropertyName;

            // The sender becomes the cached project view model. A sender of another type sets the
            // cache to null and ends the call.
            this._prjVm = sender as ProjectViewModel;

            if (this._prjVm != null)
            {
                if (String.IsNullOrEmpty(propertyName) == false)
                {
                    // Paths are refreshed on every named notification, before the branch-specific
                    // work, so loaders below always see current folders.
                    this.InternalImagePath = this._prjVm.GetInternalImagePath();
                    this.BkImagePath = this._prjVm.GetResourcesBgImagePath();

                    // The order here matters. The old selection and page subscription are dropped
                    // first, then the new page is stored and subscribed, and only then are
                    // background, static layers and controls loaded.
                    if (propertyName.Equals(this.propertyNameSelPage))
                    {
                        // First: Disconnect my Model(view) from my page model to free locations in UI
                        this.SelectedItemMain = null;

                        // Unsubscribing stops events from a page that is no longer selected from
                        // reloading collections. TouchPage_PropertyChanged also rejects them by
                        // comparing against SelectedPage.
                        if (this.SelectedPage != null)
                        {
                            this.SelectedPage.PropertyChanged -= this.TouchPage_PropertyChanged;
                        }

                        // Second: set to new selected page.
                        this.SelectedPage = this._prjVm.SelectedPage;

                        // LoadPageStaticItems runs before LoadPageControlItems, and SelectedPage
                        // is already set, which the link-menu loader relies on.
                        if (this.SelectedPage != null)
                        {
                            this.SelectedPage.PropertyChanged += this.TouchPage_PropertyChanged;

                            // Third: load all items from touchpage model
                            this.LoadBackground();
                            this.LoadPageStaticItems(this.SelectedPage, this._prjVm, false);
                            this.LoadPageControlItems(this.SelectedPage);
                        }
                        else
                        {
                            this.UpdateBkBrush();
                        }
                    }
                    else if (propertyName.Equals(this.propertyNameLastCreatedItem))
                    {
                        // Only a real change of the last created item triggers the selection
                        // update, so repeated notifications for the same item do nothing.
                        if (this.SelectedItemMain != this._prjVm.LastCreatedItem)
                        {
                            this.SelectedItemMain = this._prjVm.LastCreatedItem;

                            // After the next item is created and added to page touch layout,
                            // we need to update UI visuals from here now for newly selected model item,
                            // on "System render Thread" later...
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                // Temporary fix for WPF Input Refresh/"Enough elements rendered"/"OnKeyboardFocusWithinChange" warning, 
                                // bugfix for focusable for invalid oder not initialized content etc..
                                System.Threading.Thread.Sleep(150);

                                // The delayed work runs on a background task. Dispatcher.Invoke
                                // sends UpdateUIActiveItemState back to the UI thread, where event
                                // handlers can touch WPF elements.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    this.UpdateUIActiveItemState();
                                });
                            });
                        }
                    }
                    else if (propertyName.Equals(this.propertyNameSelTabIndex))
                    {
                        // Tab index 0 is page settings, 1 static objects, 2 controls, and 3 the
                        // project page. Other indices leave ActivePage unchanged.
                        switch (this._prjVm.SelectedTabIndex)
                        {
                            case 0:
                                this.ActivePage = ActivePage.PageSettings;
                                break;

                            case 1:
                                this.ActivePage = ActivePage.StaticObjects;
                                break;

                            case 2:
                                this.ActivePage = ActivePage.Controls;
                                break;

                            // Just for completeness
                            case 3:
                                this.ActivePage = ActivePage.ProjectPage;
                                break;

                            default:
                                break;
                        }
                    }
                    else if (propertyName.Equals(this.propertyTouchSize))
                    {
                        // TouchSize keeps the real aspect ratio for display, while the container
                        // below is forced square.
                        this.TouchSize = new Size(this._prjVm.TouchSize.Width, this._prjVm.TouchSize.Height);

                        // Force to square
                        // Update our Full View Container size
                        double dContainerSideLength = Math.Max(this._prjVm.TouchSize.Width, this._prjVm.TouchSize.Height);
                        // The square side is the larger touch dimension. For example, an 800x480
                        // touch size gives an 800x800 container.
                        FullViewContainerSize = new Size(dContainerSideLength, dContainerSideLength);
                    }
                    else if (propertyName.Equals("ShowSnapGrid"))
                    {
                        // Change VM for other project file settings
                        ShowSnapGrid = this._prjVm.ShowSnapGrid;
                    }
                    else if (propertyName.Equals("ShowStaticObjectsMask"))
                    {
                        // The project's mask uses bits 1, 2, 4 and 8 for image, line, border and
                        // text visibility.
                        this.UpdateStaticObjectsVisibility(this._prjVm.ShowStaticObjectsMask);
                    }
                    else if (propertyName.Equals("ShowHideControls"))
                    {
                        // Change VM for other project file settings
                        ShowHideControls = this._prjVm.ShowHideControls;
                    }
                    else if (propertyName.StartsWith("DefaultPalette"))
                    {
                        // Forward event on subchange of three pallet button colors
                        this.RaisePropertyChanged(propertyName);
                    }
                    else if (propertyName.Equals("StaticObjectsDrawOrder"))
                    {
                        // Only layer z-indices change. The collections are not reloaded.
                        this.LoadPageStaticItems(this.SelectedPage, this._prjVm, true);
                    }
                }
            }
        }


        /// <summary>
        /// Reloads whatever part of the selected page a page notification names. Names starting
        /// with "StaticItem" or "ControlItem" are parsed as enum values and reload that one
        /// collection, and the four background property names rebuild the brush. Notifications from
        /// other pages or other sender types are ignored.
        /// </summary>
        internal void TouchPage_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            StaticItemType changedStaticItemCollection = StaticItemType.StaticItemNone;
            ControlItemType changedControlItemCollection = ControlItemType.ControlItemNone;
            String sChangedProperty = null;

            PageContainer itemPage = null;

            if (sender != null)
            {
                // The exact type is required, so a sender derived from PageContainer is ignored.
                if (sender.GetType() == typeof(PageContainer))
                {
                    itemPage = sender as PageContainer;

                    // This guards against events from a page that was swapped out but is still
                    // subscribed.
                    if (itemPage != this.SelectedPage)
                    {
                        return;
                    }

                    if (String.IsNullOrEmpty(e.PropertyName) == false)
                    {
                        sChangedProperty = e.PropertyName;
                    }

                    if (sChangedProperty != null)
                    {
                        if (sChangedProperty.StartsWith("StaticItem"))
                        {
                            try
                            {
                                // The property name must equal a StaticItemType member name
                                // exactly. Enum.Parse throws ArgumentException otherwise, and the
                                // catch only logs it.
                                changedStaticItemCollection = (StaticItemType)Enum.Parse(typeof(StaticItemType), sChangedProperty);
                                this.LoadStaticCollection(itemPage, changedStaticItemCollection);
                            }
                            catch (Exception exc)
                            {
                                Console.Error.WriteLine(exc.ToString());
                            }
                        }
                        else if (sChangedProperty.StartsWith("ControlItem"))
                        {
                            try
                            {
                                // For example, "ControlItemSlider" reloads the slider list with
                                // initial false, which also raises RequestFocus.
                                changedControlItemCollection = (ControlItemType)Enum.Parse(typeof(ControlItemType), sChangedProperty);
                                this.LoadControlCollection(itemPage, changedControlItemCollection, false);
                            }
                            catch (Exception exc)
                            {
                                Console.Error.WriteLine(exc.ToString());
                            }
                        }
                        // Update page background color/image - we ignore ColorImage - file and Fill-Color values - event if not, we also do not know the changed type
                        else if (sChangedProperty == "PageBgOption" || sChangedProperty == propertyNameBkImageFilePath ||
                            sChangedProperty == "BgColorName" || sChangedProperty == propertyNamePageBgImageScaleMode)
                        {
                            // Any of the four background-related names rebuilds the whole brush,
                            // whichever detail changed.
                            this.UpdateBkBrush();
                        }
                    }
                }
            }
        }
        #endregion Copy, Paste Commands


        #region Misc Events

        /// <summary>
        /// Moving selected single item or multiselection by arrow key
        /// </summary>
        internal void MoveSelectedItemByArrowKey(MoveDirection direction)
        {
            // Moves the selection by one unit per key press. The sign and axis come from the
            // direction: Left gives -1 horizontal, Up -1 vertical, Down +1 vertical, and Right
            // keeps the defaults of +1 horizontal.
            int moveRate = 1;   // as same as touchdesigner.exe
            Boolean horzMove = true;
            Boolean bUpDownLeftright = true;

            Boolean multiSel = false;

            // With neither a single selection nor a multi-selection list, there is nothing to
            // move.
            if (this.SelectedItemVm == null && this.SelectedItemVmList == null)
            {
                return;
            }

            TouchPageItem itemSel = null;

            multiSel = IsMultiSelection();

            // No default value due FXCop warning..
            switch (direction)
            {
                // Right has no case. It is covered by the initial values horzMove true and
                // bUpDownLeftright true.
                case MoveDirection.Left:
                    bUpDownLeftright = false;
                    break;

                case MoveDirection.Up:
                    horzMove = false;
                    bUpDownLeftright = false;
                    break;

                case MoveDirection.Down:
                    horzMove = false;
                    break;
            }


            // As in Touchdesigner.exe
            if (bUpDownLeftright == false)
            {
                // Left and Up move toward the origin, so the unit step becomes -1.
                moveRate = moveRate * (-1);
            }

            // The single-item path clamps the new position into the container, so repeated key
            // presses stop at the edge.
            if (multiSel == false)
            {
                ItemViewModelBase itemVmSel = null;
                

                itemVmSel = this.SelectedItemVm;
                // This reads SelectedItemVm without a null check, which the earlier guard makes
                // safe only when SelectedItemVm is set.
                itemSel = this.SelectedItemVm.ModelItem;
                

                if (itemVmSel != null && itemSel != null)
                {
                    if (horzMove)
                    {
                        double d = 0.0;

                        d = itemVmSel.ItemPosX + moveRate;
                        // For example, ItemPosX 0 with a Left move gives -1, which the validator
                        // can correct back inside the container.
                        ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref d, itemSel.DimX, (double)itemSel.DimX, FullViewContainerSize.Width);

                        itemVmSel.ItemPosX = System.Convert.ToInt32(d);
                    }
                    else
                    {
                        double d = 0.0;

                        d = itemVmSel.ItemPosY + moveRate;
                        ItemVisibilityValidator.ValidateAndFixItemVisibilityVert(ref d, itemSel.DimY, (double)itemSel.DimY, FullViewContainerSize.Height);

                        itemVmSel.ItemPosY = System.Convert.ToInt32(d);
                    }
                }
            }
            // Multiselection with data context->VM was loaded successfully
            else
            {
                // Rect is a struct, so this check always passes and the block always runs.
                if (this.MultiSelectionBoundingRect != null)
                {
                    bool moveValidateRes = true;

                    if (horzMove)
                    {
                        // Check for visibility inside border of parent canvas
                        double dNextMboundHorz = this.MultiSelectionBoundingRect.Left  + moveRate;

                        // The whole group is tested by its bounding rectangle. If the validator
                        // reports false, no item moves and the rectangle stays where it was.
                        if (ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref dNextMboundHorz, this.MultiSelectionBoundingRect.Width, this.MultiSelectionBoundingRect.Width, this.FullViewContainerSize.Width) == false)
                        {
                            moveValidateRes = false;
                        }
                        else
                        {
                            this._multiSelectionBoundingRect.X = dNextMboundHorz;
                        }
                    }
                    else
                    {
                        double dNextMboundVert = this.MultiSelectionBoundingRect.Top + moveRate;

                        if (ItemVisibilityValidator.ValidateAndFixItemVisibilityHorz(ref dNextMboundVert, this.MultiSelectionBoundingRect.Height, this.MultiSelectionBoundingRect.Height, this.FullViewContainerSize.Height) == false)
                        {
                            moveValidateRes = false;
                        }
                        else
                        {
                            this._multiSelectionBoundingRect.Y = dNextMboundVert;
                        }
                    }

                    // Visibiltiy validation passed...
                    if (moveValidateRes == true)
                    {
                        // Every item shifts by the same unit step, which keeps the group's shape.
                        // The cached rectangle has already been moved to match.
                        foreach (ItemViewModelBase itemVm in this.SelectedItemVmList)
                        {
                            itemSel = itemVm.ModelItem;

                            if (horzMove)
                            {
                                itemVm.ItemPosX += moveRate;
                            }
                            else
                            {
                                itemVm.ItemPosY += moveRate;
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region Unsorted UI Event Handlers

        /// <summary>
        /// Updates selection borders after a click. The clicked border's name decides whether the
        /// static or control group is highlighted. With Ctrl or Shift the item joins the
        /// multi-selection in the group color. Without a modifier, an item outside the
        /// multi-selection replaces all selection as the single active item.
        /// </summary>
        internal void UpdateUIBorderSelection(Canvas canvas, Border border, Boolean multiSelection)
        {
            Boolean isStaticItem = false;
            Boolean isControlItem = false;

            String borderNameLocal;

            if (border != null )
            {
                borderNameLocal = border.Name;

                if (String.IsNullOrEmpty(borderNameLocal) == false)
                {
                    // The border name prefix is the only way this method tells static items from
                    // controls. Borders named otherwise leave the group state as it was.
                    if (borderNameLocal.StartsWith("BorderStatic") == true)
                    {
                        isStaticItem = true;
                        this.lastSelectedTouchItemGroupType = LastSelectedItemType.SelectedItemGroupStatic;
                    }
                    else if (borderNameLocal.StartsWith("BorderControl") == true)
                    {
                        isControlItem = true;
                        this.lastSelectedTouchItemGroupType = LastSelectedItemType.SelectedItemGroupControl;
                    }
                }
            }

            // With a null border, as after a click on empty canvas, the block still runs if a
            // group was last selected. This lets such clicks toggle the group highlight.
            if (isStaticItem == true || isControlItem == true || this.lastSelectedTouchItemGroupType != LastSelectedItemType.SelectedItemGroupNone)
            {
                // Could be refactored later - a little brittle with multiselection using ctrl/shift + click before and after simple clcik - maybe fixed for LastSelectedItemType..
                if (multiSelection == false && IsMultiSelection() == false)
                {
                    // Deactivate last selected non multiselection item
                    this.ClearSelectedItemBorder();
                }
                

                // Group highlighting is only changed while no multi-selection exists. During
                // multi-selection, the group brushes stay as they are.
                if (IsMultiSelection() == false)
                {
                    // Second point to deactivate last selected non multiselection group
                    if (isStaticItem == true ||
                        ( this.lastSelectedTouchItemGroupType == LastSelectedItemType.SelectedItemGroupStatic && this.lastSelectedTouchItemGroupTypeActive == false))
                    {
                        // To avoid unneccessary rebinding of unchanged Border Element
                        if (this.StaticItemBorderBrush == null) {
                            // A new brush is built only when none exists. Otherwise the existing
                            // brush is re-announced and the other group's brush is removed, so
                            // only one group appears highlighted.
                            Color c;

                            try
                            {
                                c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(Settings.Default.ObjectSelectionBorderColorName);
                            }
                            catch (Exception)
                            {
                                // Fallback for wrong settings color name or unfetchable from .Settings
                                byte[] colorBytes = BitConverter.GetBytes((uint)0x00FFFF00);
                                // BitConverter on a little-endian platform puts the lowest byte
                                // first, so bytes 2, 1 and 0 give the constant's 0xRRGGBB parts as
                                // red, green and blue.
                                c = Color.FromRgb(colorBytes[2], colorBytes[1], colorBytes[0]);
                            }
      
                            this.StaticItemBorderBrush = (new SolidColorBrush(c));
                        }
                        else
                        {
                            // As second fallback for very special scenarios if brushes draw update is needed
                            this.RaisePropertyChanged("StaticItemBorderBrush");
                            // Re-raising the notification makes bindings redraw with the unchanged
                            // brush, and nulling the control brush keeps the two groups exclusive.
                            ControlItemBorderBrush = null;
                        }

                        this.lastSelectedTouchItemGroupType = LastSelectedItemType.SelectedItemGroupStatic;

                        if (isStaticItem == true)
                        {
                            this.lastSelectedTouchItemGroupTypeActive = true;
                        }
                        else
                        {
                            // Without a clicked item, the active flag alternates. For example,
                            // after a static item click the flag is true, a first empty-canvas
                            // click makes it false with no highlight, and a second draws the
                            // static highlight again and sets it true.
                            this.lastSelectedTouchItemGroupTypeActive = !this.lastSelectedTouchItemGroupTypeActive;
                        }
                    }
                    else if (isControlItem == true ||
                        (this.lastSelectedTouchItemGroupType == LastSelectedItemType.SelectedItemGroupControl && this.lastSelectedTouchItemGroupTypeActive == false))
                    {
                        // To avoid unneccessary rebinding of unchanged Border Element
                        if (this.ControlItemBorderBrush == null) {
                            Color c;

                            try
                            {
                                c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(Settings.Default.ObjectSelectionBorderColorName);
                            }
                            catch (Exception)
                            {
                                // Fallback for wrong settings color name or unfetchable from .Settings
                                byte[] colorBytes = BitConverter.GetBytes((uint)0x00FFFF00);
                                c = Color.FromRgb(colorBytes[2], colorBytes[1], colorBytes[0]);
                            }

                            this.ControlItemBorderBrush = (new SolidColorBrush(c));
                        }
                        else
                        {
                            // As second fallback for very special scenarios if brushes draw update is needed
                            this.RaisePropertyChanged("ControlItemBorderBrush");
                            this.StaticItemBorderBrush = null;
                        }

                        this.lastSelectedTouchItemGroupType = LastSelectedItemType.SelectedItemGroupControl;

                        if (isControlItem == true)
                        {
                            this.lastSelectedTouchItemGroupTypeActive = true;
                        }
                        else
                        {
                            this.lastSelectedTouchItemGroupTypeActive = !this.lastSelectedTouchItemGroupTypeActive;
                        }
                    }
                    else
                    {
                        // No group qualified, so the next call starts with the flag false and will
                        // highlight the last group.
                        this.lastSelectedTouchItemGroupTypeActive = false;
                    }
                }


                if (canvas != null && border != null)
                {
                    // The clicked canvas must carry an ItemViewModelBase as its DataContext.
                    // Otherwise no item selection changes.
                    ItemViewModelBase itv = (canvas.DataContext as ItemViewModelBase);

                    // Hack: We don't need to nullify current item selection in multiple multiselect mode 
                    // (CTRL multiple clicks or SHIFT multiple clicks) because it is already part of the multiselection...
                    if (itv != null)
                    {
                        // Modifier clicks first move an existing single selection into the
                        // multi-selection. This lets Ctrl+click on a second item build a group
                        // that also holds the first one.
                        if (multiSelection)
                        {
                            Color c;

                            byte[] colorBytes;

                            try
                            {
                                c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(Settings.Default.ObjectGroupSelectionBorderColorName);
                            }
                            catch (Exception)
                            {
                                // Fallback for wrong settings color name or unfetchable from .Settings
                                colorBytes = BitConverter.GetBytes((uint)0x0000FF00);
                                c = Color.FromRgb(colorBytes[2], colorBytes[1], colorBytes[0]);
                            }

                            SolidColorBrush selectionBrush = new SolidColorBrush(c);

                            // Hack: First element of a multiselection (done by multiple ctrl+clicks is already selected)
                            if (this.SelectedItemVm != null)
                            {
                                // The single item gets the group color, is added to the list, and
                                // stops being the single selection, so the two selection states do
                                // not overlap.
                                this.SelectedItemVm.SelectedItemBorderBrush = selectionBrush;
                                this.AddMultiSelection(this.SelectedItemVm);

                                this.ClearSelectedItemVm();
                            }

                            itv.SelectedItemBorderBrush = selectionBrush;

                            this.AddMultiSelection(itv);
                        }
                        else
                        {
                            // A plain click on an item already in the multi-selection keeps the
                            // group as it is. Only a click on an item outside it replaces the
                            // selection.
                            if (this.IsItemInMultiSelection(itv) == false)
                            {
                                this.ClearMultiSelection();

                                Color c;
                                byte[] colorBytes;

                                try
                                {
                                    c = (Color)System.Windows.Media.ColorConverter.ConvertFromString(Settings.Default.ObjectActiveSelectionBorderColorName);
                                }
                                catch (Exception)
                                {
                                    // Fallback for wrong settings color name or unfetchable from .Settings
                                    colorBytes = BitConverter.GetBytes((uint)0x00FF0000);
                                    // BitConverter on a little-endian platform puts the lowest
                                    // byte first, so bytes 2, 1 and 0 give the constant's 0xRRGGBB
                                    // parts as red, green and blue.
                                    c = Color.FromRgb(colorBytes[2], colorBytes[1], colorBytes[0]);
                                }

                                // actually we could omit this brush as we could hard-binded XAML directly to the generic type brush..
                                SolidColorBrush brushSelectedItemVm = new SolidColorBrush(c);


                                itv.SelectedItemBorderBrush = brushSelectedItemVm;

                                // Setting both the view model and the model makes the item the
                                // single selection, and both setters refresh the command states.
                                this.SelectedItemVm = itv;

                                this.SelectedItemMain = itv.ModelItem;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>  
        /// Occurs when a canvas having item changes is pressed.  
        /// Item state change procedure is as follow.  
        ///   1. Canvas borderless state
        ///   2. Select item -> bordered state
        ///   3. Publish selected item to other than "Page Setting" tab(except in changing state)
        ///   4. Synchronize changes(Layout <-> Page setting tab)
        /// </summary>
        public void OnCanvasSelect(Object sender, MouseButtonEventArgs e)
        {
            // A sender that is not a Canvas is treated like a click on empty space.
            Canvas sendCanvas = sender as Canvas;

            // Focus is requested on every click, so arrow-key moves reach this view model's
            // handlers afterwards.
            this.RequestFocus(this, null);

            if (sendCanvas == null)
            {
                // Hack: Shift + Click delegate from root issue!
                if (MouseButtonState.Pressed == e.LeftButton)
                {
                    // Only a left button press clears the selection. Other buttons on empty space
                    // leave it unchanged.
                    this.ClearAllItemBorderAndSelection();

                    this.UpdateUIBorderSelection(null, null, false);
                }

                return;
            }

            // A Canvas is not focusable by default. It is made focusable here so the Focus call
            // below can succeed.
            sendCanvas.Focusable = true;

            Border border;
            String sCanvasName;

            Point pt = e.GetPosition(sendCanvas);

            Console.Error.WriteLine("OnCanvasSelect: " + pt);

            sCanvasName = sendCanvas.Name;

            if (String.IsNullOrEmpty(sCanvasName) == false)
            {
                // not graceful and optimized... but root canvas may contain custom items!!

                if (sCanvasName.Equals("root") || sCanvasName.Equals("item_root"))
                {
                    // A left button press on a root canvas clears everything and then calls
                    // UpdateUIBorderSelection with nulls, which may toggle the group highlight.
                    if (MouseButtonState.Pressed == e.LeftButton)
                    {
                        this.ClearAllItemBorderAndSelection();

                        this.UpdateUIBorderSelection(null, null, false);
                    }

                    // Marking the event handled stops it from reaching outer elements and
                    // triggering the same clearing again.
                    e.Handled = true;
                    return;
                }
            }

            // First ensure even pressed canvas gets focus so we can easily get our keyboard events at parent container/view

            sendCanvas.Focus();
            // Handled here so parent elements do not process this item click as a click on empty
            // canvas.
            e.Handled = true;

            // Clean border of after-selected item and set border to selected item - which is found by data context object or fallback to tag also

            object itemContext = sendCanvas.DataContext;

            TouchPageItem touchPageItem = null;

            // Preferred way by model wrapper of type ItemViewModelBase - we use Control and TouchPageItem as for now to switch item classes.,
            // this needs to be refactored or use view model for all item types...
            if (typeof(ItemViewModelBase).IsAssignableFrom(itemContext.GetType()))
            {
                // The model behind the clicked view model is used only for the tab check below.
                touchPageItem = (itemContext as ItemViewModelBase).ModelItem;
            }
            // Drawback: Direct usage of controls or TouchPageItem might hide problems with data exchange between View and ViewModel - must we keep it...?
            else
            {
                touchPageItem = itemContext as TouchPageItem;

                // A canvas whose DataContext is not an ItemViewModelBase is rejected with an
                // InvalidOperationException before any selection changes.
                throw new InvalidOperationException("Usage of static objects and control w/o view model is not allowed as from now!");
            }



            // Hack: Check if item is of current item tab - clear current selection if it is another tab.

            if (this.ActivePage.Equals(ActivePage.StaticObjects))
            {
                // On the static objects tab, clicking a control clears all selection, and on the
                // controls tab, clicking a static item does the same. The click then goes on to
                // select the item.
                if (touchPageItem is TouchPageStaticItem == false)
                {
                    this.ClearAllItemBorderAndSelection();
                }
            }
            else if (this.ActivePage.Equals(ActivePage.Controls))
            {
                if (touchPageItem is TouchPageControlItem == false)
                {
                    this.ClearAllItemBorderAndSelection();
                }
            }


            // Parent of current canvas must be border element...
            border = (sendCanvas.Parent as Border);

            // When the canvas is not placed directly in a Border, the border is searched by name
            // prefix, as in FindSelectedBorder.
            if (border == null)
            {
                // Fallback - and itemContext must be of type model.TouchPageItem..., now with view model its type wrapped - so most time this fails!
                String[] borderNameFilter = { "BorderStatic", "BorderControl" };

                border = MyLogicalTreeHelper.FindUniqueUIElementByName<Border>(
                                                        sendCanvas,
                                                        borderNameFilter,
                                                        MyLogicalTreeHelper.StringFilterMode.StartsWith);
            }

            Boolean multiSelection = false;

            // Ctrl or Shift held during the click, or both, make it a multi-selection click.
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
            {
                multiSelection = true;
            }


            // This runs for every item click, after the tab check may already have cleared the
            // previous selection.
            this.UpdateUIBorderSelection(sendCanvas, border, multiSelection);


            // After a modifier click, the clicked item lives only in the multi-selection, so no
            // single selected item remains.
            if (multiSelection) {
                this.ClearSelectedItemVm();
            }
        }
        #endregion

        /// <summary>
        /// This tracks which item group, static or control, last got a group border.
        /// UpdateUIBorderSelection uses it to toggle the group highlight.
        /// </summary>
        private enum LastSelectedItemType : int
        {
            /// <summary>
            /// The default value, used when neither group is highlighted or the active tab has no
            /// item group.
            /// </summary>
            SelectedItemGroupNone = 0,
            SelectedItemGroupStatic = 1,
            SelectedItemGroupControl = 2,
        }

        /// <summary>
        /// Invoked by DeleteSelectedItems for a single selected control model.
        /// </summary>
        public delegate void TouchLayoutControlItemDeleteHandler(TouchPageControlItem item);

        /// <summary>
        /// Takes the items with their page positions, plus a flag that this class always passes as
        /// false.
        /// </summary>
        public delegate void TouchLayoutItemCopyHandler(TouchPageItemWithPosition[] items, bool directCopy);

        /// <summary>
        /// Takes the active tab and a list that the handler must fill with the clones it inserted.
        /// Paste reads that list right after the call.
        /// </summary>
        public delegate void TouchLayoutItemPasteHandler(ActivePage activePage, List<TouchPageItem> pasteClones);

        /// <summary>
        /// Invoked by DeleteSelectedItems for a single selected static model.
        /// </summary>
        public delegate void TouchLayoutStaticItemDeleteHandler(TouchPageStaticItem item);

        /// <summary>
        /// Receives a snapshot array of the multi-selection's view models to delete in one call.
        /// </summary>
        public delegate void TouchLayoutTouchPageItemsDeleteHandler(ItemViewModelBase[] items);

        /// <summary>
        /// Takes a horizontal and a vertical position as doubles.
        /// </summary>
        public delegate void UpdateCursorPosHandler(double posX, double posY);
    }
}
