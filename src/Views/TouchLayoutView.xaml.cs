/*
 * The code-behind for the touch layout editor surface. It turns keyboard shortcuts and mouse drag
 * gestures into calls on the TouchLayoutViewModel held in DataContext. A key-down handler sits on
 * the hosting window while the view is loaded. A drag starts from the press point saved by the
 * preview mouse-down handler once movement crosses the drag threshold, and a cursor popup shows
 * the dragged items. The drop handler then copies the item (Ctrl) or moves it by the mouse delta.
 * The press position and the mouse-to-item offset fields are shared by these handlers, so they
 * must be set in that order: press, then StartDrag, then drop.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TouchDesigner.Controls.ViewModels;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Views
{
    public partial class TouchLayoutView : UserControl
    {
        #region Fields

        /// <summary>
        /// Data format key under which StartDrag stores the dragged canvas. panel_DragOver only
        /// accepts drags that carry this key, and panel_Drop reads the source element back through
        /// it.
        /// </summary>
        public const string DragSourceObjectName = "TouchLayoutView_Drag_Object";

        /// <summary>
        /// Set by StartDrag to the selected item's border and canvas. The border is the DoDragDrop
        /// source, and UpdateCursorPopup reads its rendered size for a single selection.
        /// </summary>
        private Border selectedBorder;
        private Canvas selectedCanvas;
        /// <summary>
        /// Filled by UpdateCursorPopup with one DragObjectVisualInfo per dragged item. It is
        /// cleared each time the popup contents are rebuilt and whenever the popup is hidden.
        /// </summary>
        private ObservableCollection<DragObjectVisualInfo> observableSelectedDragObjects;

        /// <summary>
        /// Mouse position relative to this view at the last left-button press. The drag threshold
        /// test and the drop delta are both measured from it.
        /// </summary>
        private Double dMouseStartPosX;
        private Double dMouseStartPosY;
        /// <summary>
        /// Distance from the press point to the top-left of the dragged item, or of the
        /// multi-selection bounding rect, computed in StartDrag. Subtracting it keeps the grab
        /// point: pressing at (130,80) on an item at (100,50) gives (30,20), so a copy dropped at
        /// (300,200) lands at (270,180).
        /// </summary>
        private Double dMouseCanvasOffsetX;
        private Double dMouseCanvasOffsetY;

        /// <summary>
        /// Window the key down handler is currently attached to, kept so it can be removed again.
        /// </summary>
        private Window keyBoardListenerWindow;

        /// <summary>
        /// True from the start of StartDrag until it returns, so panel_PreviewMouseMove cannot
        /// start a second drag while one is running.
        /// </summary>
        bool isDragging = false;
        #endregion

        #region Properties

        public ObservableCollection<DragObjectVisualInfo> ObservableSelectedDragObjects
        {
            get { return observableSelectedDragObjects; }
            set { observableSelectedDragObjects = value; }
        }

        public Border SelectedBorder { get => selectedBorder; set => selectedBorder = value; }
        public Canvas SelectedCanvas { get => selectedCanvas; set => selectedCanvas = value; }
        public bool IsDragging { get => isDragging; set => isDragging = value; }

        #endregion

        #region Constructor
        public TouchLayoutView()
        {
            // The drag rectangle collection exists before InitializeComponent runs, so it is never
            // null once the markup is loaded.
            ObservableSelectedDragObjects = new ObservableCollection<DragObjectVisualInfo>();
            InitializeComponent();

            RegisterKeyBoardListener();
            RegisterMouseListener();
            // RequestFocus is hooked only if DataContext is already a TouchLayoutViewModel at this
            // point; a DataContext assigned later is not subscribed here.
            TouchLayoutViewModel vm = this.DataContext as TouchLayoutViewModel;
            if (vm != null)
            {
                vm.RequestFocus += RequestFocus;
            }
        }
        #endregion

        #region interface methods

        internal void RegisterKeyBoardListener()
        {
            // Attached to the hosting window with handledEventsToo true while the view is loaded,
            // so key presses reach this handler even when a child marked them handled.
            Loaded += (s, e) => AttachKeyBoardListener();
            Unloaded += (s, e) => DetachKeyBoardListener();
        }

        /// <summary>
        /// Detaching first means repeated Loaded events never stack a second handler. If no
        /// ancestor Window is found, the view gets no keyboard shortcuts.
        /// </summary>
        private void AttachKeyBoardListener()
        {
            DetachKeyBoardListener();
            keyBoardListenerWindow = MyLogicalTreeHelper.FindAncestor<Window>(this);
            if (keyBoardListenerWindow != null)
            {
                keyBoardListenerWindow.AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(KeyDownHandler), true);
            }
        }

        /// <summary>
        /// RemoveHandler matches the handler added in AttachKeyBoardListener because both delegates
        /// wrap the same method on the same instance. Clearing the field makes a second call a
        /// no-op.
        /// </summary>
        private void DetachKeyBoardListener()
        {
            if (keyBoardListenerWindow != null)
            {
                keyBoardListenerWindow.RemoveHandler(Keyboard.KeyDownEvent, new KeyEventHandler(KeyDownHandler));
                keyBoardListenerWindow = null;
            }
        }

        /// <summary>
        /// Every preview mouse move over the view forwards the pointer position to the view model's
        /// cursor delegate via UpdateCursorStatus.
        /// </summary>
        internal void RegisterMouseListener()
        {
            Mouse.AddPreviewMouseMoveHandler(this, MouseMoveHandler);
        }

        #endregion

        #region  Events

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            UpdateCursorStatus(e);
        }
        /// <summary>
        /// Returns true when keyboard focus is on this view, on an element whose logical ancestor
        /// is this view, or on this view's direct parent. Paste and Delete are acted on only in
        /// these cases.
        /// </summary>
        private bool IsKeyboardFocusInFrameWorkElement()
        {
            bool result = false;
            FrameworkElement focusedElement = Keyboard.FocusedElement as FrameworkElement;
            if (focusedElement != null)
            {
                if (this == focusedElement)
                {
                    result = true;
                }
                else if (this == MyLogicalTreeHelper.FindAncestor<TouchLayoutView>(focusedElement))
                {
                    result = true;
                }
                else if (this.Parent == focusedElement)
                {
                    result = true;
                }
            }
            return result;
        }
        // Event Handler for KeyBoard
        private void KeyDownHandler(Object sender, KeyEventArgs e)
        {
            // The handler classifies the key in three steps: a window filter, then the copy,
            // paste, delete and escape shortcuts, then a source check that only arrow keys must
            // pass.
            bool handleKeyEvent = false;
            bool bUpDownLeftRight = false;
            bool bKeyCopy = false;
            bool bKeyPaste = false;
            bool bKeyDelete = false;
            bool bKeyEscape = false;

            MoveDirection direction = MoveDirection.NoMove;

            // Only key events raised on this view's own top-level window are handled here.
            Window topparent = MyLogicalTreeHelper.FindAncestor<Window>(this);
            // The handler was added on the window found at load time. If this view's current
            // window is a different one, the key is ignored.
            if ((topparent != null) && (topparent != sender))
            {
                //handle key event only if called from topLevel window
                //ignore every child window
                return;
            }

            if (e.Key == Key.Escape)
            {
                bKeyEscape = true;
            }
            else if (e.Key == Key.Delete)
            {
                bKeyDelete = true;
            }
            else if ((e.Key == Key.C) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                bKeyCopy = true;
            }
            else if ((e.Key == Key.V) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                bKeyPaste = true; ;
            }

            // For any key other than the four shortcuts, the event source must be exactly of type
            // TouchLayoutView; a derived type or child element returns early.
            if (!bKeyCopy && !bKeyPaste && !bKeyDelete && (!bKeyEscape))
            {
                //copy and paste shortcut should always work
                if (e.Source == null)
                {
                    return;
                }
                if (e.Source.GetType() != typeof(TouchLayoutView))
                {
                    return;
                }
                if (e.OriginalSource == null)
                {
                    return;
                }
                // Once the source check passes, handleKeyEvent ends up true, and the key goes on
                // to the arrow test.
                if (e.OriginalSource.GetType() == typeof(Canvas))
                {
                    Canvas c = e.OriginalSource as Canvas;
                    if (c is Canvas)
                    {
                        if (!string.IsNullOrEmpty(c.Name))
                        {
                            if (c.Name.Equals("Canvas"))
                            {
                                handleKeyEvent = true;
                            }

                        }
                    }
                }
                handleKeyEvent = true;
            }

            // Only the four arrow keys map to a direction; any other key leaves NoMove and falls
            // through with nothing done.
            if (handleKeyEvent)
            {
                if (e.Key == Key.Up)
                {
                    direction = MoveDirection.Up;
                    bUpDownLeftRight = true;
                }
                else if (e.Key == Key.Down)
                {
                    direction = MoveDirection.Down;
                    bUpDownLeftRight = true;
                }
                else if (e.Key == Key.Left)
                {
                    direction = MoveDirection.Left;
                    bUpDownLeftRight = true;
                }
                else if (e.Key == Key.Right)
                {
                    direction = MoveDirection.Right;
                    bUpDownLeftRight = true;
                }
            }

            if (bUpDownLeftRight)
            {
                if (direction != MoveDirection.NoMove)
                {
                    TouchLayoutViewModel touchLayoutViewModel = this.DataContext as TouchLayoutViewModel;
                    if (touchLayoutViewModel != null)
                    {
                        // The view model moves the selection one step. Handled is set even without
                        // a view model, so the arrow key stops routing here.
                        touchLayoutViewModel.MoveSelectedItemByArrowKey(direction);
                    }
                    e.Handled = true;
                    return;
                }
            }
            else if (bKeyEscape)
            {
                //ESC key
                ClearSelectedionAll();
                return;
            }
            else if (bKeyCopy)
            {
                // Ctrl+C copies regardless of where focus is, and the event is marked handled.
                CopySelectedItemsForPaste();
                e.Handled = true;
                return;
            }
            else if (bKeyPaste)
            {
                /*if paste should work in different tab for exactly one active item ()
                  * must be changed to this.parent.focus or something else
                 * right now only if it had an input layout control
                 */
                bKeyPaste = false;
                // Ctrl+V pastes only when focus is in or around this view (see
                // IsKeyboardFocusInFrameWorkElement); otherwise the event stays unhandled for
                // others.
                bKeyPaste = IsKeyboardFocusInFrameWorkElement();
                if (bKeyPaste)
                {
                    Paste();
                    e.Handled = true;
                    return;
                }
            }
            else if (bKeyDelete)
            {
                bKeyDelete = false;
                // Delete follows the same focus rule as paste, but the event is not marked handled
                // even when items are deleted.
                bKeyDelete = IsKeyboardFocusInFrameWorkElement();
                if (bKeyDelete)
                {
                    DeleteSelectedItems();
                }
            }
        }


        /// <summary>
        /// Event-shaped overload so the method can be subscribed directly to an EventHandler.
        /// </summary>
        internal void UpdateUIActiveItemState(object sender, EventArgs e)
        {
            UpdateUIActiveItemState();
        }

        /// <summary>
        /// Finds the canvas of the selected model item and its border, redraws the selection
        /// without a focus request, then gives that canvas keyboard focus. DataContext must be a
        /// TouchLayoutViewModel here.
        /// </summary>
        internal void UpdateUIActiveItemState()
        {
            Canvas canvas = null;
            Border selectedBorder = null;

            TouchLayoutViewModel viewModel = this.DataContext as TouchLayoutViewModel;

            this.ApplyTemplate();  //ensure all child are up to date and will be searched in FindSelectedCanvasByModel

            canvas = viewModel.FindSelectedCanvasByModel(this);
            selectedBorder = viewModel.FindSelectedBorder(canvas);

            if (selectedBorder != null)
            {
                //don't request focus
                viewModel.UpdateUIBorderSelection(canvas, selectedBorder, false);

                // Focus only succeeds on a focusable element, so Focusable is set first.
                canvas.Focusable = true;
                canvas.Focus();
            }
        }

        private void UpdateCursorPopup(MouseEventArgs e, bool updateBrush)
        {
            Double X = 0;
            Double Y = 0;
            // With no selected page there is nothing to show, so the popup is left as it is.
            if ((DataContext as TouchLayoutViewModel).SelectedPage == null) { return; } 
            X = e.GetPosition(this).X;
            Y = e.GetPosition(this).Y;

            UpdateCursorPopup(X, Y, updateBrush);
        }
        private void UpdateCursorPopup(DragEventArgs e)
        {
            Double X = 0;
            Double Y = 0;

            X = e.GetPosition(this).X;
            Y = e.GetPosition(this).Y;

            UpdateCursorPopup(X, Y, false);
        }


        //popup has absolute size
        //absolute positions
        // brush has relative positions relative to cursor
        private void UpdateCursorPopup(Double dPosX, Double dPosY, Boolean updateBrush)
        {
            Double width = 0;
            Double height = 0;
            TouchLayoutViewModel vm = DataContext as TouchLayoutViewModel;
            if ((CursorPopup != null) && (vm != null))
            {
                Popup popUpCursor = CursorPopup as Popup;
                if (popUpCursor != null)
                {
                    if (dPosX < 0)
                    {
                        dPosX = 0;
                    }
                    if (dPosY < 0)
                    {
                        dPosY = 0;
                    }

                    popUpCursor.HorizontalOffset = (dPosX - dMouseCanvasOffsetX);
                    popUpCursor.VerticalOffset = (dPosY - dMouseCanvasOffsetY);

                    if (updateBrush)
                    {
                        ObservableSelectedDragObjects.Clear();
                        if (SelectedBorder != null)
                        {
                            // Scroll offsets are negated so absolute item positions shift into the
                            // visible area. If the parent ScrollViewer is scrolled down by 100,
                            // each rectangle moves up by 100.
                            ScrollViewer canvasScrollViewer = this.Parent as ScrollViewer;
                            Double currentTabScrollViewerOffsetX = 0.0d;
                            Double currentTabScrollViewerOffsetY = 0.0d;
                            if (canvasScrollViewer != null)
                            {
                                currentTabScrollViewerOffsetX = canvasScrollViewer.ContentHorizontalOffset * (-1);
                                currentTabScrollViewerOffsetY = canvasScrollViewer.ContentVerticalOffset * (-1);
                            }

                            bool multiSelectionAdded = false;

                            // For a multi-selection, the popup takes the bounding rect's size, and
                            // each item rectangle carries the rect's left/top as its reference.
                            // Each rectangle is 2 units wider and taller than its item.
                            if (vm.IsMultiSelection())
                            {
                                Rect MultiSelectionBounds = vm.MultiSelectionBoundingRect;
                                if (!vm.MultiSelectionBoundingRect.IsEmpty)
                                {

                                    width = vm.MultiSelectionBoundingRect.Width;
                                    height = vm.MultiSelectionBoundingRect.Height;


                                    foreach (ItemViewModelBase itemViewModelBase in vm.SelectedItemVmList)
                                    {

                                        if (itemViewModelBase != null)
                                        {
                                            if (itemViewModelBase.ModelItem != null)
                                            {

                                                TouchPageItem modelItem = itemViewModelBase.ModelItem;
                                                DragObjectVisualInfo objectInfo = new DragObjectVisualInfo((Double)modelItem.PosX,
                                                                           (Double)modelItem.PosY,
                                                                           (Double)modelItem.DimX + 2,
                                                                           (Double)modelItem.DimY + 2,
                                                                           vm.MultiSelectionBoundingRect.Left,
                                                                           vm.MultiSelectionBoundingRect.Top);
                                                objectInfo.OffsetAbsolutePosition(currentTabScrollViewerOffsetX, currentTabScrollViewerOffsetY); ;

                                                ObservableSelectedDragObjects.Add(objectInfo);
                                            }
                                        }
                                    }

                                    multiSelectionAdded = true;
                                }
                            }

                            // Used for a single selection and also when the multi-selection
                            // bounding rect is empty. The size then comes from the border's
                            // rendered ActualWidth/ActualHeight.
                            if (!multiSelectionAdded)
                            {
                                width = SelectedBorder.ActualWidth;
                                height = SelectedBorder.ActualHeight;

                                if (vm.SelectedItemVm != null)
                                {
                                    if (vm.SelectedItemVm.ModelItem != null)
                                    {
                                        TouchPageItem modelItem = vm.SelectedItemVm.ModelItem;
                                        DragObjectVisualInfo objectInfo = new DragObjectVisualInfo((Double)modelItem.PosX,
                                                                   (Double)modelItem.PosY,
                                                                   (Double)modelItem.DimX + 2,
                                                                   (Double)modelItem.DimY + 2);
                                        objectInfo.OffsetAbsolutePosition(currentTabScrollViewerOffsetX, currentTabScrollViewerOffsetY);
                                        ObservableSelectedDragObjects.Add(objectInfo);
                                    }
                                }
                            }

                            // The popup is opened only on this brush-update path; later calls
                            // without updateBrush just move it.
                            popUpCursor.Width = width;
                            popUpCursor.Height = height;
                            popUpCursor.IsOpen = true;
                            popUpCursor.StaysOpen = true;
                            popUpCursor.Placement = PlacementMode.Relative;
                            Console.WriteLine("Show Popup with X/Y - Width/Height:" + dPosX + " / " + dPosY + " - " + width + " / " + height);

                            //size must be updated here to lock to maximum width and height
                            //otherwiese the brush could be more then widthand height
                            //and leads to unexpected rendering errors of popup content
                            popUpCursor.Width = width;
                            popUpCursor.Height = height;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the popup by zeroing its offsets and size, detaching the named VisualBrush and
        /// clearing the drag rectangles. caller is filled with the calling member's name unless one
        /// is passed explicitly, and it only feeds the console message.
        /// </summary>
        private void HideAnResetCursorPopup([System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            if (CursorPopup != null)
            {
                Popup popUpCursor = CursorPopup as Popup;
                if (popUpCursor != null)
                {
                    popUpCursor.HorizontalOffset = 0;
                    popUpCursor.VerticalOffset = 0;

                    VisualBrush popupVisBrush = CursorPopup.FindName("VisBrush") as VisualBrush;
                    if (popupVisBrush != null)
                    {
                        popupVisBrush.Visual = null;
                        popUpCursor.Width = 0;
                        popUpCursor.Height = 0;
                    }
                    ObservableSelectedDragObjects.Clear();

                    popUpCursor.Width = 0;
                    popUpCursor.Height = 0;

                    string strDebug = "HideAndResetCursorPopup ";

                    if (caller != null)
                    {
                        strDebug += " - called by " + caller;
                    }
                    Console.WriteLine(strDebug);
                }
            }
        }

        /// <summary>
        /// Both overloads take the position relative to this view and pass it to
        /// UpdateCursorStatus(Double, Double).
        /// </summary>
        private void UpdateCursorStatus(MouseEventArgs e)
        {
            Double X = 0;
            Double Y = 0;
            X = e.GetPosition(this).X;
            Y = e.GetPosition(this).Y;

            UpdateCursorStatus(X, Y);
        }
        private void UpdateCursorStatus(DragEventArgs e)
        {
            Double X = 0;
            Double Y = 0;

            X = e.GetPosition(this).X;
            Y = e.GetPosition(this).Y;

            UpdateCursorStatus(X, Y);
        }

        /// <summary>
        /// The view model's cursor delegate is optional; without it, or without a view model, the
        /// position is dropped.
        /// </summary>
        private void UpdateCursorStatus(Double dPosX, Double dPosY)
        {
            TouchLayoutViewModel viewModel = DataContext as TouchLayoutViewModel;
            if ((viewModel != null) && (viewModel.UpdateCursorPosDelegate != null))
            {
                viewModel.UpdateCursorPosDelegate(dPosX, dPosY);
            }
        }

        /// <summary>
        /// A click on an item's canvas, or on the root canvas, selects through the view model.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as TouchLayoutViewModel)?.OnCanvasSelect(sender, e);
        }

        /// <summary>
        /// Gives this view keyboard focus, which makes IsKeyboardFocusInFrameWorkElement true so
        /// Ctrl+V and Delete take effect. It is raised by the view model through RequestFocus.
        /// </summary>
        private void RequestFocus()
        {
            Keyboard.Focus(this);
        }

        private void RequestFocus(object sender, EventArgs e)
        {
            RequestFocus();
        }
        #endregion

        #region Commands

        /// <summary>
        /// The command methods forward to the view model and do nothing when DataContext is not a
        /// TouchLayoutViewModel; Paste calls through without that check.
        /// </summary>
        void CopySelectedItemsForPaste()
        {
            TouchLayoutViewModel viewModel = this.DataContext as TouchLayoutViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.CopySelectedItemsForPaste();
        }

        void Paste()
        {
            TouchLayoutViewModel viewModel = this.DataContext as TouchLayoutViewModel;
            viewModel.Paste();
        }
        void DeleteSelectedItems()
        {
            TouchLayoutViewModel viewModel = this.DataContext as TouchLayoutViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.DeleteSelectedItems();
        }

        void ClearSelectedionAll()
        {
            TouchLayoutViewModel viewModel = this.DataContext as TouchLayoutViewModel;
            if (viewModel == null)
            {
                return;
            }
            viewModel.ClearAllItemBorderAndSelection();
        }
        #endregion

        #region drag and drop

        /// <summary>
        /// The selection is cleared only when DataContext is a ControlImageAndTextEditViewModel.
        /// The popup reset is run synchronously on the application dispatcher.
        /// </summary>
        void ClearDragSourceAndVisualization()
        {
            ControlImageAndTextEditViewModel controlImageAndTextEditViewModel = this.DataContext as ControlImageAndTextEditViewModel;
            if (controlImageAndTextEditViewModel != null)
            {
                controlImageAndTextEditViewModel.ClearSelcetion();
            }
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                HideAnResetCursorPopup("ClearDragSourceAndVisualization");
            });
        }
        /// <summary>
        /// Picks the dragged item: the first multi-selection item or the single selected one. It
        /// aborts with cleanup if there is none. The drag runs only if a selected border is found.
        /// DoDragDrop blocks until drop or cancel, and cleanup then runs on every path.
        /// </summary>
        private void StartDrag(MouseEventArgs e)
        {
            IsDragging = true;
            SelectedCanvas = null;
            SelectedBorder = null;
            TouchPageItem pageItem = null;
            ItemViewModelBase itemViewModelBase = null;

            TouchLayoutViewModel viewModel = this.DataContext as TouchLayoutViewModel;
            if (viewModel != null)
            {
                if (viewModel.IsMultiSelection())
                {
                    if ((itemViewModelBase = viewModel.GetFirstMultiSelectionItemVm()) != null)
                    {
                        pageItem = itemViewModelBase.ModelItem;
                    }
                }
                else
                {
                    if ((itemViewModelBase = viewModel.SelectedItemVm) != null)
                    {
                        pageItem = itemViewModelBase.ModelItem;
                    }
                }
            }

            if ((itemViewModelBase == null) || (pageItem == null))
            {
                ClearDragSourceAndVisualization();
                IsDragging = false;
                return;
            }


            // The canvas is looked up through the view model; without it SelectedBorder stays null
            // and no drag happens.
            SelectedCanvas = viewModel.FindSelectedCanvasByViewModel(this);

            if (SelectedCanvas != null)
            {
                SelectedBorder = viewModel.FindSelectedBorder(SelectedCanvas);
            }

            if (SelectedBorder != null)
            {
                e.Handled = true;

                if (viewModel.IsMultiSelection())
                {
                    // The offset is taken from dMouseStartPosX/Y, so
                    // panel_PreviewMouseLeftButtonDown must have run for this press.
                    dMouseCanvasOffsetX = dMouseStartPosX - viewModel.MultiSelectionBoundingRect.Left;
                    dMouseCanvasOffsetY = dMouseStartPosY - viewModel.MultiSelectionBoundingRect.Top;
                }
                else
                {
                    dMouseCanvasOffsetX = dMouseStartPosX - (Double)pageItem.PosX;
                    dMouseCanvasOffsetY = dMouseStartPosY - (Double)pageItem.PosY;
                }
                // The popup is built with its item rectangles and opened before the drag loop
                // begins.
                UpdateCursorPopup(e, true);

                DataObject dragSource = new DataObject();
                // Drop needs both entries: the canvas under DragSourceObjectName and the item view
                // model under "ItemViewModel".
                dragSource.SetData(DragSourceObjectName, SelectedCanvas);
                dragSource.SetData("ItemViewModel", itemViewModelBase);

                try
                {
                    DragDrop.DoDragDrop(SelectedBorder,
                                        dragSource,
                                        DragDropEffects.Copy | DragDropEffects.Move);
                }
                catch (Exception ex)
                {
                    // A failing drag is only logged; the cleanup below still resets the popup and
                    // IsDragging.
                    Console.Error.WriteLine("DragDrop.DoDragDrop failed: " + ex.Message);
                }
            }
            ClearDragSourceAndVisualization();
            IsDragging = false;
        }

        #endregion

        #region Drag_and_Drop Event Handler

        private void panel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Saves the press point that the drag threshold, the grab offset and the drop delta
            // are all measured from.
            dMouseStartPosX = e.GetPosition(this).X;
            dMouseStartPosY = e.GetPosition(this).Y;
        }

        private void panel_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            Point position = e.GetPosition(this);
            // A drag starts only when movement from the press exceeds the system minimum on either
            // axis while staying under 10 on both. If the minimum is 4, a move of (6,3) starts a
            // drag, while (12,0) is logged and ignored.
            if ((e.LeftButton == MouseButtonState.Pressed) && (IsDragging == false))
            {
                double horizontalDragThreshold = SystemParameters.MinimumHorizontalDragDistance;
                double verticalDragThreshold = SystemParameters.MinimumVerticalDragDistance;
                double horizontalDistance = Math.Abs(position.X - dMouseStartPosX);
                double verticalDistance = Math.Abs(position.Y - dMouseStartPosY);
                if ((horizontalDistance > horizontalDragThreshold) || (verticalDistance > verticalDragThreshold))
                {
                    if ((horizontalDistance < 10) && (verticalDistance < 10))
                    {
                        Console.Error.WriteLine("Drag ausgelöst");
                        StartDrag(e);
                        return;
                    }
                }
                if ((horizontalDistance >= 10) || (verticalDistance >= 10))
                {
                    Console.Error.WriteLine("Drag fehlerhafte Auslösung geblockt: lmbutton down - move start (X oder Y) > 10 ");
                }
            }
        }


        private void panel_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Once the effect no longer includes Move (Copy or None), the popup and selection
            // visuals are cleared.
            if (!e.Effects.HasFlag(DragDropEffects.Move))
            {
                ClearDragSourceAndVisualization();
            }
            e.Handled = true;
        }

        private void panel_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DragSourceObjectName))
            {
                // Copy is chosen only when KeyStates equals ControlKey exactly; any other
                // combination gives Move.
                if (e.KeyStates == DragDropKeyStates.ControlKey)
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }
                // While dragging, the cursor status and the popup position are updated, but not
                // the popup contents.
                UpdateCursorStatus(e);
                UpdateCursorPopup(e);
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// drop always succeeds, even if not inside the drop target region
        /// </summary>
        private void panel_Drop(object sender, DragEventArgs e)
        {
            Object dragObj = e.Data.GetData(DragSourceObjectName);

            // All work happens only if no earlier handler marked the drop handled. Either way it
            // is marked handled at the end.
            if (!e.Handled)  //just ensure no other handler is have been used
            {
                Double Xpos = 0;
                Double Ypos = 0;
                Xpos = e.GetPosition(this).X;
                Ypos = e.GetPosition(this).Y;


                Double Xdelta = 0;
                Double Ydelta = 0;

                // The move delta is measured from the press point: press (130,80) and drop
                // (180,95) give (50,15).
                Xdelta = Xpos - dMouseStartPosX;
                Ydelta = Ypos - dMouseStartPosY;

                Double Xreal = 0;
                Double Yreal = 0;

                TouchLayoutView target = sender as TouchLayoutView;
                TouchLayoutViewModel viewModel = target.DataContext as TouchLayoutViewModel;

                UIElement element = e.Data.GetData(DragSourceObjectName) as UIElement;
                ItemViewModelBase itemViewModelBase = e.Data.GetData("ItemViewModel") as ItemViewModelBase;
                TouchPageItem pageItem = null;

                if (itemViewModelBase != null)
                {
                    pageItem = itemViewModelBase.ModelItem;
                }

                // If the view model, target, source element or model item is missing, the drop
                // reports no effect.
                if ((viewModel != null) && (target != null) && (element != null) && (pageItem != null))
                {
                    DockPanel dp = MyLogicalTreeHelper.FindAncestor<DockPanel>(element);
                    // The drop is acted on only when the dragged element has a DockPanel ancestor;
                    // otherwise it is silently handled.
                    if (dp != null)
                    {
                        //handled in source tab

                        if ((e.KeyStates == DragDropKeyStates.ControlKey) && (e.AllowedEffects.HasFlag(DragDropEffects.Copy)))
                        {
                            // The copy is placed at the drop point minus the grab offset. Static
                            // and control items both go through TouchItemCopyDelegate with true.
                            Xreal = Xpos - dMouseCanvasOffsetX;
                            Yreal = Ypos - dMouseCanvasOffsetY;

                            TouchPageItemWithPosition[] items = new TouchPageItemWithPosition[1];
                            items[0] = new TouchPageItemWithPosition(pageItem, new Point(Xreal, Yreal));

                            if (pageItem is TouchPageStaticItem)
                            {
                                viewModel.TouchItemCopyDelegate(items, true);
                            }
                            else if (pageItem is TouchPageControlItem)
                            {
                                viewModel.TouchItemCopyDelegate(items, true);
                            }
                        }
                        else if (e.AllowedEffects.HasFlag(DragDropEffects.Move))
                        {
                            // A move shifts the item by the press-to-drop delta through the view
                            // model.
                            viewModel.OffsetItemPosition(itemViewModelBase, pageItem, Xdelta, Ydelta);
                        }
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            e.Handled = true;
        }
        #endregion
    }
}
