/*
 * Limits a PDF preview browser to one URL: only the given pdf.js page and chrome-extension URLs
 * may load, certificate errors pass only for local hosts, and new tabs are refused.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using CefSharp.Handler;

namespace Desktop.WebViewHandlers
{
    class PdfPreviewRequestHandler : RequestHandler
    {
        /// <summary>
        /// When null, OnBeforeBrowse cancels everything except chrome-extension URLs.
        /// </summary>
        private string _pdfUri;

        public PdfPreviewRequestHandler(string pdfUri)
        {
            _pdfUri = pdfUri;
        }

        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser,
            IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        { 
            // Returning false allows the navigation; chrome-extension URLs pass before the
            // single-URL check.
            if (request.Url.StartsWith("chrome-extension://"))
            {return false;}

            // Only allow the pdf.js URL to load.  Everything else will be blocked.
            return (_pdfUri == null) || (!string.Equals(request.Url, _pdfUri));
        }

        /// <summary>
        /// Same rule as the main handler: returning true defers the answer to a pool thread, which
        /// continues only for local hosts.
        /// </summary>
        protected override bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            Task.Run(() =>
            {
                if (callback.IsDisposed)
                {
                    return;
                }
                using (callback)
                {
                    if (Host.IsLocalUrl(requestUrl))
                    {
                        callback.Continue(true);
                        return;
                    }
                    callback.Continue(false);
                }
            });
            return true;
        }

        /// <summary>
        /// Returning true cancels every attempt to open a URL in a new tab or window.
        /// </summary>
        protected override bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return true;
        }
    }
}
