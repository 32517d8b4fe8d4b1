/*
 * Checks that the shared main window is up with its dispatcher on the UI thread, holds a single
 * browser guarded by MainRequestHandler, and loads the React app address.
 */
using System.Linq;
using System.Threading.Tasks;
using CefSharp.WinForms;
using Xunit;

namespace Desktop.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task MainWindowComesUpWithGuardedBrowserThatLoadsFirstPage()
        {
            var window = App.Window;
            Assert.True(App.OnUiThread(() => ApplicationController.Instance.Dispatcher.CheckAccess()));
            var browser = window.Controls.OfType<ChromiumWebBrowser>().Single();
            Assert.IsType<MainRequestHandler>(browser.RequestHandler);
            Assert.Equal(Host.ReactAppUrl, browser.Address);
            Assert.True(await browser.Load(browser.Address));
        }
    }
}
