/*
 * Runs a modal font dialog whose arrow keys move the selected item on its image or text canvas.
 * The constructor registers a key handler that also receives handled events. The handler turns Up,
 * Down, Left and Right into a MoveDirection and passes it to the TouchFontsViewModel. Canvas
 * clicks are forwarded to the same view model to set the selection. OK closes with true only when
 * that view model is present.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

using TouchDesigner.ViewModels;
using TouchDesigner.CustomControls;
using TouchDesigner.Helper;

namespace TouchDesigner.Windows
{
    public partial class TouchFontsDlg : Window
    {
        public TouchFontsDlg()
        {
            InitializeComponent();
            RegisterKeyBoardListener();
        }

        #region KeyDown_Handler
        /// <summary>
        /// Registers a handler on this dialog, with handledEventsToo set, so key presses
        /// reach KeyDownHandler even when a child has already handled them. The handler goes
        /// away together with the dialog.
        /// </summary>
        internal void RegisterKeyBoardListener()
        {
            this.AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(this.KeyDownHandler), true);
        }

        /// <summary>
        /// Moves only when e.Source is exactly a Canvas and e.OriginalSource is a Canvas named
        /// image_canvas or text_canvas. The GetType checks are exact, so subclasses of Canvas do
        /// not match.
        /// </summary>
        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            Boolean hit           = false;
            Boolean OriginalIsCanvas = false;
            MoveDirection moveDir = MoveDirection.NoMove;

            // Events whose sender is not this dialog's window are ignored.
            Window ancestor = MyLogicalTreeHelper.FindAncestor<Window>(this);
            // If no Window ancestor is found, this check is skipped.
            if (ancestor != null && ancestor != sender)
                return;

            if (e.Source == null ||
                e.Source.GetType() != typeof(Canvas))
                return;

            if (e.OriginalSource == null)
                return;

            if (e.OriginalSource.GetType() == typeof(Canvas))
            {
                Canvas c = e.OriginalSource as Canvas;
                if(c != null && !((String.IsNullOrEmpty(c.Name))))
                {
                    if (c.Name.Equals("image_canvas") ||
                        c.Name.Equals("text_canvas")
                       )
                    {
                        OriginalIsCanvas = true;
                    }
                }
            }

            // Keys other than the four arrows leave hit false, and the event passes on unhandled.
            if (OriginalIsCanvas)
            {
                switch (e.Key)
                {
                    case Key.Up:
                        moveDir = MoveDirection.Up;
                        hit = true;
                        break;
                    case Key.Down:
                        moveDir = MoveDirection.Down;
                        hit = true;
                        break;
                    case Key.Left:
                        moveDir = MoveDirection.Left;
                        hit = true;
                        break;
                    case Key.Right:
                        moveDir = MoveDirection.Right;
                        hit = true;
                        break;
                    default:
                        break;
                }
            }
            
            // Every case that sets hit also sets a direction other than NoMove.
            if (hit)
            {
                if (moveDir != MoveDirection.NoMove)
                {
                    TouchFontsViewModel vm = this.DataContext as TouchFontsViewModel;
                    if (vm != null)
                        vm.MoveSelectedItemByArrowKey(moveDir);

                    // The key is marked handled even when no view model is present, so an arrow
                    // key on the canvas never goes on to other handlers.
                    e.Handled = true;
                }
            }
        }

        #endregion KeyDown_Handler

        /// <summary>
        /// A click on the text selects it for the arrow keys; a click on the page around the
        /// control clears the selection.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as TouchFontsViewModel)?.OnCanvasSelect(sender, e);
        }

        /// <summary>
        /// The result is true only when the DataContext is a TouchFontsViewModel; otherwise the
        /// dialog closes with false.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext as TouchFontsViewModel == null)
            {
                this.DialogResult = false;
            }
            else
            {
                this.DialogResult = true;
            }
            
            this.Close();
        }

        
    }
}
