/*
 * Drives the browser request handlers through CefSharp's IRequestHandler with fake frames and
 * requests. Cancels reports whether OnBeforeBrowse stops a navigation, and
 * CertificateErrorContinues awaits a Callback for the handler's certificate verdict.
 * MainRequestHandler is checked before and after HasLoggedIn is set and inside a real MainWindow,
 * whose login completion page sets that flag; PdfPreviewRequestHandler is checked with one allowed
 * page and with none.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.WinForms;
using Desktop.WebViewHandlers;
using Xunit;

namespace Desktop.Tests
{
    public class RequestHandlerTests
    {
        /// <summary>
        /// Keeps the flag passed to Continue and publishes it only when Dispose runs; Answer holds
        /// null if Dispose came without Continue.
        /// </summary>
        private class Callback : IRequestCallback
        {
            // Completes on Dispose with the answer given, so an answer that is never disposed hangs.
            public readonly TaskCompletionSource<bool?> Answer = new TaskCompletionSource<bool?>();
            private bool? _allowed;
            public bool IsDisposed => Answer.Task.IsCompleted;
            public void Continue(bool allow) { _allowed = allow; }
            public void Dispose() { Answer.SetResult(_allowed); }
        }

        /// <summary>
        /// OnBeforeBrowse returns true to cancel; the browser arguments are null, the gesture and
        /// redirect flags false, and a new FakeFrame is used when frame is null.
        /// </summary>
        private static bool Cancels(IRequestHandler handler, string url, ResourceType type = ResourceType.MainFrame, IFrame frame = null)
        {
            return handler.OnBeforeBrowse(null, null, frame ?? new FakeFrame(), new FakeRequest { Url = url, ResourceType = type }, false, false);
        }

        /// <summary>
        /// The handler must return true to take the error; the awaited value is what it passed to
        /// Continue, or null if it never called it.
        /// </summary>
        private static async Task<bool?> CertificateErrorContinues(IRequestHandler handler, string url)
        {
            var callback = new Callback();
            Assert.True(handler.OnCertificateError(null, null, CefErrorCode.CertAuthorityInvalid, url, null, callback));
            return await callback.Answer.Task;
        }

        [Fact]
        public async Task MainHandlerGuardsNavigation()
        {
            var handler = new MainRequestHandler(App.Window);
            // Before login an outside https address is allowed, while text that does not parse as
            // a URL is cancelled.
            Assert.False(Cancels(handler, "https://example.com/saml"));
            Assert.True(Cancels(handler, "not a url"));

            handler.HasLoggedIn = true;
            var embedded = new Uri(Path.Combine(Host.EmbeddedWebDir, "surveys.html")).AbsoluteUri;
            foreach (var url in new[]
            {
                "https://jaltetra.codes/page", "https://sub.jaltetra.codes/page", embedded + "#section",
                "blob:https://jaltetra.com/1234", "https://checkout.stripe.com/pay", "https://desktop-staging.jaltetra.com/page",
                "devtools://devtools/inspector.html", "https://api.jaltetra.com/-/bitmoji/picker",
            })
            {
                Assert.False(Cancels(handler, url), url);
            }
            // A subframe may load the elements host directly, and a frame inside such a non-main
            // frame may load any address; as a main frame that host is cancelled below.
            Assert.False(Cancels(handler, "https://a.jaltetra-elements.codes/frame", ResourceType.SubFrame));
            Assert.False(Cancels(handler, "https://example.com/inner", ResourceType.SubFrame, new FakeFrame { Url = "https://a.jaltetra-elements.codes/frame", IsMain = false }));

            // Near misses that must be cancelled: a host that only begins with an allowed domain,
            // another local file, and a sibling of an allowed API path.
            foreach (var url in new[]
            {
                "https://example.com/page", "https://jaltetra.codes.example.com/page", "file:///tmp/other.html",
                "https://api.jaltetra.com/-/bitmoji/other", "https://a.jaltetra-elements.codes/frame",
            })
            {
                Assert.True(Cancels(handler, url), url);
            }

            // Certificate errors are let through for one domain and refused for another.
            Assert.Equal(true, await CertificateErrorContinues(handler, "https://api.jaltetra.codes/"));
            Assert.Equal(false, await CertificateErrorContinues(handler, "https://jaltetra.com/"));
            Assert.True(((IRequestHandler)handler).OnOpenUrlFromTab(null, null, new FakeFrame(), "https://jaltetra.com/", WindowOpenDisposition.NewForegroundTab, true));
        }

        [Fact]
        public async Task LoginCompletePageLogsTheWindowIn()
        {
            var browser = App.OnUiThread(() => new MainWindow()).Controls.OfType<ChromiumWebBrowser>().Single();
            var handler = (MainRequestHandler)browser.RequestHandler;
            Assert.True(await browser.Load("https://jaltetra.com/account/login"));
            Assert.False(handler.HasLoggedIn);

            // Loading the desktop login completion page sets HasLoggedIn, whereas the plain login
            // page left it false.
            Assert.True(await browser.Load("https://jaltetra.com/account/desktop-login/complete?next=/"));
            Assert.True(handler.HasLoggedIn);
            var disableDefaultHandling = false;
            Assert.Null(((IRequestHandler)handler).GetResourceRequestHandler(null, null, new FakeFrame(), new FakeRequest { Url = "https://jaltetra.com/" }, true, false, null, ref disableDefaultHandling));
        }

        [Fact]
        public async Task PdfPreviewLoadsOnlyItsPage()
        {
            // Bound to one viewer URL: that exact address and the chrome-extension page load,
            // while the same viewer with another file is cancelled.
            var handler = new PdfPreviewRequestHandler("https://jaltetra.com/pdfjs/viewer.html?file=a.pdf");
            Assert.False(Cancels(handler, "https://jaltetra.com/pdfjs/viewer.html?file=a.pdf"));
            Assert.False(Cancels(handler, "chrome-extension://mhjfbmdgcfjbbpaeojofohoefgiehjai/index.html"));
            Assert.True(Cancels(handler, "https://jaltetra.com/pdfjs/viewer.html?file=b.pdf"));

            // With a null URL the viewer address is cancelled, but the chrome-extension page still
            // loads.
            var closed = new PdfPreviewRequestHandler(null);
            Assert.True(Cancels(closed, "https://jaltetra.com/pdfjs/viewer.html?file=a.pdf"));
            Assert.False(Cancels(closed, "chrome-extension://mhjfbmdgcfjbbpaeojofohoefgiehjai/index.html"));

            Assert.Equal(true, await CertificateErrorContinues(handler, "https://jaltetra.codes/"));
            Assert.Equal(false, await CertificateErrorContinues(handler, "https://jaltetra.com/"));
            Assert.True(((IRequestHandler)handler).OnOpenUrlFromTab(null, null, new FakeFrame(), "https://jaltetra.com/", WindowOpenDisposition.NewPopup, true));
        }
    }
}
