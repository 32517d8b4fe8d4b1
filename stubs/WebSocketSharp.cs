/*
 * Replacement for the WebSocketSharp client, whose CustomHeaders the served
 * WebSocketSharp-netstandard lacks: the members that WebSocketController calls, handed on to the
 * framework's System.Net.WebSockets.ClientWebSocket. Origin and the custom headers go out in the
 * handshake; events are raised from the connecting thread and the receive loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp.Net;

namespace WebSocketSharp
{
    public enum WebSocketState
    {
        Connecting,
        Open,
        Closing,
        Closed,
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(byte[] rawData) { RawData = rawData; }
        public byte[] RawData { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    /// <summary>
    /// OnClose carries plain EventArgs and OnError only the exception, where websocket-sharp passes
    /// CloseEventArgs with a code and reason, and an ErrorEventArgs that also has a message.
    /// </summary>
    public class WebSocket
    {
        private readonly Uri _uri;
        private readonly ClientWebSocket _client = new ClientWebSocket();
        private readonly object _sendLock = new object();
        private volatile WebSocketState _readyState = WebSocketState.Connecting;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
        }

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler OnClose;

        public string Origin { get; set; }
        public ClientSslConfiguration SslConfiguration { get; } = new ClientSslConfiguration();
        public IEnumerable<KeyValuePair<string, string>> CustomHeaders { get; set; }
        public WebSocketState ReadyState { get { return _readyState; } }

        public void SetProxy(string url, string username, string password)
        {
            _client.Options.Proxy = new WebProxy(url) { Credentials = new NetworkCredential(username, password) };
        }

        /// <summary>
        /// Blocks until the handshake ends; a failure raises OnError and then OnClose.
        /// </summary>
        public void Connect()
        {
            // Unlike websocket-sharp, which hands EnabledSslProtocols to this socket's own TLS
            // stream, the setting below changes the protocols for every connection the process
            // makes.
            try
            {
                // The framework's client takes its TLS protocols from the process-wide setting.
                ServicePointManager.SecurityProtocol = (SecurityProtocolType)SslConfiguration.EnabledSslProtocols;
                if (Origin != null)
                {
                    _client.Options.SetRequestHeader("Origin", Origin);
                }
                foreach (var header in CustomHeaders ?? new KeyValuePair<string, string>[0])
                {
                    _client.Options.SetRequestHeader(header.Key, header.Value);
                }
                _client.ConnectAsync(_uri, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Closed(e);
                return;
            }
            _readyState = WebSocketState.Open;
            OnOpen?.Invoke(this, EventArgs.Empty);
            Task.Run(Receive);
        }

        /// <summary>
        /// Sends binary frames only; websocket-sharp can also send strings, streams and files.
        /// </summary>
        public void Send(byte[] data)
        {
            lock (_sendLock)
            {
                _client.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Starts the closing handshake; the receive loop raises OnClose when the server answers.
        /// A socket still connecting is aborted instead.
        /// </summary>
        public void Close()
        {
            // Returns once the close frame is sent and before OnClose, whereas websocket-sharp's
            // Close waits for the closing handshake and raises OnClose before it returns.
            if (_readyState != WebSocketState.Open)
            {
                _client.Abort();
                return;
            }
            _readyState = WebSocketState.Closing;
            try
            {
                lock (_sendLock)
                {
                    _client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
                _client.Abort();
            }
        }

        private async Task Receive()
        {
            var buffer = new byte[8192];
            try
            {
                while (true)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await _client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            message.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            if (_readyState == WebSocketState.Open)
                            {
                                _readyState = WebSocketState.Closing;
                                await _client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                            }
                            Closed(null);
                            return;
                        }
                        OnMessage?.Invoke(this, new MessageEventArgs(message.ToArray()));
                    }
                }
            }
            catch (Exception e)
            {
                Closed(_readyState == WebSocketState.Closing ? null : e);
            }
        }

        private void Closed(Exception error)
        {
            _readyState = WebSocketState.Closed;
            if (error != null)
            {
                OnError?.Invoke(this, new ErrorEventArgs(error));
            }
            OnClose?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace WebSocketSharp.Net
{
    public class ClientSslConfiguration
    {
        // None leaves the choice to the system.
        public SslProtocols EnabledSslProtocols { get; set; }
    }
}
