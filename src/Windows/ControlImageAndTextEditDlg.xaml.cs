/*
 * Lets the user place an image, a text and a symbol inside a control preview by arrow keys or by
 * drag and drop, and edit the text and symbol fonts and colors through child dialogs. Every edit
 * goes through the ControlImageAndTextEditViewModel found in DataContext, which holds the
 * selection flags and the positions. A left press records the start point. A move past the system
 * drag distance runs StartDag, which shows a popup painted with a copy of the selected canvas and
 * blocks in DoDragDrop while DragOver moves the popup and Drop applies the offset. Afterwards the
 * selection and the popup are cleared.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TouchDesigner.CustomControls;
using TouchDesigner.CustomControls.FontChooser;
using TouchDesigner.CustomControls.FontSymbolPicker;
using TouchDesigner.Helper;
using TouchDesigner.Models;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Windows;

/// <summary>
/// Interaction logic for ControlImageAndTextEditDlg.xaml
/// </summary>  
//
// Helpful links for implemtation of drags
// 
//    https://learn.microsoft.com/en-us/previous-versions/windows/desktop/ms743548(v=vs.85)
//    https://stackoverflow.com/questions/11012821/wpf-multiple-levels-of-transparency-with-visual-brush
//    https://stackoverflow.com/questions/30993697/how-do-i-drag-an-item-to-a-gridview-using-drag-and-drop
//
public partial class ControlImageAndTextEditDlg : Window
{
    /// <summary>
    /// Data format key under which StartDag stores the dragged canvas; DragOver and Drop react only
    /// to data carrying this key.
    /// </summary>
    public static string DragSourceObjectName = "ControlImageAndTextEditDlg_Drag_Object";

    #region Rrivate members 
    private Canvas? selectedCanvas = null;
    /// <summary>
    /// Window-relative point of the last left press; it is both the origin for the drag threshold
    /// and the reference point for the drop offset.
    /// </summary>
    private double dMouseStartPosX = 0;
    private double dMouseStartPosY = 0;
    /// <summary>
    /// Distance from the selected canvas's top-left corner to the press point, subtracted from the
    /// cursor so the popup copy stays grabbed at the same spot.
    /// </summary>
    private double dMouseMainCanvasOffsetX = 0;
    private double dMouseMainCanvasOffsetY = 0;
    /// <summary>
    /// Set for the whole StartDag call, so mouse moves processed while DoDragDrop runs cannot start
    /// a second drag.
    /// </summary>
    private bool isDragging = false;


    // Properties
    public Canvas? SelectedCanvas { get => selectedCanvas; set => selectedCanvas = value; }
    public bool IsDragging { get => isDragging; set => isDragging = value; }

    #endregion Rrivate members 

    #region Construcion / Dispose
    public ControlImageAndTextEditDlg()
    {
        InitializeComponent();
        // Both listeners are attached once per instance, here in the constructor.
        RegisterKeyBoardListener();
        RegisterMouseListener();
    }
    #endregion Construcion / Dispose

    #region Handle Keyboard Event
    internal void RegisterKeyBoardListener()
    {
        // Registered on this dialog instance with handledEventsToo true, so this handler sees
        // key-downs within this dialog, even ones already handled. KeyDownHandler filters them.
        AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(KeyDownHandler), true);
    }

    /// <summary>
    /// Turns arrow keys into moves of the selected item, but only when focus is on one of the
    /// canvases named image_canvas, text_canvas or symbol_canvas, or on the toggle buttons
    /// image_tbutton, symbol_tbutton or text_tbutton; all other keys and controls pass through
    /// untouched.
    /// </summary>
    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
        bool bHandeled = false;
        bool bIsTab = false;


        // Key events sent by any window other than the one found for this dialog are ignored.
        Window? dlgWithOutFocus = MyLogicalTreeHelper.FindAncestor<Window>(this);
        if (dlgWithOutFocus != null && dlgWithOutFocus != sender)
        {
            return;
        }

        // An exact type match is required, so controls derived from Canvas or ToggleButton, and
        // any other element that raised the key event, are ignored.
        if ((e.Source == null) ||
            ((e.Source.GetType() != typeof(Canvas))
            && (e.Source.GetType() != typeof(ToggleButton))))
        {
            return;
        }

        if (e.OriginalSource == null)
        {
            return;
        }
        if (e.OriginalSource.GetType() == typeof(Canvas))
        {
            Canvas? TabCanvas = e.OriginalSource as Canvas;
            if (TabCanvas != null)
            {
                if ((!string.IsNullOrEmpty(TabCanvas.Name))
                    && (TabCanvas.Name.Equals("image_canvas") || TabCanvas.Name.Equals("text_canvas") || TabCanvas.Name.Equals("symbol_canvas")))
                {
                    bIsTab = true;
                }
            }
        }
        else if (e.OriginalSource.GetType() == typeof(ToggleButton))
        {
            ToggleButton? tabButton = e.OriginalSource as ToggleButton;
            if (tabButton != null)
            {
                if (!string.IsNullOrEmpty(tabButton.Name))
                {
                    if (tabButton.Name.Equals("image_tbutton")
                        || tabButton.Name.Equals("symbol_tbutton")
                        || tabButton.Name.Equals("text_tbutton"))
                    {
                        bIsTab = true;
                    }
                }
            }
        }
        // NoMove remains unless the key is one of the four arrows and the focused element is one
        // of the named canvases or buttons.
        MoveDirection moveDirection = MoveDirection.NoMove;
        if (bIsTab)
        {
            if (e.Key == Key.Up)
            {
                moveDirection = MoveDirection.Up;
                bHandeled = true;
            }
            else if (e.Key == Key.Down)
            {
                moveDirection = MoveDirection.Down;
                bHandeled = true;
            }
            else if (e.Key == Key.Left)
            {
                moveDirection = MoveDirection.Left;
                bHandeled = true;
            }
            else if (e.Key == Key.Right)
            {
                moveDirection = MoveDirection.Right;
                bHandeled = true;
            }
        }
        // Once an arrow is recognised it is marked handled even when nothing is selected, so
        // handlers registered without handledEventsToo never see it.
        if (bHandeled && moveDirection != MoveDirection.NoMove)
        {
            ControlImageAndTextEditViewModel? trackEditVm = this.DataContext as ControlImageAndTextEditViewModel;
            if (trackEditVm != null)
            {
                if (trackEditVm.ImageSelected || trackEditVm.TextSelected || trackEditVm.SymbolSelected)
                {
                    trackEditVm.MoveSelectedItemByArrowKey(moveDirection);
                }
            }
            e.Handled = true;
        }
    }
    #endregion Handle keyboard Event

    #region Handle Mouse Event
    internal void RegisterMouseListener()
    {
        // Preview handler on the window, so every mouse move over the dialog reaches
        // UpdateCursorStatus before child elements handle it.
        Mouse.AddPreviewMouseMoveHandler(this, MouseMoveHandler);
    }

    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
        UpdateCursorStatus(e);
    }
    #endregion Handle Mouse Event

    #region Update Cursor On Mouse Drag
    /// <summary>
    /// Update the cursor popup during mouse drags
    /// </summary>
    /// <param name="e"></param>
    /// <param name="updateBrush"></param>
    private void UpdateCursorPopup(MouseEventArgs e, bool updateBrush)
    {
        // The popup only moves while the view model reports an image, text or symbol selection;
        // with no view model or no selection nothing changes.
        double dPosX = 0;
        double dPosY = 0;

        ControlImageAndTextEditViewModel? trackEditVm = this.DataContext as ControlImageAndTextEditViewModel;
        if (trackEditVm == null)
        {
            return;
        }

        if (trackEditVm.ImageSelected || trackEditVm.TextSelected || trackEditVm.SymbolSelected)
        {
            dPosX = e.GetPosition(this).X;
            dPosY = e.GetPosition(this).Y;

            UpdateCursorPopup(dPosX, dPosY, updateBrush);
        }
    }
    /// <summary>
    /// Drag-over variant: it ignores the selection flags and never rebuilds the brush, so it only
    /// repositions the popup that StartDag painted.
    /// </summary>
    private void UpdateCursorPopup(DragEventArgs e)
    {
        double dPosX = 0;
        double dPosY = 0;

        dPosX = e.GetPosition(this).X;
        dPosY = e.GetPosition(this).Y;

        UpdateCursorPopup(dPosX, dPosY, false);
    }

    /// <summary>
    /// Places the popup so the grab point of the canvas copy sits under the cursor. Example: a
    /// press at (150, 80) on a canvas whose corner is at (100, 50) gives an offset of (50, 30), and
    /// a cursor at (170, 90) then yields popup offsets (120, 60). Negative cursor coordinates are
    /// clamped to zero first, but subtracting the offset can still give a value below zero.
    /// </summary>
    private void UpdateCursorPopup(double dPosX, double dPosY, bool updateBrush)
    {
        if (CursorPopup != null)
        {
            Popup popup = CursorPopup;
            if (popup != null)
            {
                if (dPosX < 0) dPosX = 0;
                if (dPosY < 0) dPosY = 0;

                popup.HorizontalOffset = dPosX - dMouseMainCanvasOffsetX;
                popup.VerticalOffset = dPosY - dMouseMainCanvasOffsetY;

                // Only StartDag asks for the brush. It sizes the popup to the canvas, points the
                // viewbox and viewport at the canvas's full area, opens the popup and sets the
                // canvas as the brush visual. With no selected canvas the visual is cleared
                // instead.
                if (updateBrush)
                {
                    VisualBrush? visBrush = CursorPopup.FindName("VisBrush") as VisualBrush;
                    if (visBrush != null)
                    {
                        if (selectedCanvas != null)
                        {
                            double dWidth = selectedCanvas.ActualWidth;
                            double dHeight = selectedCanvas.ActualHeight;


                            popup.Width = dWidth;
                            popup.Height = dHeight;
                            visBrush.Viewbox = new Rect(0, 0, dWidth, dHeight);
                            visBrush.Viewport = new Rect(0, 0, dWidth, dHeight);
                            popup.IsOpen = true;
                            popup.StaysOpen = true;
                            popup.Placement = PlacementMode.Relative;
                            Console.WriteLine("Show Popup with X/Y - Width/Height:" + dPosX + " / " + dPosY + " - " + dWidth + " / " + dHeight);
                            visBrush.Visual = selectedCanvas;
                            popup.Width = dWidth;
                            popup.Height = dHeight;
                        }
                        else
                        {
                            visBrush.Visual = null;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Moves the popup back to the origin and, when the VisBrush resource is found, drops the
    /// canvas copy and shrinks the popup to zero size. The caller name is filled in by
    /// CallerMemberName when omitted and is logged to the console.
    /// </summary>
    private void HideAnResetCursorPopup([CallerMemberName] string? caller = null)
    {
        if (CursorPopup != null)
        {
            Popup popup = CursorPopup;
            if (popup != null)
            {
                popup.VerticalOffset = 0;
                popup.HorizontalOffset = 0;


                // Clear the brush visual
                VisualBrush? visBrush = CursorPopup.FindName("VisBrush") as VisualBrush;
                if (visBrush != null)
                {
                    visBrush.Visual = null;
                    popup.Width = 0;
                    popup.Height = 0;
                }
                string strOut = "HideAndResetCursorPopup ";
                if (caller != null)
                {
                    strOut += " - called by " + caller;
                }
                Console.WriteLine(strOut);
            }
        }
    }
    #endregion Update Cursor On Mouse Drag

    #region Update Cursor Status Move / Over
    /// <summary>
    /// Both event overloads reduce the event to a window-relative point and pass it on to the
    /// coordinate overload.
    /// </summary>
    private void UpdateCursorStatus(MouseEventArgs e)
    {
        double posX = 0;
        double posY = 0;

        posX = e.GetPosition(this).X;
        posY = e.GetPosition(this).Y;

        UpdateCursorStatus(posX, posY);
    }

    private void UpdateCursorStatus(DragEventArgs e)
    {
        double posX = 0;
        double posY = 0;

        posX = e.GetPosition(this).X;
        posY = e.GetPosition(this).Y;

        UpdateCursorStatus(posX, posY);
    }

    private void UpdateCursorStatus(double dPosX, double dPosY)
    {
    }
    #endregion Update Cursor Status Move / Over

    #region Clear drag source and visualization
    /// <summary>
    /// Clear the drag source and visualization
    /// </summary>
    private void ClearDragSourceAndVisualization()
    {
        // Runs after every drag, whether it was dropped or cancelled, and also from
        // panel_GiveFeedback. The view model selection is cleared and the canvas reference is
        // dropped, so the next drag has to look up its canvas again.
        ControlImageAndTextEditViewModel? trackEditVm = this.DataContext as ControlImageAndTextEditViewModel;
        if (trackEditVm != null)
        {
            trackEditVm.ClearSelcetion();
        }
        SelectedCanvas = null;

        // Dispatcher.Invoke runs the reset synchronously on the application's UI thread and
        // returns only after it finishes.
        System.Windows.Application.Current.Dispatcher.Invoke(() => { HideAnResetCursorPopup("ClearDragSourceAndVisualization"); });
    }
    #endregion Clear drag source and visualization

    #region Drag and drop

    /// <summary>
    /// Called from panel_PreviewMouseMove once the left button has moved past the drag threshold.
    /// The canvas is found by the name the view model recorded as last selected. Without a view
    /// model, model info or a matching canvas no drag starts, yet the selection is still cleared.
    /// DoDragDrop blocks until the item is dropped or the drag is cancelled, so the cleanup after
    /// it runs only when the whole operation is over.
    /// </summary>
    private void StartDag(MouseEventArgs e)
    {
        IsDragging = true;
        // Cleare previous selections
        SelectedCanvas = null;

        ControlImageAndTextInfo? info = null;
        ControlImageAndTextEditViewModel? trackEditVm = this.DataContext as ControlImageAndTextEditViewModel;
        if (trackEditVm != null)
        {
            info = trackEditVm.ControlImageAndTextInfo;
        }

        // Look up the canvas that was selected last
        if (info != null)
        {
            // trackEditVm cannot be null here, because info is only set when the view model was
            // found.
            if (!string.IsNullOrEmpty(trackEditVm.LastSelectedCanvasName))
            {
                SelectedCanvas = LogicalTreeHelper.FindLogicalNode(this, trackEditVm.LastSelectedCanvasName) as Canvas;
            }
        }
        // A non-null SelectedCanvas implies the view model was found, and the selection checks
        // below rely on that.
        if (SelectedCanvas != null)
        {
            e.Handled = true;

            // Canvas corner in window coordinates, needed to find where inside the canvas the
            // press happened.
            Point pos = SelectedCanvas.TranslatePoint(new Point(0, 0), this);
            if (trackEditVm.ImageSelected
                || trackEditVm.TextSelected
                || trackEditVm.SymbolSelected)
            {
                dMouseMainCanvasOffsetX = dMouseStartPosX - pos.X;
                dMouseMainCanvasOffsetY = dMouseStartPosY - pos.Y;
            }
            // Passing true rebuilds the popup brush from the canvas and opens the popup before the
            // drag begins.
            UpdateCursorPopup(e, true);

            // Save the drag source object in an data object.
            DataObject data = new DataObject();
            data.SetData(DragSourceObjectName, SelectedCanvas);

            // Initiate the drag-and-drop operation.
            try
            {
                // Only Move is offered, matching the Move effect that DragOver sets when it
                // accepts the drag.
                DragDrop.DoDragDrop(selectedCanvas, data, DragDropEffects.Move);
            }
            catch (Exception e1)
            {
                // A failed drag is only logged, and the cleanup below still runs.
                Console.Error.WriteLine("DragDrop.DoDragDrop failed: " + e1.Message);
            }
        }
        ClearDragSourceAndVisualization();
        IsDragging = false;
    }


    #endregion Draw and drop
    #region Mouse Button
    /// <summary>
    /// Recorded on every left press, before child elements see it, so a later drag measures from
    /// where the press happened.
    /// </summary>
    private void panel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        dMouseStartPosX = e.GetPosition(this).X;
        dMouseStartPosY = e.GetPosition(this).Y;
    }

    private void panel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {

    }

    /// <summary>
    /// A drag starts only while the left button is down, no drag is running, and the cursor has
    /// moved farther than the system minimum drag distance on either axis from the press point.
    /// </summary>
    private void panel_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        // Get the current mouse position
        Point mousePos = e.GetPosition(null);

        if (e.LeftButton == MouseButtonState.Pressed
            && !IsDragging)
        {
            // If the mouse moves a minimum distance from the start point.
            if ((Math.Abs(mousePos.X - dMouseStartPosX) > SystemParameters.MinimumHorizontalDragDistance)
                || (Math.Abs(mousePos.Y - dMouseStartPosY) > SystemParameters.MinimumVerticalDragDistance))
            {
                StartDag(e);
            }
        }
    }
    #endregion Mouse Button  

    #region Drag Source
    /// <summary>
    /// Raised repeatedly while dragging. Whenever the current effect lacks Move, such as over an
    /// area that refused the drop, the selection and popup are cleared; SelectedCanvas is then
    /// null, so DragOver refuses the drop for the rest of this drag.
    /// </summary>
    private void panel_GiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
        if (!e.Effects.HasFlag(DragDropEffects.Move))
        {
            // If Drag was aborted, clear the drag source
            //
            ClearDragSourceAndVisualization();
        }

        e.Handled = true;
    }
    #endregion Drag Source

    #region Drop Target
    private void panel_DragOver(object sender, DragEventArgs e)
    {
        // Accepts the drag only for this dialog's own payload while a canvas is still selected;
        // otherwise the None effect makes the drop unavailable here.
        if ((SelectedCanvas != null) && (e.Data.GetDataPresent(DragSourceObjectName)))
        {
            e.Effects = DragDropEffects.Move;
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
    /// Applies the total cursor movement since the press to each selected item. Example: a press at
    /// (150, 80) and a drop at (190, 120) move the item by (40, 40). Nothing moves when the event
    /// was already handled, the payload is not a UIElement, or Move is not allowed; in every case
    /// the event ends up marked handled.
    /// </summary>
    private void panel_Drop(object sender, DragEventArgs e)
    {
        UIElement? droppedElement = e.Data.GetData(DragSourceObjectName) as UIElement;
        if (!e.Handled && (droppedElement != null))
        {
            double posX = 0;
            double posY = 0;

            posX = e.GetPosition(this).X;
            posY = e.GetPosition(this).Y;

            double dPosX = 0;
            double dPosY = 0;
            dPosX = posX - dMouseStartPosX;
            dPosY = posY - dMouseStartPosY;

            ControlImageAndTextEditViewModel? trackEditVm = this.DataContext as ControlImageAndTextEditViewModel;

            if ((trackEditVm != null) && (e.AllowedEffects.HasFlag(DragDropEffects.Move)))
            {
                if (trackEditVm.ImageSelected)
                {
                    trackEditVm.OffsetImagePosition(dPosX, dPosY);
                }
                if (trackEditVm.TextSelected)
                {
                    trackEditVm.OffsetTextPosition(dPosX, dPosY);
                }
                if (trackEditVm.SymbolSelected)
                {
                    trackEditVm.OffsetSymbolPosition(dPosX, dPosY);
                }


            }
        }

        e.Handled = true;
    }
    public void Dispose()
    {
        // Resets the popup; the caller logged for this call is Dispose.
        HideAnResetCursorPopup();
    }
    #endregion Drop target

    #region Button Handling
    /// <summary>
    /// A click on the image, symbol or text canvas selects it; a click on the page around the
    /// control clears the selection.
    /// </summary>
    private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        (this.DataContext as ControlImageAndTextEditViewModel)?.OnCanvasSelect(sender, e);
    }

    /// <summary>
    /// Seeds FontChooser from the model's text font, falling back to size 24 when the stored size
    /// is zero or negative. On OK the family is stored by its Source name and the size only when it
    /// is at least 1, while the style, weight and stretch names are copied unconditionally. Cancel
    /// leaves the model unchanged.
    /// </summary>
    private void TextFont_Button_Click(object sender, RoutedEventArgs e)
    {
        ControlImageAndTextEditViewModel? controlImageAndTextEditVm = this.DataContext as ControlImageAndTextEditViewModel;
        if (controlImageAndTextEditVm == null || controlImageAndTextEditVm.ControlImageAndTextInfo == null)
        {
            return;
        }

        FontChooser fontChooser = new FontChooser();
        // The child dialog is owned by this dialog's owner, not by this dialog.
        fontChooser.Owner = this.Owner;
        string? fontFamilyName = "";
        double fSize = 0;
        fontFamilyName = controlImageAndTextEditVm.ControlImageAndTextInfo.FontFamilyName;
        fSize = controlImageAndTextEditVm.ControlImageAndTextInfo.FontSize;
        if (fSize <= 0) fSize = 24;

        fontChooser.SelectedFontFamilyName = fontFamilyName;
        fontChooser.SelectedFontSize = fSize;

        fontChooser.SelectedFontStyleName = controlImageAndTextEditVm.ControlImageAndTextInfo.FontStyleName;
        fontChooser.SelectedFontWeightName = controlImageAndTextEditVm.ControlImageAndTextInfo.FontWeightName;
        fontChooser.SelectedFontStretchName = controlImageAndTextEditVm.ControlImageAndTextInfo.FontStretchName;

        if (fontChooser.ShowDialog() == true)
        {
            if (fontChooser.SelectedFontFamily != null)
            {
                controlImageAndTextEditVm.ControlImageAndTextInfo.FontFamilyName = (fontChooser.SelectedFontFamily).Source;
            }
            if (fontChooser.SelectedFontSize >= 1)
            {
                controlImageAndTextEditVm.ControlImageAndTextInfo.FontSize = fontChooser.SelectedFontSize;
            }

            FontStyle fontStyle = fontChooser.SelectedFontStyle;
            controlImageAndTextEditVm.ControlImageAndTextInfo.FontStyleName = fontChooser.SelectedFontStyleName;

            FontWeight fontWeight = fontChooser.SelectedFontWeight;
            controlImageAndTextEditVm.ControlImageAndTextInfo.FontWeightName = fontChooser.SelectedFontWeightName;

            FontStretch fontStretch = fontChooser.SelectedFontStretch;
            controlImageAndTextEditVm.ControlImageAndTextInfo.FontStretchName = fontChooser.SelectedFontStretchName;
        }
    }

    /// <summary>
    /// Same pattern for the symbol font: the size falls back to 24 and a null symbol text becomes
    /// empty before the picker opens. On OK the symbol text, family name and size are written back
    /// exactly as the picker returns them, with no range checks.
    /// </summary>
    private void TextSymbol_Button_Click(object sender, RoutedEventArgs e)
    {
        string? symbolText = null;
        ControlImageAndTextEditViewModel? controlImageAndTextEditVm = this.DataContext as ControlImageAndTextEditViewModel;
        if (controlImageAndTextEditVm == null || controlImageAndTextEditVm.ControlImageAndTextInfo == null)
        {
            return;
        }

        FontSymbolPicker fontSymbolPicker = new FontSymbolPicker();
        fontSymbolPicker.Owner = this.Owner;
        string? strFontFamilyName = "";
        double fSize = 0;
        strFontFamilyName = controlImageAndTextEditVm.ControlImageAndTextInfo.SymbolFontFamilyName;
        fSize = controlImageAndTextEditVm.ControlImageAndTextInfo.SymbolFontSize;
        symbolText = controlImageAndTextEditVm.ControlImageAndTextInfo.ControlSymbolText;

        if (fSize <= 0) fSize = 24;
        if (symbolText == null) symbolText = "";

        fontSymbolPicker.SelectedFontFamilyName = strFontFamilyName;
        fontSymbolPicker.SelectedFontSize = fSize;

        fontSymbolPicker.SymbolText = symbolText;

        if (fontSymbolPicker.ShowDialog() == true)
        {
            symbolText = fontSymbolPicker.SymbolText;
            controlImageAndTextEditVm.ControlImageAndTextInfo.ControlSymbolText = symbolText;

            controlImageAndTextEditVm.ControlImageAndTextInfo.SymbolFontFamilyName = fontSymbolPicker.SelectedFontFamilyName;
            controlImageAndTextEditVm.ControlImageAndTextInfo.SymbolFontSize = fontSymbolPicker.SelectedFontSize;
        }
    }

    /// <summary>
    /// Opens the color picker on the current text color name and stores the picked name only when
    /// the dialog returns true; false or null keeps the old color.
    /// </summary>
    private void TextColor_Button_Click(object sender, RoutedEventArgs e)
    {
        ControlImageAndTextEditViewModel? controlImageAndTextEditVm = this.DataContext as ControlImageAndTextEditViewModel;
        if (controlImageAndTextEditVm == null || controlImageAndTextEditVm.ControlImageAndTextInfo == null)
        {
            return;
        }

        ColorPickerDialog colorPicker = new ColorPickerDialog();
        colorPicker.StartingColorName = controlImageAndTextEditVm.ControlImageAndTextInfo.TextColorName;
        colorPicker.Owner = this.Owner;

        bool? dlgResult = colorPicker.ShowDialog();
        if ((dlgResult.HasValue) && dlgResult.Value)
        {
            controlImageAndTextEditVm.ControlImageAndTextInfo.TextColorName = colorPicker.SelectedColorName;
        }
    }

    /// <summary>
    /// Same flow for the symbol color, using SymbolTextColorName.
    /// </summary>
    private void SymbolTextColor_Button_Click(object sender, RoutedEventArgs e)
    {
        ControlImageAndTextEditViewModel? controlImageAndTextEditVm = this.DataContext as ControlImageAndTextEditViewModel;
        if (controlImageAndTextEditVm == null || controlImageAndTextEditVm.ControlImageAndTextInfo == null)
        {
            return;
        }

        ColorPickerDialog colorPicker = new ColorPickerDialog();
        colorPicker.StartingColorName = controlImageAndTextEditVm.ControlImageAndTextInfo.SymbolTextColorName;
        colorPicker.Owner = this.Owner;

        bool? dlgResult = colorPicker.ShowDialog();
        if ((dlgResult.HasValue) && dlgResult.Value)
        {
            controlImageAndTextEditVm.ControlImageAndTextInfo.SymbolTextColorName = colorPicker.SelectedColorName;
        }
    }

    /// <summary>
    /// DialogResult is true only if the DataContext is the expected view model. The child dialogs
    /// already wrote their changes to the model, so nothing is copied here.
    /// </summary>
    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        ControlImageAndTextEditViewModel? controlImageAndTextEditVm = this.DataContext as ControlImageAndTextEditViewModel;
        if (controlImageAndTextEditVm != null)
        {
            this.DialogResult = true;
        }
        else
        {
            this.DialogResult = false;
        }
        this.Close();
    }
    #endregion Button Handling

    private void panel_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
    {
        if (sender == this)
        {

        }

    }
}
