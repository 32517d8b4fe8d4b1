/*
 * Test helpers: one lazily started program whose main window the tests drive from their own
 * threads, a free loopback port, polling with a deadline, and fakes of CefSharp's request and
 * frame. Parallel runs are off because tests share that window and the static Host state.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Desktop.Tests
{
    /// <summary>
    /// Starts the program once, with Program.Main on a UI thread of its own, and hands out its
    /// main window.
    /// </summary>
    internal static class App
    {
        private static readonly Lazy<MainWindow> Started = new Lazy<MainWindow>(() =>
        {
            // A background thread lets the test process exit while the message loop still runs;
            // Windows Forms needs STA, which [STAThread] on Main does not give a new thread.
            var thread = new Thread(Program.Main) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits until the window has a handle, so that Invoke calls on it work.
            return Until(() => Application.OpenForms.OfType<MainWindow>().FirstOrDefault(window => window.IsHandleCreated));
        });

        public static MainWindow Window => Started.Value;

        /// <summary>
        /// A loopback port that is free now, for a server that a test starts.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port, which is read back and released for the
            // test's own server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static T OnUiThread<T>(Func<T> func) => (T)Window.Invoke(func);

        public static T Until<T>(Func<T> poll, int seconds = 10) where T : class
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            T value;
            // Polls every 50 ms until poll gives non-null, so poll returns null for not yet; past
            // the deadline the test fails with "timed out".
            while ((value = poll()) == null)
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                Thread.Sleep(50);
            }
            return value;
        }
    }

    internal class FakeRequest : IRequest
    {
        public string Url { get; set; }
        public ResourceType ResourceType { get; set; }
    }

    internal class FakeFrame : IFrame
    {
        public string Url { get; set; } = "https://jaltetra.com/";
        public bool IsMain { get; set; } = true;
    }
}
