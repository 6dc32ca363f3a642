/*
 * Shows the wait cursor across the application while a busy flag is set. SetBusyState() turns it
 * on and schedules an automatic reset once the dispatcher reaches ApplicationIdle priority, after
 * queued work is done. SetBusyState(bool) turns it on or off with no automatic reset, so the
 * caller must clear it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace TouchDesigner.Helper
{
    public static class UIServices
    {
        private static bool IsBusy;

        public static void SetBusyState()
        {
            SetBusyState(true, true);
        }

        public static void SetBusyState(bool state)
        {
            SetBusyState(state, false);
        }

        private static void SetBusyState(bool busy, bool autoReleaseOnIdle)
        {
            // A request that matches the current state does nothing, so repeated calls create no
            // extra timers.
            if (busy != IsBusy)
            {
                IsBusy = busy;
                Mouse.OverrideCursor = busy ? Cursors.Wait : null;

                if (IsBusy && autoReleaseOnIdle)
                {
                    // wait for the application to finish dispatching everything,
                    // then release the busy state on Application Idle

                    DispatcherTimer Decelerator = new DispatcherTimer(TimeSpan.FromSeconds(0),/* time for application idle*/
                                                 DispatcherPriority.ApplicationIdle,/*set the priority to application idle*/
                                                 new EventHandler(dispatcherTimer_Tick),
                                                 Application.Current.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Runs on the first idle tick. It clears the busy flag and the cursor, then stops the
        /// timer so it fires only once.
        /// </summary>
        private static void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer Timer = sender as DispatcherTimer;
            if (Timer != null)
            {
                SetBusyState(false, true);
                Timer.Stop();
            }
        }
    }
}
