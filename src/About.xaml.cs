using System;
using System.Windows;
using System.Windows.Forms;

namespace Desktop
{
    public partial class About : Window
    {
        public About(IWin32Window owner)
        {
            InitializeComponent();
            Title = Localization._("About Jaltetra");
            Version.Text = Localization.Format(Localization._("Version %(version)s"), new { version = Build.GetVersion() });
            Copyright.Text = Localization.Format(Localization._("Copyright © %(year)s Jaltetra Inc. All rights reserved."),
                new { year = DateTime.Now.Year });
            // Setting the native owner handle keeps this window above the Forms window that opened
            // it.
            new System.Windows.Interop.WindowInteropHelper(this).Owner = owner.Handle;
        }

        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Wraps this window's native handle in a NativeWindow so IoUtils.OpenLink can receive
            // this WPF window as a Forms IWin32Window.
            NativeWindow window = new NativeWindow();
            window.AssignHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            IoUtils.OpenLink(window, e.Uri.ToString());
            window.ReleaseHandle();
        }
    }
}
