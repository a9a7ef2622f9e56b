using System.Threading;
using Xunit;

namespace EltaRia.Tests
{
    public class WebSocketServerTests
    {
        [Fact]
        public void AMessageFromTheClientArrivesAndTheReplyComesBack()
        {
            var server = new EltaRia.WebSocket.WebSocketServer();
            server.OnReceivedMessage += (session, message) => session.Send("echo:" + message);
            server.Start(18611, null);
            var client = new WebSocketClient(18611, "/any/path?x=1");
            try
            {
                string reply = null;
                var replied = new ManualResetEventSlim();
                client.dealReceivedMessage += value => { reply = value; replied.Set(); };
                client.ConnectServer();
                Assert.True(client.IsConnected(3000));

                Assert.Equal("SUCCESS", client.SendMessage("{\"cmd\":\"打印\"}"));

                Assert.True(replied.Wait(3000));
                Assert.Equal("echo:{\"cmd\":\"打印\"}", reply);
            }
            finally
            {
                client.Dispose();
                server.Stop();
            }
        }
    }
}
