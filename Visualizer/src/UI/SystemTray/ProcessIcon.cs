/*
 * Owns the tray icon and its Exit menu and reports through two delegate fields: Shown fires
 * synchronously at the end of Display, and Exited fires when the Exit item is clicked.
 */
using System;
using System.Windows.Forms;
using Visualizer.Properties;

namespace Visualizer.UI.SystemTray
{
    public class ProcessIcon : IDisposable
    {
        private readonly NotifyIcon _notifyIcon = new NotifyIcon();

        public EventHandler<EventArgs> Exited;
        public EventHandler<EventArgs> Shown;

        public void Display()
        {
            _notifyIcon.Icon = Resources.logo;
            _notifyIcon.Text = "Quavezo Visualizer 2.0";
            _notifyIcon.Visible = true;
            _notifyIcon.ContextMenuStrip = CreateContextMenu();

            OnShown(new EventArgs());
        }

        private ContextMenuStrip CreateContextMenu()
        {
            var contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add("Exit", null, (sender, args) => OnExited(new EventArgs()));
            return contextMenu;
        }

        protected void OnExited(EventArgs eventArgs)
        {
            if (Exited != null)
                Exited(this, eventArgs);
        }

        protected void OnShown(EventArgs eventArgs)
        {
            if (Shown != null)
                Shown(this, eventArgs);
        }

        /// <summary>
        /// Removes the icon from the tray; it does not end the message loop.
        /// </summary>
        public void Dispose()
        {
            _notifyIcon.Dispose();
        }

        /// <summary>
        /// Application.Exit ends message loops on all threads, so the loop started on the tray
        /// thread returns.
        /// </summary>
        public void Close()
        {
            Application.Exit();
        }
    }
}
