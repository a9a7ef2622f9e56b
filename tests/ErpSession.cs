using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EltaRia.Tests
{
    /// <summary>
    /// A WebSocket connection to the assistant, as the web ERP opens it.
    /// </summary>
    public class ErpSession : IDisposable
    {
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly BlockingCollection<JObject> messages = new BlockingCollection<JObject>();

        public ErpSession(int port)
        {
            // Waited for on the thread pool: a test thread that made a window has the window's synchronization
            // context, to which the socket's continuations would go while this thread blocks on them.
            Task.Run(() => socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/"), CancellationToken.None)).Wait(5000);
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public void Send(object request)
        {
            var json = JObject.FromObject(request).ToString();
            Task.Run(() => socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, CancellationToken.None)).Wait();
        }

        /// <summary>
        /// The next message that matches, skipping the others; null when none comes in time.
        /// </summary>
        public JObject Next(Func<JObject, bool> match, int seconds = 10)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (messages.TryTake(out JObject message, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                if (match(message))
                {
                    return message;
                }
            }
            return null;
        }

        public JObject Next(string state, int seconds = 10) => Next(m => (string)m["state"] == state, seconds);

        private void Receive()
        {
            var buffer = new byte[65536];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        messages.Add(JObject.Parse(Encoding.UTF8.GetString(message.ToArray())));
                        message.SetLength(0);
                    }
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            socket.Dispose();
        }
    }
}
