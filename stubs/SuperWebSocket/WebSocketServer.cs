// Stand-in for SuperWebSocket (no registry serves it): a WebSocket server on 127.0.0.1 that accepts any request
// path, over TcpListener and System.Net.WebSockets.WebSocketProtocol, with optional TLS.
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace SuperWebSocket
{
    public class WebSocketSession
    {
        private readonly TcpClient client;
        private readonly System.Net.WebSockets.WebSocket socket;
        private readonly WebSocketServer server;
        private readonly object sendLock = new object();
        private int closed;

        internal WebSocketSession(WebSocketServer server, TcpClient client, System.Net.WebSockets.WebSocket socket)
        {
            this.server = server;
            this.client = client;
            this.socket = socket;
        }

        public bool Connected => closed == 0 && socket.State == WebSocketState.Open;

        /// <summary>
        /// Sends one text message; safe from many threads, and silent once the session is closed.
        /// </summary>
        public void Send(string message)
        {
            lock (sendLock)
            {
                if (!Connected)
                {
                    return;
                }
                try
                {
                    socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch
                {
                    Close(CloseReason.SocketError);
                }
            }
        }

        public void Close()
        {
            Close(CloseReason.ServerClosing);
        }

        internal void Close(CloseReason reason)
        {
            if (Interlocked.Exchange(ref closed, 1) == 1)
            {
                return;
            }
            try
            {
                if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
                {
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000);
                }
            }
            catch
            {
            }
            client.Close();
            server.OnClosed(this, reason);
        }

        internal void Receive(int bufferSize, int maxLength)
        {
            var buffer = new byte[Math.Max(bufferSize, 4096)];
            var message = new MemoryStream();
            try
            {
                while (Connected)
                {
                    var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Close(CloseReason.ClientClosing);
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (maxLength > 0 && message.Length > maxLength)
                    {
                        Close(CloseReason.ProtocolError);
                        return;
                    }
                    if (result.EndOfMessage)
                    {
                        // Only text messages reach NewMessageReceived, and a finished binary
                        // message is dropped. SuperWebSocket raises NewDataReceived for binary
                        // messages, and this stub has no such event.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            server.OnMessage(this, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                        }
                        message.SetLength(0);
                    }
                }
            }
            catch
            {
                Close(CloseReason.ClientClosing);
            }
        }
    }

    public class WebSocketServer : IDisposable
    {
        private ServerConfig config;
        private X509Certificate2 certificate;
        private TcpListener listener;
        private readonly List<WebSocketSession> sessions = new List<WebSocketSession>();

        public event SessionHandler<WebSocketSession> NewSessionConnected;
        public event SessionHandler<WebSocketSession, string> NewMessageReceived;
        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        public bool Setup(ServerConfig config)
        {
            if (config == null || config.Port <= 0 || config.Port > 65535)
            {
                return false;
            }
            if (config.Security == "tls")
            {
                try
                {
                    certificate = new X509Certificate2(config.Certificate.FilePath);
                }
                catch
                {
                    return false;
                }
                if (!certificate.HasPrivateKey)
                {
                    return false;
                }
            }
            // MaxConnectionNumber and ClearIdleSession are stored here but not enforced.
            // SuperSocket refuses connections beyond MaxConnectionNumber and, when
            // ClearIdleSession is on, closes idle sessions.
            this.config = config;
            return true;
        }

        /// <summary>
        /// False when the port cannot be bound.
        /// </summary>
        public bool Start()
        {
            if (config == null)
            {
                return false;
            }
            try
            {
                listener = new TcpListener(IPAddress.Loopback, config.Port);
                listener.Start(config.ListenBacklog > 0 ? config.ListenBacklog : 100);
            }
            catch (SocketException)
            {
                listener = null;
                return false;
            }
            var accepting = listener;
            new Thread(() => Accept(accepting)) { IsBackground = true, Name = config.Name }.Start();
            return true;
        }

        public IEnumerable<WebSocketSession> GetAllSessions()
        {
            lock (sessions)
            {
                return sessions.ToList();
            }
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
            foreach (var session in GetAllSessions())
            {
                session.Close(CloseReason.ServerShutdown);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Accept(TcpListener accepting)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = accepting.AcceptTcpClient();
                }
                catch
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            WebSocketSession session;
            try
            {
                Stream stream = client.GetStream();
                if (certificate != null)
                {
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsServer(certificate);
                    stream = ssl;
                }
                string key = ReadUpgradeKey(stream);
                if (key == null)
                {
                    var refusal = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(refusal, 0, refusal.Length);
                    client.Close();
                    return;
                }
                string accept;
                using (var sha1 = SHA1.Create())
                {
                    accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                }
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                stream.Write(answer, 0, answer.Length);
                stream.Flush();
                var socket = WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(config.KeepAliveTime > 0 ? config.KeepAliveTime : 60));
                session = new WebSocketSession(this, client, socket);
            }
            catch
            {
                client.Close();
                return;
            }
            lock (sessions)
            {
                sessions.Add(session);
            }
            NewSessionConnected?.Invoke(session);
            session.Receive(config.ReceiveBufferSize, config.MaxRequestLength);
        }

        /// <summary>
        /// Reads the HTTP upgrade request up to its blank line and returns its Sec-WebSocket-Key, or null.
        /// </summary>
        private static string ReadUpgradeKey(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0 || head.Length > 16384)
                {
                    return null;
                }
                head.Append((char)b);
            }
            return head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                .Select(line => line.Substring(line.IndexOf(':') + 1).Trim())
                .FirstOrDefault();
        }

        internal void OnMessage(WebSocketSession session, string message)
        {
            NewMessageReceived?.Invoke(session, message);
        }

        internal void OnClosed(WebSocketSession session, CloseReason reason)
        {
            lock (sessions)
            {
                sessions.Remove(session);
            }
            SessionClosed?.Invoke(session, reason);
        }
    }
}
