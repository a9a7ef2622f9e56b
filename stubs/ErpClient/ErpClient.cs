// Stand-in for the web ERP, the caller of the print assistant's WebSocket API: it connects, sends each JSON line
// typed or piped on standard input, and prints every message that comes back, one per line. After the input ends
// it waits until no message has come for the quiet time, then closes.
//   mono ErpClient.exe [ws://127.0.0.1:18600/] [quiet seconds, default 5]
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

static class ErpClient
{
    static DateTime lastMessage = DateTime.Now;

    static int Main(string[] args)
    {
        var url = args.Length > 0 ? args[0] : "ws://127.0.0.1:18600/";
        var quiet = TimeSpan.FromSeconds(args.Length > 1 ? double.Parse(args[1]) : 5);
        Console.OutputEncoding = new UTF8Encoding(false);
        var socket = new ClientWebSocket();
        try
        {
            socket.ConnectAsync(new Uri(url), CancellationToken.None).Wait();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("cannot connect to " + url + ": " + ex.GetBaseException().Message);
            return 1;
        }
        var receiver = new Thread(() => Receive(socket)) { IsBackground = true };
        receiver.Start();
        var input = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
        string line;
        while ((line = input.ReadLine()) != null && socket.State == WebSocketState.Open)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(line)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            lastMessage = DateTime.Now;
        }
        while (socket.State == WebSocketState.Open && DateTime.Now - lastMessage < quiet)
        {
            Thread.Sleep(100);
        }
        return 0;
    }

    static void Receive(ClientWebSocket socket)
    {
        var buffer = new byte[65536];
        var message = new MemoryStream();
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    Console.Error.WriteLine("closed by the assistant");
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    Console.WriteLine(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                    lastMessage = DateTime.Now;
                }
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("connection lost: " + ex.GetBaseException().Message);
        }
    }
}
