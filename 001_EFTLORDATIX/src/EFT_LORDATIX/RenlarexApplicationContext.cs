/*
 * Runs the application as a tray icon whose context menu offers Configuration and Exit; Exit hides
 * the icon and ends the message loop.
 */
using EFT_RENLAREX;
using System;
using System.Windows.Forms;

namespace EFT_LORDATIX
{
    public class RenlarexApplicationContext : ApplicationContext
    {
        private NotifyIcon notifyIcon;

        public RenlarexApplicationContext() 
        {
            MenuItem configMenuItem = new MenuItem("Configuration", new EventHandler(ShowConfig));
            MenuItem exitMenuItem = new MenuItem("Exit", new EventHandler(Exit));

            this.notifyIcon = new NotifyIcon();
            this.notifyIcon.ContextMenu = new ContextMenu(new MenuItem[] { configMenuItem, exitMenuItem });

            this.notifyIcon.Visible = true;
        }

        void ShowConfig(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The icon is hidden first so it does not linger in the notification area after the
        /// process ends.
        /// </summary>
        void Exit(object sender, EventArgs e)
        {
            this.notifyIcon.Visible = false;
            Application.Exit();
        }

    }
}
