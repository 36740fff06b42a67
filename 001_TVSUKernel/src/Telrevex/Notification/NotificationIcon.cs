using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telrevex.Notification
{
    /// <summary>
    /// An icon in the notification area of the taskbar, with a context menu and balloon messages
    /// </summary>
    public class NotificationIcon : IDisposable
    {
        /// <summary>
        /// The icon shown in a balloon
        /// </summary>
        public enum NotifyInfoFlags { None, Info, Warning, Error }

        /// <summary>
        /// The one wrapped NotifyIcon. It is created with this object, and every property, event
        /// and balloon below forwards to it until Dispose.
        /// </summary>
        private NotifyIcon notifyIcon = new NotifyIcon();

        /// <summary>
        /// Handlers are added to and removed from the inner NotifyIcon, so removing one here also
        /// detaches it there.
        /// </summary>
        public event EventHandler Click
        {
            add { notifyIcon.Click += value; }
            remove { notifyIcon.Click -= value; }
        }

        public event EventHandler DoubleClick
        {
            add { notifyIcon.DoubleClick += value; }
            remove { notifyIcon.DoubleClick -= value; }
        }

        public event EventHandler BalloonClick
        {
            add { notifyIcon.BalloonTipClicked += value; }
            remove { notifyIcon.BalloonTipClicked -= value; }
        }

        public string Text
        {
            get { return notifyIcon.Text; }
            set { notifyIcon.Text = value; }
        }

        public Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        public bool Visible
        {
            get { return notifyIcon.Visible; }
            set { notifyIcon.Visible = value; }
        }

        public ContextMenu ContextMenu
        {
            get { return notifyIcon.ContextMenu; }
            set { notifyIcon.ContextMenu = value; }
        }

        /// <summary>
        /// Shows a balloon message over the icon
        /// </summary>
        /// <param name="title">Title of the balloon</param>
        /// <param name="text">Message</param>
        /// <param name="type">Icon of the balloon</param>
        /// <param name="timeout">Time the balloon stays, in milliseconds</param>
        public void ShowBalloon(string title, string text, NotifyInfoFlags type, int timeout)
        {
            // None is the default, so any NotifyInfoFlags value outside the three cases shows a
            // balloon without an icon.
            ToolTipIcon icon = ToolTipIcon.None;
            switch (type)
            {
                case NotifyInfoFlags.Info:
                    icon = ToolTipIcon.Info;
                    break;
                case NotifyInfoFlags.Warning:
                    icon = ToolTipIcon.Warning;
                    break;
                case NotifyInfoFlags.Error:
                    icon = ToolTipIcon.Error;
                    break;
            }
            // ShowBalloonTip takes the timeout first, then the title and text, which is a
            // different order from this method's parameters.
            notifyIcon.ShowBalloonTip(timeout, title, text, icon);
        }

        public void Dispose()
        {
            // The icon is hidden before the inner NotifyIcon is released, so it leaves the
            // notification area as part of disposal.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
