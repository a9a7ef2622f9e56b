// Stand-in for SuperSocket.SocketBase (no registry serves it): the session delegates, the close reasons
// and the server configuration that the print assistant sets.
namespace SuperSocket.SocketBase
{
    public enum CloseReason
    {
        Unknown = 0,
        ServerShutdown = 1,
        ClientClosing = 2,
        ServerClosing = 3,
        ApplicationError = 4,
        SocketError = 5,
        TimeOut = 6,
        ProtocolError = 7,
        InternalError = 8
    }

    public delegate void SessionHandler<TAppSession>(TAppSession session);

    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);
}

namespace SuperSocket.SocketBase.Config
{
    public class CertificateConfig
    {
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Only Name, Port, ListenBacklog, MaxRequestLength, ReceiveBufferSize, KeepAliveTime, Certificate and
    /// Security change what the stand-in does; the other values are kept as set.
    /// </summary>
    public class ServerConfig
    {
        public string Name { get; set; }
        public int Port { get; set; }
        public int MaxConnectionNumber { get; set; }
        public bool ClearIdleSession { get; set; }
        public int ClearIdleSessionInterval { get; set; }
        public int ListenBacklog { get; set; }
        public int MaxRequestLength { get; set; }
        public int ReceiveBufferSize { get; set; }
        public int SendBufferSize { get; set; }
        public int KeepAliveInterval { get; set; }
        public int KeepAliveTime { get; set; }
        public int SendingQueueSize { get; set; }
        public bool SyncSend { get; set; }
        public CertificateConfig Certificate { get; set; }
        public string Security { get; set; }
    }
}

namespace SuperSocket.Common
{
    public static class StringExtension
    {
        /// <summary>
        /// 0 for empty or unparsable text.
        /// </summary>
        public static int ToInt32(this string source)
        {
            int.TryParse(source, out int value);
            return value;
        }
    }
}
