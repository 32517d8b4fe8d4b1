/*
 * Controls where the main editor browser may go: CEF asks it before each navigation, on
 * certificate errors, on new-tab requests and for per-request handlers. Navigation is open until
 * HasLoggedIn is set. After that, only developer tools, the embedded editor files and a fixed set
 * of hosts taken from Host may load, and everything else is cancelled and logged. Download URLs
 * are the exception: they are handed to the main window. Urls supplies the string and Uri tests
 * that the handler and other code use.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.Handler;
using Desktop.WebViewHandlers;

namespace Desktop
{
    class MainRequestHandler : RequestHandler
    {
        /// <summary>
        /// Handed to each MainResourceRequestHandler created before login.
        /// </summary>
        public LoginDelegate LoginDelegate;
        /// <summary>
        /// Set from outside; switches the handler from open pre-login mode to the allow-list below
        /// and stops per-request handlers.
        /// </summary>
        public bool HasLoggedIn;
        protected readonly MainWindow _windowParent;

        public MainRequestHandler(MainWindow mainWindow)
        {
            _windowParent = mainWindow;
        }

        /// <summary>
        /// Returning true tells CEF the callback will be answered later; the answer runs on a pool
        /// thread and skips a callback CEF has already disposed. Only hosts matching
        /// Host.IsLocalUrl (the local base domain or a subdomain, over http or https) continue
        /// despite the error; all others are refused.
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
        /// Returning true cancels the navigation and false lets it go; the rules are checked in
        /// order and the first match wins.
        /// </summary>
        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser,
            IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            Check.NotMainThread();
            Uri uri;
            try
            {
                uri = new Uri(request.Url);
            }
            catch (UriFormatException e)
            {
                Logging.Warn($"Blocking navigation to malformed URL ({e.Message}): {request.Url}");
                // A URL that System.Uri cannot parse is cancelled before any other rule, even
                // before login.
                return true;
            }

            // The Chrome DevTools may be launched at any point.
            if (Urls.IsDeveloperToolsUrl(request.Url))
            {
                return false;
            }

            // Until login is complete, we allow navigation out of the window,
            // e.g. for login with SAML.
            if (!HasLoggedIn)
            {
                return false;
            }

            // File URLs pass only when they equal one of the embedded pages; any other local file
            // is blocked.
            if (uri.IsFile)
            {
                if (Urls.IsEmbeddedResourceUrl(uri))
                {
                    return false;
                }
            }
            else
            {
                if (request.Url.StartsWith("https://checkout.stripe.com"))
                {
                    return false;
                }
                // Download URLs are cancelled as navigations and the main window fetches the file
                // instead.
                if (DownloadWindow.ShouldDownloadUrl(request.Url))
                {
                    _windowParent.DownloadFileUri(request.Url);
                    return true;
                }

                // Allows the local development host or any subdomain of it, plus one fixed staging
                // host prefix.
                if (uri.Host == Host.LocalBaseUrl || uri.Host.EndsWith($".{Host.LocalBaseUrl}") || request.Url.StartsWith("https://desktop-staging.jaltetra.com"))
                {
                    return false;
                }

                if (request.Url.StartsWith("blob:")) {
                    return false;
                }

                // ResourceHandlerFactory decides what counts as an element frame; both the frame
                // request and anything navigating inside such a frame are allowed.
                if (ResourceHandlerFactory.IsElementFrameRequest(request))
                {
                    return false;
                }

                if (ResourceHandlerFactory.IsInsideElementFrame(frame))
                {
                    return false;
                }

                // On the API host only this one exact picker path is allowed; every other API path
                // falls through and is blocked.
                if (Host.IsApiUrl(request.Url) && uri.AbsolutePath == "/-/bitmoji/picker")
                {
                    return false;
                }
            }

            Logging.Warn($"Blocking navigation to URL: {request.Url}");
            Logging.Warn($"Request host: {uri.Host}");
            return true;
        }

        /// <summary>
        /// Before login, every request gets a fresh MainResourceRequestHandler carrying
        /// LoginDelegate; after login, returning null gives CEF its default handling.
        /// </summary>
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            if (HasLoggedIn)
            {
                return null;
            }
            return new MainResourceRequestHandler
            {
                LoginDelegate = LoginDelegate
            };
        }

        /// <summary>
        /// Returning true cancels every attempt to open a URL in a new tab or window.
        /// </summary>
        protected override bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return true;
        }
    }


    internal class Urls
    {
        /// <summary>
        /// Built once at type initialization from absolute file paths; Uri.Equals ignores the
        /// fragment, so page.html#x still matches page.html.
        /// </summary>
        private static readonly Uri[] EmbeddedResourceUris =
        {
            new Uri(Localization.GetHtmlPath()),
            new Uri(System.IO.Path.Combine(Host.EmbeddedWebDir, "surveys.html")),
        };

        /// <summary>
        /// A plain substring test, so the marker may appear anywhere in the URL, including the
        /// query.
        /// </summary>
        public static bool IsLoginCompleteUrl(string url)
        {
            return url.Contains("/account/desktop-login/complete");
        }

        public static bool IsIllegalUrl(string url)
        {
            return url.Contains("slack.com/messages");
        }

        /// <summary>
        /// Throws UriFormatException for a string that is not an absolute URI.
        /// </summary>
        public static bool IsEmbeddedResourceUrl(string url)
        {
            return IsEmbeddedResourceUrl(new Uri(url));
        }

        public static bool IsEmbeddedResourceUrl(Uri uri)
        {
            return EmbeddedResourceUris.Any(resourceUri => uri.Equals(resourceUri));
        }

        public static bool IsDeveloperToolsUrl(string url)
        {
            // Null-safe: a null URL yields false.
            return url?.StartsWith("devtools://") ?? false;
        }
    }
}
