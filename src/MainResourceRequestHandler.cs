using CefSharp;
using CefSharp.Handler;

namespace Desktop
{
    public delegate void LoginDelegate();

    /// <summary>
    /// Watches each request before login and calls LoginDelegate when the login-complete page
    /// loads; every request goes on.
    /// </summary>
    class MainResourceRequestHandler : ResourceRequestHandler
    {
        public LoginDelegate LoginDelegate;

        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            if (Urls.IsLoginCompleteUrl(request.Url))
            {
                LoginDelegate?.Invoke();
            }
            return CefReturnValue.Continue;
        }
    }
}
