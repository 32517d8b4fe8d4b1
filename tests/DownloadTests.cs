/*
 * Runs a blob download end to end. A one-shot local HTTP server stands in for the API, and the
 * proto host points the API base at it. A logged-in MainRequestHandler must then cancel the
 * navigation and open a DownloadWindow, which saves the file into the user's Downloads folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using Xunit;

namespace Desktop.Tests
{
    public class DownloadTests
    {
        [Fact]
        public async Task BlobUrlIsCancelledAndDownloadedIntoDownloads()
        {
            var apiBaseUrl = $"http://127.0.0.1:{App.FreePort()}";
            // A fresh name on each run, so a file left in Downloads by an earlier run can't make
            // the check pass.
            var name = $"report-{Guid.NewGuid():N}.txt";
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", name);
            var content = Encoding.UTF8.GetBytes("blob content");

            var server = new HttpListener();
            server.Prefixes.Add(apiBaseUrl + "/");
            server.Start();
            var serving = Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                // Any other path gets 404, which makes WebClient throw, so the label never reads
                // "Saved to" and the wait times out.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == $"/2/blob/{name}" ? 200 : 404;
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
            });
            Host.Instance.ProtoHost = new Dictionary<string, string> { ["api_base_url"] = apiBaseUrl };
            try
            {
                IRequestHandler handler = new MainRequestHandler(App.Window) { HasLoggedIn = true };
                Assert.True(handler.OnBeforeBrowse(null, null, new FakeFrame(), new FakeRequest { Url = $"{apiBaseUrl}/2/blob/{name}" }, true, false));

                var window = App.Until(() => App.OnUiThread(() => Application.OpenForms.OfType<DownloadWindow>().FirstOrDefault()));
                // Reads the label on the UI thread, where the window's Load handler sets it once
                // the download ends.
                App.Until(() => App.OnUiThread(() => window.Controls[0].Text.StartsWith("Saved to ") ? window : null));
                Assert.Equal(content, File.ReadAllBytes(path));
                window.Invoke((Action)window.Close);
                await serving;
            }
            finally
            {
                Host.Instance.ClearProto();
                server.Close();
                File.Delete(path);
            }
        }
    }
}
