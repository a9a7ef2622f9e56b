using System;
using System.Security.Authentication;
using System.Threading;
using System.Windows.Forms;
using WebSocket4Net;

namespace EltaRia
{
    /// <summary>
    /// 消息处理委托
    /// </summary>
    /// <param name="value">消息</param>
    public delegate void DealReceivedMessage(string value);

    /// <summary>
    /// WebSocket客户端
    /// </summary>
    public class WebSocketClient : IDisposable
    {
        #region 变量

        /// <summary>
        /// 客户端控件
        /// </summary>
        private WebSocket4Net.WebSocket socketClient;

        /// <summary>
        /// 连接状态
        /// </summary>
        private bool isConnected = false;

        /// <summary>
        /// 返回的消息
        /// </summary>
        private string messageReceived = "";

        /// <summary>
        /// WebSocket连接端口
        /// </summary>
        private int port;

        /// <summary>
        /// Only Dispose takes this lock.
        /// </summary>
        private readonly object __LOCK__ = new object();

        /// <summary>
        /// WebSocket连接API的后缀
        /// </summary>
        private string apiName;

        /// <summary>
        /// 连接定时器
        /// </summary>
        private System.Threading.Timer timer;

        /// <summary>
        /// 当前操作状态
        /// </summary>
        private bool isDoing = false;

        /// <summary>
        /// 是否允许重连
        /// </summary>
        private bool isAllowConnect = false;

        #endregion

        #region 事件

        /// <summary>
        /// 消息处理事件
        /// </summary>
        public event DealReceivedMessage dealReceivedMessage;

        #endregion

        #region 构造函数

        /// <summary>
        /// Leaves port at 0 and creates no timer, so no automatic reconnect runs for an instance
        /// made this way.
        /// </summary>
        public WebSocketClient()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WebSocketClient(int _port, string _apiName = "")
        {
            this.port = _port;
            this.apiName = _apiName;
            //激活定时器
            timer = new System.Threading.Timer(new TimerCallback(TimerCallBack), null, 5000, 1000);

        }
        #endregion

        #region 方法

