/*
 * Wraps a SuperWebSocket server that listens on a port, optionally over TLS from a certificate
 * file, and raises OnReceivedMessage for each text message. Start builds a fresh server, wires the
 * session events, then configures and starts it. Stop closes every session and disposes the
 * server. Both methods share the single serverSocket field, so Start after Stop works because
 * Start always creates a new instance.
 */
using SuperWebSocket;
using SuperSocket.SocketBase;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace EltaRia.WebSocket
{
    public class WebSocketServer
    {
        private SuperWebSocket.WebSocketServer serverSocket = new SuperWebSocket.WebSocketServer();
        public event ReceivedMessageEventHandler OnReceivedMessage;

        public void Start(int port, string filePath = null)
        {
            // Replaces any earlier instance, including the one from the field initializer, so
            // Start can follow Stop, which sets the field to null.
            serverSocket = new SuperWebSocket.WebSocketServer();
            serverSocket.NewSessionConnected += ServerSocket_NewSessionConnected;
            serverSocket.NewMessageReceived += ServerSocket_NewMessageReceived;
            serverSocket.SessionClosed += ServerSocket_SessionClosed;

            var config = new SuperSocket.SocketBase.Config.ServerConfig
            {
                Name = "PrintAssistant_WebSocket" + (string.IsNullOrEmpty(filePath) ? "_WS" : "_WSS"),
                Port = port,//监听的端口号
                MaxConnectionNumber = 500,//允许的最大连接数
                ClearIdleSession = false,//是否清除空闲会话
                ClearIdleSessionInterval = 120,//清除空闲会话的时间间隔，单位秒
                ListenBacklog = 10,//监听挂起队列的最大长度，它代表着操作系统为应用程序完成三次握手过程所维护的半连接状态。
                MaxRequestLength = 1024 * 1024 * 50,//请求数据的最大长度,超出该数据报直接舍弃
                ReceiveBufferSize = 1024 * 1024 * 1,//消息接受缓冲池大小
                SendBufferSize = 1024 * 1024 * 1,//消息发送缓冲池大小
                KeepAliveInterval = 1,//心跳间隔，单位秒
                KeepAliveTime = 60,//心跳时长, 0 or negative value means disable keep alive checking
                SendingQueueSize = 10,//发送队列最大长度
                SyncSend = false//同步发送数据

            };
            // A non-empty path switches the listener to TLS using that certificate file.
            if (!string.IsNullOrEmpty(filePath))
            {
                config.Certificate = new SuperSocket.SocketBase.Config.CertificateConfig() { FilePath = filePath };
                config.Security = "tls";
            }
            // Setup must succeed before Start is called, and either failure shows a message box
            // and leaves the server not listening.
            if (!serverSocket.Setup(config))
            {
                MessageBox.Show("开启服务器失败"); return;
            }
            if (!serverSocket.Start())
            {
                MessageBox.Show("开启服务器失败"); return;
            }
        }

        private void ServerSocket_SessionClosed(WebSocketSession session, SuperSocket.SocketBase.CloseReason value)
        {
            session.Close();
        }

        private void ServerSocket_NewSessionConnected(WebSocketSession session)
        {

        }

        private void ServerSocket_NewMessageReceived(WebSocketSession session, string message)
        {
            // The handler runs on a thread-pool task, so messages may be handled concurrently and
            // out of arrival order.
            Task.Factory.StartNew(() =>
            {
                OnReceivedMessage?.Invoke(session, message);
            });
        }

        public void Stop()
        {
            // Returns early when Stop has already run, so a second call does nothing.
            if (serverSocket == null)
            {
                return;
            }
            foreach (var session in serverSocket.GetAllSessions())
            {
                session.Close();
            }
            serverSocket.Stop();
            serverSocket.Dispose();
            // Setting the field to null marks the server as stopped for the check above.
            serverSocket = null;
        }
    }
}
