using System;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace Desktop
{
    /// <summary>
    /// The main window: the editor browser, guarded by a MainRequestHandler, under a Help menu.
    /// </summary>
    internal class MainWindow : Form
    {
        public MainWindow()
        {
            Text = "Jaltetra";
            ClientSize = new System.Drawing.Size(1024, 700);
            var requestHandler = new MainRequestHandler(this);
            requestHandler.LoginDelegate = () => requestHandler.HasLoggedIn = true;
            var browser = new ChromiumWebBrowser(Host.ReactAppUrl) { Dock = DockStyle.Fill, RequestHandler = requestHandler };

            var help = new ToolStripMenuItem(Localization._("Help"));
            help.DropDownItems.Add(Localization._("About Jaltetra"), null, (sender, args) => ShowAbout());
            var menu = new MenuStrip();
            menu.Items.Add(help);
            Controls.Add(browser);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        /// <summary>
        /// Called from a browser thread; the download window opens on the UI thread.
        /// </summary>
        public void DownloadFileUri(string url)
        {
            BeginInvoke((Action)(() => new DownloadWindow(url).Show(this)));
        }

        /// <summary>
        /// WPF is touched only here, so the window starts where WPF is missing. The WpfApplication
        /// lets WPF windows live in this Forms program without ending it.
        /// </summary>
        private void ShowAbout()
        {
            if (System.Windows.Application.Current == null)
            {
                new WpfApplication();
            }
            new About(this).ShowDialog();
        }
    }
}