        /// <summary>
        /// 连接服务
        /// </summary>
        /// <returns></returns>
        public bool ConnectServer()
        {
            // isConnected turns true only in the Opened handler. While an earlier Open is still
            // pending, no other socket is built; a socket that failed or closed is released first.
            if (isConnected)
            {
                return true;
            }
            try
            {
                if (socketClient != null)
                {
                    if (socketClient.State == WebSocketState.Connecting)
                    {
                        return true;
                    }
                    // Detaching the handlers first keeps a late Closed event from the old socket
                    // from clearing isConnected for the new one.
                    socketClient.Opened -= SocketClient_Opened;
                    socketClient.Closed -= SocketClient_Closed;
                    socketClient.MessageReceived -= SocketClient_MessageReceived;
                    socketClient.Dispose();
                }
                // Only port 28613 uses the wss scheme, and every other port uses plain ws. The
                // remaining constructor arguments are the same in both branches.
                if (port == 28613)
                {
                    socketClient = new WebSocket4Net.WebSocket("wss://127.0.0.1:" + port.ToString() + (string.IsNullOrEmpty(apiName) ? "" : apiName), "", null, null, "", "", WebSocketVersion.None, null, SslProtocols.None, 0);
                }
                else
                {
                    socketClient = new WebSocket4Net.WebSocket("ws://127.0.0.1:" + port.ToString() + (string.IsNullOrEmpty(apiName) ? "" : apiName), "", null, null, "", "", WebSocketVersion.None, null, SslProtocols.None, 0);
                }

                // The handlers are attached before Open, so an Opened event raised during the
                // handshake is not missed.
                socketClient.Opened += SocketClient_Opened;
                socketClient.Closed += SocketClient_Closed;
                socketClient.MessageReceived += SocketClient_MessageReceived;
                socketClient.Open();

                // This is reached only when Open did not throw. From here on, the timer retries on
                // each tick while the socket is down. An exception returns false and leaves this
                // flag unchanged.
                isAllowConnect = true;
                // true means an Open was started, not that the socket is open yet.
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="msg">消息</param>
        /// <param name="timeOut">超时时间</param>
        /// <param name="isWaitReply">是否等待回复</param>
        /// <returns></returns>
        public string SendMessage(string msg, int timeOut = 5000, bool isWaitReply = false)
        {
            try
            {
                // Cleared before sending, so a reply left over from an earlier call is not taken
                // for this call's reply.
                messageReceived = string.Empty;
                string connectMessage = string.Empty;

                Thread thread = new Thread(() =>
                {
                    // With timeOut 5000 each step is 500 ms, so the connect wait and the reply
                    // wait can each last up to about 5 s.
                    int timeout1 = timeOut / 10;
                    if (!isConnected)
                    {
                        // Its return value is ignored, and the wait below decides the outcome.
                        this.ConnectServer();
                        // Open does not wait for the handshake: the connection is waited for as
                        // long as a reply would be.
                        for (int i = 0; i < 10 && !isConnected; i++)
                        {
                            Thread.Sleep(timeout1);
                        }
                        if (!isConnected)
                        {
                            // Written on the helper thread and read after Join. The caller gets
                            // this text instead of SUCCESS.
                            connectMessage = "客户端连接已断开";
                            return;
                        }
                    }
                    //发送消息
                    socketClient.Send(msg);
                    //判断是否需要接受返回值
                    if (!isWaitReply)
                    {
                        // Without isWaitReply the call returns right after Send.
                        return;
                    }
                    //等待客户端返回消息
                    for (int i = 0; i < 10; i++)
                    {
                        // messageReceived is filled only when dealReceivedMessage has a
                        // subscriber. Without one, this loop always runs the full ten steps.
                        if (!string.IsNullOrEmpty(messageReceived))
                        {
                            break;
                        }
                        Thread.Sleep(timeout1);
                    }
                });
                thread.IsBackground = true;
                thread.Start();
                // Twice timeOut covers both ten-step waits. If the limit passes, the thread keeps
                // running in the background and the method returns anyway.
                thread.Join(timeOut * 2);

                //连接失败
                if (!string.IsNullOrEmpty(connectMessage))
                {
                    return connectMessage;
                }
                // Returned whenever no connection failure was recorded, whether or not a reply
                // arrived. Callers see the reply text only through dealReceivedMessage.
                return "SUCCESS";
            }
            catch
            {
                // Catches errors from creating or starting the thread. An exception thrown inside
                // the thread, such as from Send, is not caught here.
                return "连接失败！";
            }
        }

        /// <summary>
        /// Reads the flag immediately, without waiting or connecting.
        /// </summary>
        public bool IsConnect
        {
            get { return this.isConnected; }
        }

        /// <summary>
        /// 是否已经连接
        /// </summary>
        /// <returns>true-连接 false-未连接</returns>
        public bool IsConnected(int timeout)
        {
            // Only waits for an Open that is already under way and starts no connection itself.
            Thread thread2 = new Thread(() =>
            {
                int timeout1 = timeout / 10;
                for (int i = 0; i < 10; i++)
                {
                    if (isConnected)
                    {
                        break;
                    }
                    Thread.Sleep(timeout1);
                }
            });
            thread2.IsBackground = true;
            thread2.Start();
            // With timeout 2000 the helper checks every 200 ms, and Join stops waiting after 2000
            // ms at the latest.
            thread2.Join(timeout);
            return isConnected;
        }

        public bool JudgeIsConnected(int timeout)
        {
            // A connection this client already held is left open; only the one made here is closed.
            bool wasConnected = isConnected;
            try
            {
                // An Open started here keeps going past timeout. The method only reports whether
                // it finished in time.
                this.ConnectServer();
                Thread thread2 = new Thread(() =>
                {
                    int timeout1 = timeout / 10;
                    for (int i = 0; i < 10; i++)
                    {
                        if (isConnected)
                        {
                            break;
                        }
                        Thread.Sleep(timeout1);
                    }
                });
                thread2.IsBackground = true;
                thread2.Start();
                thread2.Join(timeout);
                return isConnected;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Setting socketClient to null means the next ConnectServer builds a fresh socket
                // without the old-socket cleanup.
                if (isConnected && !wasConnected)
                {
                    //关闭连接
                    socketClient.Close();
                    socketClient.Dispose();
                    isConnected = false;
                    socketClient = null;
                }
            }

        }

        private void SocketClient_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Empty messages are dropped. With no subscriber, a message is not stored either.
            if (e != null && !string.IsNullOrEmpty(e.Message))
            {
                if (dealReceivedMessage != null)
                {
                    //赋值返回值
                    messageReceived = e.Message;
                    //触发处理事件
                    dealReceivedMessage(e.Message);
                }
            }

        }

        private void SocketClient_Closed(object sender, EventArgs e)
        {
            // Clearing the flag lets the timer start a new connection on its next tick once
            // isAllowConnect is set.
            isConnected = false;
        }

        private void SocketClient_Opened(object sender, EventArgs e)
        {
            isConnected = true;
        }


        /// <summary>
        /// 定时器响应事件
        /// </summary>
        /// <param name="state"></param>
        private void TimerCallBack(object state)
        {
            //判断当前任务是否正在执行
            if (isDoing)
            {
                // The timer first fires 5 s after construction and then every second. A tick that
                // arrives while the previous one is still inside ConnectServer returns here.
                return;
            }
            try
            {
                isDoing = true;
                // The timer only reconnects. It never makes the first connection, because
                // isAllowConnect is set by a successful ConnectServer call.
                if (isAllowConnect && !isConnected)
                {
                    this.ConnectServer();
                }
            }

            finally
            {
                // Reset even when ConnectServer throws, so later ticks are not blocked for good.
                isDoing = false;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // The timer is disposed first so no further ticks are scheduled while the socket is
            // being closed.
            lock (__LOCK__)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                if (socketClient != null)
                {
                    //关闭连接
                    socketClient.Close();
                    socketClient.Dispose();
                    // The flag and the reference are cleared here directly rather than left to the
                    // Closed handler.
                    isConnected = false;
                    socketClient = null;
                }
            }
        }

        #endregion
    }
}
