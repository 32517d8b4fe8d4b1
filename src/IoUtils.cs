using System.Diagnostics;
using System.Windows.Forms;

namespace Desktop
{
    internal static class IoUtils
    {
        /// <summary>
        /// Opens the link in the system's browser.
        /// </summary>
        public static void OpenLink(IWin32Window owner, string url)
        {
            Process.Start(url);
        }
    }
}
