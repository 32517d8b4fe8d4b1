using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace Desktop
{
    /// <summary>
    /// A small window that fetches one URL into the Downloads folder of the user's home, named
    /// after the URL's last path segment, and shows the file's name, then where it was saved or
    /// the error.
    /// </summary>
    internal class DownloadWindow : Form
    {
        private readonly Label _status = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        public static bool ShouldDownloadUrl(string url)
        {
            return Host.IsApiBlobUrl(url);
        }

        public DownloadWindow(string url)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            var name = Uri.UnescapeDataString(new Uri(url).Segments.Last());
            var path = Path.Combine(folder, name);
            Text = Localization._("Download");
            ClientSize = new System.Drawing.Size(400, 80);
            _status.Text = Localization.Format(Localization._("Downloading %(name)s"), new { name });
            Controls.Add(_status);
            Load += async (sender, args) =>
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    using (var client = new WebClient())
                    {
                        await client.DownloadFileTaskAsync(url, path);
                    }
                    _status.Text = Localization.Format(Localization._("Saved to %(path)s"), new { path });
                }
                catch (Exception e)
                {
                    Logging.Warn($"Download of {url} failed: {e.Message}");
                    _status.Text = Localization.Format(Localization._("Download failed: %(error)s"), new { error = e.Message });
                }
            };
        }
    }
}
