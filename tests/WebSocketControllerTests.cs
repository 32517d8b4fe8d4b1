/*
 * Runs a loopback websocket-sharp server and drives WebSocketController against it end to end.
 * Each server session records its handshake headers and incoming frames in blocking collections,
 * and Take waits on those with a timeout so a missing event fails the test instead of hanging. The
 * test connects, checks the handshake headers, exchanges binary messages both ways, closes the
 * session from the server to watch the controller reconnect, then disconnects and confirms no new
 * session opens.
 */
extern alias WebSocketSharpServer;
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using WebSocketSharpServer::WebSocketSharp.Server;
using Xunit;
using ServerMessage = WebSocketSharpServer::WebSocketSharp.MessageEventArgs;

namespace Desktop.Tests
{
    public class WebSocketControllerTests
    {
        /// <summary>
        /// One server-side session: what its handshake carried, and what it received.
        /// </summary>
        private class Session : WebSocketBehavior
        {
            /// <summary>
            /// Static because the server creates sessions itself; sessions opened by any server in
            /// this process share this queue.
            /// </summary>
            public static readonly BlockingCollection<Session> Opened = new BlockingCollection<Session>();
            public readonly BlockingCollection<byte[]> Received = new BlockingCollection<byte[]>();
            public NameValueCollection Headers;

            protected override void OnOpen()
            {
                Headers = Context.Headers;
                Opened.Add(this);
            }

            protected override void OnMessage(ServerMessage e) { Received.Add(e.RawData); }

            public void SendBytes(byte[] data) { Send(data); }

            public void CloseFromServer() { Sessions.CloseSession(ID); }
        }

        private static T Take<T>(BlockingCollection<T> collection, int seconds)
        {
            Assert.True(collection.TryTake(out var item, TimeSpan.FromSeconds(seconds)), "timed out");
            return item;
        }

        [Fact]
        public void LinkConnectsDeliversReconnectsAndStops()
        {
            var port = App.FreePort();
            var server = new WebSocketServer(IPAddress.Loopback, port);
            server.AddWebSocketService<Session>("/socket");
            server.Start();
            var window = App.Window;
            var connections = new BlockingCollection<bool>();
            var messages = new BlockingCollection<byte[]>();
            var controller = new WebSocketController($"ws://127.0.0.1:{port}/socket", "secret-token", "1.2.3.4")
            {
                ConnectionDelegate = (sender, connected) => connections.Add(connected),
                MessageDelegate = (sender, data) => messages.Add(data),
            };
            try
            {
                // Connect and Disconnect are invoked on the window's UI thread.
                window.Invoke((Action)controller.Connect);
                var session = Take(Session.Opened, 10);
                Assert.True(Take(connections, 10));
                Assert.Equal("Bearer secret-token", session.Headers["Authorization"]);
                Assert.Equal("1.2.3.4", session.Headers["X-Jaltetra-Device-Version"]);
                // Origin is expected to be the socket URL's scheme, host and port without the
                // path.
                Assert.Equal($"ws://127.0.0.1:{port}", session.Headers["Origin"]);

                session.SendBytes(new byte[] { 1, 2, 3 });
                Assert.Equal(new byte[] { 1, 2, 3 }, Take(messages, 10));
                controller.Send(new byte[] { 4, 5 });
                Assert.Equal(new byte[] { 4, 5 }, Take(session.Received, 10));

                session.CloseFromServer();
                Assert.False(Take(connections, 10));
                // No new session within 15 seconds and then one within the next 10 shows the
                // controller waits before reconnecting.
                Assert.False(Session.Opened.TryTake(out _, TimeSpan.FromSeconds(15)));
                session = Take(Session.Opened, 10);
                Assert.True(Take(connections, 10));

                window.Invoke((Action)controller.Disconnect);
                Assert.False(Take(connections, 10));
                // After Disconnect no session opens for 25 seconds, showing reconnection has
                // stopped.
                Assert.False(Session.Opened.TryTake(out _, TimeSpan.FromSeconds(25)));
            }
            finally
            {
                // Stopping the server in finally frees the port even when an assertion fails.
                server.Stop();
            }
        }
    }
}
