using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ZenmeTec
{
    /// <summary>
    /// The main window: starts the five lane pipe servers the POS talks to and the pay-at-table
    /// listeners, and shows a tray icon whose menu gives the version and ends the program.
    /// </summary>
    public class AutoGateway : Form
    {
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private readonly List<NativeMethods> lanes = new List<NativeMethods>();
        private readonly NotifyIcon trayIcon = new NotifyIcon();
        private readonly int showMeMessage = IsWindows ? ReadShowMeMessage() : 0;

        public AutoGateway()
        {
            var settings = ConfigurationManager.AppSettings;
            string name = settings["PipeBaseName"] ?? "MiriRen";
            for (int n = 1; n <= 5; n++)
            {
                var lane = new NativeMethods(@"\\.\pipe\" + name + n, name + n);
                lane.Start();
                lanes.Add(lane);
            }
            int port;
            if (int.TryParse(settings["PayAtTablePort"], out port) && port > 0)
                new PayAtTable().Start(port);
            if (int.TryParse(settings["CorePayAtTableDirectPort"], out port) && port > 0)
                new CorePayAtTableDirect().Start(port);

            bool french = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr";
            string version = (french ? GeneralFrancais.TXT_EXIT_VERSION : GeneralEnglish.TXT_EXIT_VERSION) + Application.ProductVersion;
            var menu = new ContextMenuStrip();
            menu.Items.Add(version).Enabled = false;
            menu.Items.Add(french ? GeneralFrancais.TXT_EXIT_MENU : GeneralEnglish.TXT_EXIT_MENU, null, (s, e) => Close());
            trayIcon.Icon = SystemIcons.Application;
            trayIcon.Text = version;
            trayIcon.ContextMenuStrip = menu;
            trayIcon.Visible = true;
            Text = version;
            Icon = SystemIcons.Application;
            ClientSize = new Size(320, 80);
            ContextMenuStrip = menu;
            Controls.Add(new Label { Text = version, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }

        /// <summary>
        /// Reads user32's registered message in a method of its own, so that Mono never compiles a
        /// read of it (the field's initializer calls user32).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ReadShowMeMessage()
        {
            return global::NativeMethods.WM_SHOWME;
        }

        protected override void WndProc(ref Message m)
        {
            if (IsWindows && m.Msg == showMeMessage)
            {
                Show();
                WindowState = FormWindowState.Normal;
                Activate();
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            trayIcon.Visible = false;
            foreach (var lane in lanes)
                lane.StopServer();
            base.OnFormClosed(e);
            // The pipe threads are foreground threads: end the process with the window.
            Environment.Exit(0);
        }
    }
}
