/*
 * Stand-in for CefSharp.WinForms.ChromiumWebBrowser, the control that hosts the Chromium engine:
 * a blank control that renders nothing. It does only the engine's part of a navigation: on a
 * worker thread it asks the RequestHandler whether to browse and, unless that cancels, for a
 * per-request handler and whether that handler lets the resource load.
 */
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private class Browser : IBrowser { }

        private class Frame : IFrame
        {
            public string Url { get; set; }
            public bool IsMain { get { return true; } }
        }

        private class Request : IRequest
        {
            public string Url { get; set; }
            public ResourceType ResourceType { get { return ResourceType.MainFrame; } }
        }

        private class RequestCallback : IRequestCallback
        {
            public bool IsDisposed { get; private set; }
            public void Continue(bool allow) { }
            public void Dispose() { IsDisposed = true; }
        }

        public ChromiumWebBrowser(string address)
        {
            Address = address;
        }

        /// <summary>
        /// The URL of the page shown: it changes only when a navigation goes through.
        /// </summary>
        public string Address { get; private set; }

        public IRequestHandler RequestHandler { get; set; }

        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            Load(Address);
        }

        /// <summary>
        /// Completes with true when the page loads, false when a handler cancelled it.
        /// </summary>
        public Task<bool> Load(string url)
        {
            return Task.Run(() =>
            {
                var handler = RequestHandler;
                if (handler != null)
                {
                    IBrowser browser = new Browser();
                    var frame = new Frame { Url = Address };
                    var request = new Request { Url = url };
                    if (handler.OnBeforeBrowse(this, browser, frame, request, false, false))
                    {
                        return false;
                    }
                    var disableDefaultHandling = false;
                    var resourceHandler = handler.GetResourceRequestHandler(this, browser, frame, request, true, false, null, ref disableDefaultHandling);
                    if (resourceHandler != null)
                    {
                        using (var callback = new RequestCallback())
                        {
                            if (resourceHandler.OnBeforeResourceLoad(this, browser, frame, request, callback) != CefReturnValue.Continue)
                            {
                                return false;
                            }
                        }
                    }
                }
                Address = url;
                return true;
            });
        }
    }
}
