using System;
using System.Windows.Forms;
using System.Windows.Threading;

namespace DorreTor.Module
{
    /// <summary>
    /// A visible tray icon that also reports when the pointer leaves it. NotifyIcon raises only
    /// MouseMove, so after a move a timer watches the cursor: the icon sends a move for every
    /// change of position over it, so a position that changed with no new move means the pointer
    /// is elsewhere.
    /// </summary>
    public class ExtendedNotifyIcon : IDisposable
    {
        public delegate void MouseMoveHandler();
        public delegate void MouseLeaveHandler();

        public event MouseMoveHandler MouseMove;
        public event MouseLeaveHandler MouseLeave;

        public NotifyIcon targetNotifyIcon { get; private set; }

        private DispatcherTimer timer;
        private System.Drawing.Point lastPosition;

        /// <summary>
        /// Create on the UI thread: the timer ticks on that thread's dispatcher, so both events
        /// are raised there.
        /// </summary>
        public ExtendedNotifyIcon()
        {
            targetNotifyIcon = new NotifyIcon();
            targetNotifyIcon.Visible = true;
            targetNotifyIcon.MouseMove += new MouseEventHandler(targetNotifyIcon_MouseMove);

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(200);
            timer.Tick += new EventHandler(timer_Tick);
        }

        void targetNotifyIcon_MouseMove(object sender, MouseEventArgs e)
        {
            lastPosition = Cursor.Position;
            if (MouseMove != null)
            {
                MouseMove();
            }
            if (!timer.IsEnabled)
            {
                timer.Start();
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (Cursor.Position != lastPosition)
            {
                // Raised once per visit; the next MouseMove starts watching again.
                timer.Stop();
                if (MouseLeave != null)
                {
                    MouseLeave();
                }
            }
        }

        /// <summary>
        /// Removes the icon from the tray at once instead of leaving it until the pointer passes.
        /// </summary>
        public void Dispose()
        {
            timer.Stop();
            targetNotifyIcon.Visible = false;
            targetNotifyIcon.Dispose();
        }
    }
}
