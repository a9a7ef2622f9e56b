using SuperWebSocket;

namespace EltaRia.WebSocket
{
    /// <summary>
    /// 收到消息
    /// </summary>
    public delegate void ReceivedMessageEventHandler(WebSocketSession session, string message);
}
