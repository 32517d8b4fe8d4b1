/*
 * Keeps one authenticated socket connection alive and reports its state and incoming bytes through
 * two delegates. All fields are changed on the UI dispatcher thread. Socket events arrive on
 * library threads and are re-posted to the dispatcher, where handlers ignore any socket that is no
 * longer _socket. After a close, a 20-second timer reconnects unless Disconnect has paused the
 * controller; while the socket is open, a 30-second timer sends an empty heartbeat message.
 * Blocking socket calls (connect, send and close) run on pool threads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Timers;
using WebSocketSharp;
using WebSocketSharp.Net;

namespace Desktop
{
    public delegate void WebSocketMessageDelegate(WebSocketController sender, byte[] data);
    public delegate void WebSocketConnectionDelegate(WebSocketController sender, bool connected);

    public class WebSocketController
    {
        private const int ReconnectPeriodMs = 20000;
        private const int HearbeatPeriodMs = 30000;
        public WebSocketMessageDelegate MessageDelegate;
        public WebSocketConnectionDelegate ConnectionDelegate;
        private Timer _reconnectTimer;
        private Timer _heartbeatTimer;
        private WebSocket _socket;
        private readonly string _url;
        /// <summary>
        /// Built once and handed to every new socket, so each reconnect sends the same bearer token
        /// and device version.
        /// </summary>
        private readonly List<KeyValuePair<string /* name */, string /* value */>> _headers;
        /// <summary>
        /// Set by Disconnect and cleared by Connect; while it is set, closes and timer ticks never
        /// start a new connection.
        /// </summary>
        private bool _paused;

        public WebSocketController(string url, string authToken, string deviceVersion)
        {
            _url = url;
            _headers = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string,string>("Authorization", string.Format("Bearer {0}", authToken)),
                new KeyValuePair<string, string>("X-Jaltetra-Device-Version", deviceVersion)
            };
        }

        /// <summary>
        /// Precondition: there is no current socket, which DoConnect ensures by calling
        /// DoDisconnect first. _socket is assigned on the UI thread so event handlers can compare
        /// against it at once, while configuration and the blocking Connect run on a pool thread.
        /// </summary>
        private void OpenSocket()
        {
            Check.MainThread();
            Check.True(_socket == null);
            Check.True(!_paused);
            _socket = new WebSocket(_url);
            // Local scope to prevent MessageDelegate's from talking to bad sockets
            WebSocket socket = _socket;
            Task.Run(() =>
            {
                var uri = new Uri(_url);
                // The port is always written out, even when it is the scheme default.
                var origin = $"{uri.Scheme}://{uri.Host}:{uri.Port}";
                socket.Origin = origin;
                // Only enable TLS 1.1 and 1.2 as 1.0 is obsolete and not supported by our backend anymore.
                socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls11 | SslProtocols.Tls12;
                ConfigureProxy(socket, _url);
                socket.CustomHeaders = _headers;
                socket.OnOpen += OnOpened;
                socket.OnMessage += OnDataReceived;
                socket.OnError += OnError;
                socket.OnClose += OnClosed;
                socket.Connect();
            });
        }

        private static void ConfigureProxy(WebSocket socket, string url) {
            var systemProxy = WebRequest.DefaultWebProxy;
            if (systemProxy == null)
            {
                return;
            }

            Check.True(url.StartsWith("ws:") || url.StartsWith("wss:"));
            Uri websocketUri = new Uri("http" + url.Substring(2));
            Uri proxyUrl = systemProxy.GetProxy(websocketUri);
            if (websocketUri.Equals(proxyUrl))
            {
                // No proxy is required. Url is bypassed.
                return;
            }

            var proxyServerUrl = $"{proxyUrl.Scheme}://{proxyUrl.Host}:{proxyUrl.Port}";

            // Credentials come from user info of the form user:pass. Anything else, such as empty
            // user info (one part) or a second colon (three parts), uses empty credentials.
            var userInfo = proxyUrl.UserInfo.Split(':');
            if (userInfo.Length != 2)
            {
                socket.SetProxy(proxyServerUrl, "", "");
                return;
            }

            var userName = userInfo[0];
            var password = userInfo[1];
            socket.SetProxy(proxyServerUrl, userName, password);
        }

        /// <summary>
        /// A null socket counts as neither open nor opening.
        /// </summary>
        private static bool IsOpenOrOpening(WebSocket socket)
        {
            return socket != null && (socket.ReadyState == WebSocketState.Open ||
                                      socket.ReadyState == WebSocketState.Connecting);
        }

        /// <summary>
        /// Hops to the dispatcher to read _socket on the thread that changes it, then sends on a
        /// pool thread. Nothing is queued: a message sent while the socket is not fully open is
        /// dropped and logged.
        /// </summary>
        public void Send(byte[] message)
        {
            // We do this to avoid blocking indefinitely on the UI thead
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                var socket = _socket;
                // Avoid blocking forever while mutations are popped from the
                // queue and sent all on the main thread.
                Task.Run(() =>
                {
                    if (socket != null && socket.ReadyState == WebSocketState.Open)
                    {
                        socket.Send(message);
                    }
                    else
                    {
                        Logging.Info("WEBSOCKET Not connected, dropping " + message.Length + " bytes.");
                    }
                });
            });
        }

        private void OnOpened(object sender, EventArgs args)
        {
            Logging.Info("WEBSOCKET Connected to " + _url);
            // Don't do work on websocket thread
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                // Ignores an open event from a socket that DoConnect has already replaced or
                // Disconnect has dropped.
                if (sender != _socket)
                {
                    return;
                }
                StartHeartbeat();
                ConnectionDelegate?.Invoke(this, true);
            });
        }

        private void OnDataReceived(object sender, MessageEventArgs args)
        {
            // Don't do work on websocket thread
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                if (sender != _socket)
                {
                    return;
                }
                // Also drops data that arrives while the current socket is already closing.
                if (!IsOpenOrOpening(_socket))
                {
                    return;
                }
                MessageDelegate?.Invoke(this, args.RawData);
            });
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            // Only logs; the close event drives state changes and reconnects.
            Logging.Info("WEBSOCKET Failed " + _url + ": " + e.Exception.Message);
        }

        private void OnClosed(object sender, EventArgs args)
        {
            Logging.Info("WEBSOCKET Closed " + _url);
            // Don't do work on websocket thread
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                // An older socket's close is ignored while a newer socket exists. When _socket is
                // null after Disconnect, the close still stops the heartbeat and reports
                // disconnected, and _paused then prevents a reconnect.
                if (sender != _socket && _socket != null)
                {
                    return;
                }

                StopHeartbeat();
                ConnectionDelegate?.Invoke(this, false);

                if (_reconnectTimer != null)
                {
                    _reconnectTimer.Stop();
                }
                if (!_paused)
                {
                    Logging.Info("WEBSOCKET Attempting reconnect in " + ReconnectPeriodMs + "ms.");
                    // Each close replaces any pending timer, so at most one reconnect is
                    // scheduled, 20000 ms later.
                    _reconnectTimer = new Timer(ReconnectPeriodMs);
                    _reconnectTimer.Elapsed += Reconnect;
                    _reconnectTimer.Enabled = true;
                }
            });
        }

        private void Heartbeat(object sender, ElapsedEventArgs e)
        {
            // Don't do work on websocket thread
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                if (IsOpenOrOpening(_socket))
                {
                    Logging.Info("WEBSOCKET Heartbeat " + _url);
                    // Replaces the timer on every beat, so the next beat comes 30 s after this
                    // one; the empty byte array is the heartbeat itself.
                    StartHeartbeat();
                    Send(new byte[0]);
                }
            });
        }

        private void StartHeartbeat()
        {
            Check.MainThread();
            StopHeartbeat();
            _heartbeatTimer = new Timer(HearbeatPeriodMs);
            _heartbeatTimer.Elapsed += Heartbeat;
            _heartbeatTimer.Enabled = true;
        }

        private void StopHeartbeat()
        {
            Check.MainThread();
            if (_heartbeatTimer == null)
            {
                return;
            }
            _heartbeatTimer.Stop();
            _heartbeatTimer = null;
        }

        private void Reconnect(object sender, ElapsedEventArgs e)
        {
            // Don't do work on websocket thread
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                // The timer is cleared first; the paused and already-open checks make a late tick
                // harmless.
                if (_reconnectTimer != null)
                {
                    _reconnectTimer.Stop();
                    _reconnectTimer = null;
                }
                if (_paused)
                {
                    return;
                }
                if (!IsOpenOrOpening(_socket))
                {
                    DoConnect();
                }
            });
        }

        public void Connect()
        {
            _paused = false;
            DoConnect();
        }

        /// <summary>
        /// Cancels any scheduled reconnect and does nothing if a socket is open or connecting;
        /// otherwise it discards the old socket and opens a new one.
        /// </summary>
        private void DoConnect()
        {
            Check.MainThread();
            if (_reconnectTimer != null)
            {
                _reconnectTimer.Stop();
                _reconnectTimer = null;
            }
            if (IsOpenOrOpening(_socket))
            {
                return;
            }
            DoDisconnect();
            Logging.Info("WEBSOCKET Connecting to " + _url);
            OpenSocket();
        }

        public void Disconnect()
        {
            _paused = true;
            DoDisconnect();
        }

        /// <summary>
        /// Close can block, so it runs on a pool thread against a captured reference. _socket is
        /// cleared at once, so that socket's later events fail the sender checks.
        /// </summary>
        private void DoDisconnect()
        {
            Check.MainThread();
            if (IsOpenOrOpening(_socket))
            {
                var socket = _socket;
                Task.Run(() =>
                {
                    Logging.Info("WEBSOCKET Disconnecting from " + _url);
                    socket.Close();
                });
            }
            _socket = null;
        }
    }
}
