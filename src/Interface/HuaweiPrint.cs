/*
 * Relays print jobs to a platform WebSocket server on PlatPort and routes the server's
 * asynchronous replies back to the session that asked. Print stores the caller's session and
 * logistics numbers under request.state and sends a sendPrinterData command. It returns only
 * whether that send went through. The server's reply arrives in SocketClient_dealReceivedMessage,
 * which matches it by requestId, removes both cached entries and pushes the result messages to the
 * stored session. Each of the two dictionaries has its own lock. NotifyPrint turns a separately
 * delivered notification into a recorded result.
 */
using EltaRia.Core;
using EltaRia.Data;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EltaRia.Interface
{
    public class HuaweiPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// The one connection to the platform server; it is opened in the constructor, closed in
        /// Dispose, and carries every command.
        /// </summary>
        private WebSocketClient socketClient;
        public override PrintPlatEnums PrintPlat
        {
            get
            {
                return PrintPlatEnums.华为;
            }
        }
        public override int PlatPort
        {
            get
            {
                // The port comes from the WsPort on the enum value's attribute; 5009 is used only
                // when that attribute is absent.
                int port = 5009;
                var attr = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (attr != null)
                    return attr.WsPort;
                return port;
            }
        }

        /// <summary>
        /// 缓存当前任务的连接
        /// </summary>
        private Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();
        private readonly object ___LOCK___ = new object();
        /// <summary>
        /// Guards dicTaskLogistics only; DicPrintSession has its own lock, so the two caches are
        /// never locked together.
        /// </summary>
        private readonly object ___LOCKTask___ = new object();
        /// <summary>
        /// 请求打印单号列表
        /// </summary>
        private Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();
        public HuaweiPrint()
        {
            // The handler is attached before ConnectServer, so messages are routed from the first
            // one received.
            socketClient = new WebSocketClient(PlatPort, "");
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            socketClient.ConnectServer();
        }
        public override bool IsConnected => socketClient.IsConnect;

        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            DealMessageTryCatch(PrintPlat.ToString() + "收到通知", receivedMessage, () =>
            {
                // Only replies whose Cmd is sendPrinterData are handled; any other message is
                // parsed and then ignored.
                var cmdResponse = JsonUtils.DeJson<Data.HuaWeiCommand.PrintResponse>(receivedMessage);
                BaseResponse response = null;
                if (cmdResponse.Cmd == "sendPrinterData")
                {
                    // The outcome is recorded first, keyed by requestId, with a resultCode of "0"
                    // meaning success.
                    AddMemeryPrintResult(new Data.PrintResponse
                    {
                        state = cmdResponse.requestId,
                        isSuccess = cmdResponse.resultCode == "0"
                    });
                    System.Threading.Thread.Sleep(100);
                    List<string> logisticss = new List<string>();
                    // Takes and removes the numbers that Print stored. If none were stored, the
                    // list stays empty and the result messages carry no entries.
                    lock (___LOCKTask___)
                    {
                        if (dicTaskLogistics.ContainsKey(cmdResponse.requestId))
                        {
                            logisticss = dicTaskLogistics[cmdResponse.requestId];
                            dicTaskLogistics.Remove(cmdResponse.requestId);
                        }
                    }
                    //每个请求只有这一个回复，取出会话后即移除
                    WebSocketSession printSession;
                    lock (___LOCK___)
                    {
                        // For an unknown id, TryGetValue leaves printSession null and Remove
                        // changes nothing, so the result is then only recorded and logged.
                        DicPrintSession.TryGetValue(cmdResponse.requestId, out printSession);
                        DicPrintSession.Remove(cmdResponse.requestId);
                    }
                    // On success, the completed response is recorded and two messages go out in
                    // order: a copy marking every entry 渲染中, then the 打印完成 response. Both are
                    // logged whether or not the session is still connected.
                    if (cmdResponse.resultCode == "0")
                    {
                        response = new NotifyPrintResponse
                        {
                            cmd = "notifyPrintResult",
                            printPlat = PrintPlat,
                            isSuccess = true,
                            state = cmdResponse.requestId,
                            message = cmdResponse.resultInfo,
                            status = PrintResultStatus.打印完成,
                            logisticsResults = logisticss.Select(z => new NotifyPrintResponse.LogiticsResult
                            {
                                isSuccess = true,
                                logisticsNo = z,
                                message = "SUCCESS",
                                status = PrintStatus.打印完成
                            }).ToList(),
                            PlatResponse = receivedMessage
                        };
                        AddMemeryPrintResult(response as NotifyPrintResponse);
                        var printingResp = new NotifyPrintResponse
                        {
                            printPlat = response.printPlat,
                            isSuccess = response.isSuccess,
                            cmd = response.cmd,
                            message = response.message,
                            state = response.state,
                            status = PrintResultStatus.渲染中,
                            logisticsResults = logisticss.Select(z => new NotifyPrintResponse.LogiticsResult
                            {
                                isSuccess = true,
                                logisticsNo = z,
                                message = "SUCCESS",
                                status = PrintStatus.渲染中
                            }).ToList(),
                            PlatResponse = receivedMessage
                        };
                        // Sends only to a session that is still connected; a closed session simply
                        // misses the message.
                        if (printSession != null && printSession.Connected)
                        {
                            printSession.Send(JsonUtils.ToJson(printingResp));
                        }
                        LogHelper.WriteLog(LogLevel.Info, PrintPlat.ToString() + "-" + response.cmd + "回传: " + JsonUtils.ToJson(printingResp));
                        if (printSession != null && printSession.Connected)
                        {
                            printSession.Send(JsonUtils.ToJson(response));
                        }
                        LogHelper.WriteLog(LogLevel.Info, PrintPlat.ToString() + "-" + response.cmd + "回传: " + JsonUtils.ToJson(response));
                        // Returns early so that the shared send at the end runs only for failures.
                        return;
                    }
                    else
                    {
                        // On failure, every stored number is reported as 打印失败 with the server's
                        // resultInfo. code becomes "205" when that text contains either of the two
                        // marker words checked below, and is empty otherwise.
                        response = new Data.PrintResponse
                        {
                            isSuccess = false,
                            state = cmdResponse.requestId,
                            printPlat = PrintPlat,
                            cmd = PrintCmd.print.ToString(),
                            message = cmdResponse.resultInfo,
                            status = cmdResponse.resultCode != "0" ? PrintResultStatus.打印失败 : PrintResultStatus.渲染中,
                            code = !string.IsNullOrEmpty(cmdResponse.resultInfo) && (cmdResponse.resultInfo.Contains("重复") || cmdResponse.resultInfo.Contains("redefined")) ? "205" : "",
                            logisticsResults = logisticss == null ? null : logisticss.Select(z => new Data.PrintResponse.LogiticsResult
                            {
                                isSuccess = false,
                                logisticsNo = z,
                                message = cmdResponse.resultInfo,
                                status = PrintStatus.打印失败
                            }).ToList(),
                            PlatResponse = receivedMessage
                        };
                    }
                    if (printSession != null && printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(response));
                    }
                }
            });
        }
        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            PrintResponse response = new PrintResponse
            {
                cmd = PrintCmd.print.ToString(),
                state = request.state
            };
            DoTryCatch(request, "打印", () =>
            {
                // printDataList holds a lazy Select, so each entry's printDataJson is parsed only
                // when the object is serialized below. A parse error surfaces at that point and
                // goes to the error handler, as does a null task.
                object obj = new
                {
                    Cmd = "sendPrinterData",
                    requestId = request.state,
                    version = request.version,
                    printDataList = request.task.logistics.Select(p => JsonUtils.DeJson<object>(p.printDataJson)),
                };
                // Numbers are cached only for a non-empty list, and only the first list for a
                // given state is kept; a repeated state reuses the older numbers.
                if (request.task.logistics.Count > 0)
                {
                    lock (___LOCKTask___)
                    {
                        if (dicTaskLogistics == null)
                        {
                            dicTaskLogistics = new Dictionary<string, List<string>>();
                        }
                        if (!dicTaskLogistics.ContainsKey(request.state))
                        {
                            dicTaskLogistics.Add(request.state, request.task.logistics.Select(z => z.logisticsNo).ToList());
                        }
                    }
                }
                // The session, by contrast, is always stored, so a repeated state replaces the
                // older session.
                lock (___LOCK___)
                {
                    if (!DicPrintSession.ContainsKey(request.state))
                    {
                        DicPrintSession.Add(request.state, session);
                    }
                    else
                    {
                        DicPrintSession[request.state] = session;
                    }
                }
                string message = JsonUtils.ToJson(obj);
                LogHelper.WriteLog(LogLevel.Info, request.printPlat.ToString() + ": 请求: " + message);
                // Passes a 5000 timeout to the send. A result of "SUCCESS" counts as sent; any
                // other text is copied into message with code connect_faild. This covers delivery
                // only, and the print result arrives later in SocketClient_dealReceivedMessage.
                string result = socketClient.SendMessage(message, 5000, false);
                response.code = result == "SUCCESS" ? "" : "connect_faild";
                response.message = result;
                response.isSuccess = result == "SUCCESS" ? true : false;
                // Records the send outcome under state; the reply handler records again under the
                // same id when the server answers.
                AddMemeryPrintResult(response);
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // Always throws; result queries are not handled for this platform.
            throw new Exception($"平台{request.printPlat.ToString()}暂不支持设置打印结果查询");
        }

        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            NotifyPrintResponse response = new NotifyPrintResponse
            {
                cmd = PrintCmd.notifyPrintResult.ToString(),
                printPlat = PrintPlat
            };
            ServiceUtils.DoTryCatch("获取打印结果通知", () =>
            {
                // notifyData is parsed with the WphCommand response type, not the command type
                // that the socket handler uses.
                Data.WphCommand.PrintResponse printResponse = JsonUtils.DeJson<Data.WphCommand.PrintResponse>(request.notifyData);
                // Unparseable data yields a failed response without recording any result.
                if (printResponse == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                    return;
                }
                response.message = printResponse.msg;

                // A code of "200" means overall success; any other code, including an empty one,
                // gives 打印失败 and isSuccess false.
                response.status = printResponse.code == "200" ?
                    PrintResultStatus.打印完成 : PrintResultStatus.打印失败;
                response.previewURL = printResponse.previewURL;
                response.state = printResponse.requestID;
                // The "205" code follows the same marker-word rule as the socket reply handler,
                // applied here to msg.
                response.code = !string.IsNullOrEmpty(printResponse.msg) && (printResponse.msg.Contains("重复") || printResponse.msg.Contains("redefined")) ? "205" : "";
                // If details is absent, the null-conditional leaves logisticsResults null. Each
                // detail counts as printed only when its status is exactly "success".
                response.logisticsResults = printResponse.details?.Select(p => new NotifyPrintResponse.LogiticsResult
                {
                    status = p.status == "success" ? PrintStatus.打印完成 : PrintStatus.打印失败,
                    isSuccess = p.status == "success" ? true : false,
                    logisticsNo = p.printId,
                    message = p.msg,
                }).ToList();
                response.isSuccess = printResponse.code == "200" ? true : false;
                AddMemeryPrintResult(response);
            },
            (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Always throws; printer configuration is not handled for this platform.
            throw new Exception($"平台{request.printPlat.ToString()}暂不支持设置打印机配置");
        }
        public bool IsConnect(int timeOut)
        {
            // Passes the timeout to the socket client's connection check.
            return socketClient.IsConnected(timeOut);
        }
        public void Dispose()
        {
            // Closes the one socket connection opened in the constructor.
            socketClient.Dispose();
        }
    }
}
