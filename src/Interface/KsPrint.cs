/*
 * Bridges local client sessions to a print service reached through a WebSocket client. Print turns
 * a client request into a print command, sends it through the socket, and records which session
 * and which logistics numbers belong to the task ID. Replies and notifications from the service
 * arrive in SocketClient_dealReceivedMessage. That handler maps them to PrintResponse or
 * NotifyPrintResponse objects, stores them with AddMemeryPrintResult, and relays them to the
 * session registered under the task ID. Two dictionaries, each guarded by its own lock, carry
 * state between these paths, so Print must register a task before its replies can be relayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EltaRia.Core;
using EltaRia.Data;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using SuperWebSocket;

namespace EltaRia.Interface
{
    /// <summary>
    /// 快手打印接口
    /// </summary>
    public class KsPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Connection to the print service. It is created and connected in the constructor and
        /// disposed in Dispose, and every other member uses it without a null check.
        /// </summary>
        WebSocketClient socketClient;

        public override PrintPlatEnums PrintPlat => PrintPlatEnums.快手;

        public override int PlatPort
        {
            get
            {
                // Falls back to 16888 when the platform value carries no MyDescriptionAttribute;
                // otherwise the attribute's WsPort is used.
                int port = 16888;
                MyDescriptionAttribute myDescriptionAttribute = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (myDescriptionAttribute != null)
                    port = myDescriptionAttribute.WsPort;
                return port;
            }
        }

        /// <summary>
        /// Maps a task ID (the request state) to the client session that asked for it. Print writes
        /// to it, and the message handler reads and prunes it, so every access goes through
        /// ___LOCK___.
        /// </summary>
        Dictionary<string, SuperWebSocket.WebSocketSession> DicPrintSession = new Dictionary<string, SuperWebSocket.WebSocketSession>();
        object ___LOCK___ = new object();
        object ___LOCKLogistics___ = new object();
        /// <summary>
        /// Maps a task ID to the logistics numbers submitted with it, because a "print" reply names
        /// only the task and this is how a result is reported per logistics number. Entries are
        /// added once per task and are not removed in this class.
        /// </summary>
        Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();

        public KsPrint()
        {
            socketClient = new WebSocketClient(PlatPort, "/ks/printer");
            // The handler is attached before ConnectServer, so it is already in place when the
            // connection opens.
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            socketClient.ConnectServer();
        }

        public override bool IsConnected => socketClient.IsConnect;

        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            // Only cmd "notifyPrintResult" and "print" are handled; any other cmd returns without
            // relaying. isRelay stays true except for a successful "print" reply. A successful
            // print acknowledgement is therefore stored but not forwarded, while failed prints and
            // every handled notification go back to the client.
            DealMessageTryCatch(PrintPlat.ToString() + "收到通知", receivedMessage, () =>
            {
                // This first parse is only used to read cmd; the message is parsed again into the
                // specific type below.
                Data.CainiaoCommand.BaseResponse response = JsonUtils.DeJson<Data.CainiaoCommand.BaseResponse>(receivedMessage);
                Data.BaseResponse responseData = null;
                bool isRelay = true;
                if (response.cmd == "notifyPrintResult")
                {
                    responseData = NotifyPrint(new NotifyPrintRequest() { notifyData = receivedMessage, printPlat = PrintPlat });
                    responseData.PlatResponse = receivedMessage;
                }
                else if (response.cmd == "print")
                {
                    Data.CainiaoCommand.PrintResponse printResponse = JsonUtils.DeJson<Data.CainiaoCommand.PrintResponse>(receivedMessage);
                    // Starts empty, so a task that is missing from dicTaskLogistics yields an
                    // empty logisticsResults list rather than null.
                    List<string> logisticsList = new List<string>();
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics.ContainsKey(printResponse.taskID))
                            logisticsList = dicTaskLogistics[printResponse.taskID];
                    }
                    // state carries the task ID so the session lookup below can find the client.
                    // code becomes "205" when msg contains "重复" or "redefined", and is empty
                    // otherwise. Each logistics number gets the task-level status, and its message
                    // falls back to the status text when msg is empty. For example, status
                    // "failed", an empty msg and two logistics numbers give isSuccess false, 打印失败,
                    // and two entries with message "failed".
                    responseData = new Data.PrintResponse()
                    {
                        printPlat = PrintPlat,
                        cmd = "print",
                        state = printResponse.taskID,
                        previewURL = printResponse.previewURL,
                        message = printResponse.msg,
                        isSuccess = printResponse.status == "success" ? true : false,
                        code = string.IsNullOrEmpty(printResponse.msg) ? "" : (printResponse.msg.Contains("重复") || printResponse.msg.Contains("redefined") ? "205" : ""),
                        status = (printResponse.status == "success" ? PrintResultStatus.打印完成 : PrintResultStatus.打印失败),
                        logisticsResults = logisticsList?.Select(z => new PrintResponse.LogiticsResult()
                        {
                            isSuccess = printResponse.status == "success" ? true : false,
                            message = string.IsNullOrEmpty(printResponse.msg) ? printResponse.status : printResponse.msg,
                            logisticsNo = z,
                            status = (printResponse.status == "success" ? PrintStatus.打印完成 : PrintStatus.打印失败),
                        }).ToList(),
                    };
                    responseData.PlatResponse = receivedMessage;
                    AddMemeryPrintResult((PrintResponse)responseData);
                    if (responseData.isSuccess)
                        isRelay = false;
                }
                else
                {
                    return;
                }
                WebSocketSession printSession;
                lock (___LOCK___)
                {
                    DicPrintSession.TryGetValue(responseData.state, out printSession);
                }
                // Nothing is sent when the task has no registered session, such as a notification
                // for a task this instance never printed.
                if (printSession != null && isRelay)
                {
                    //已打印完成，只需回传打印中
                    if (responseData.cmd == "notifyPrintResult" && responseData.isSuccess && ((NotifyPrintResponse)responseData).logisticsResults != null && ((NotifyPrintResponse)responseData).logisticsResults.Count > 0)
                    {
                        // The copy rewrites 打印完成 to 渲染中 at task level and for each logistics
                        // number, leaving other statuses untouched. The client receives this copy
                        // before the unchanged response that is sent next.
                        NotifyPrintResponse data = new NotifyPrintResponse()
                        {
                            printPlat = PrintPlat,
                            isSuccess = responseData.isSuccess,
                            cmd = responseData.cmd,
                            message = responseData.message,
                            state = responseData.state,
                            status = ((NotifyPrintResponse)responseData).status == PrintResultStatus.打印完成 ? PrintResultStatus.渲染中 : ((NotifyPrintResponse)responseData).status,
                            logisticsResults = ((NotifyPrintResponse)responseData).logisticsResults.Select(p => new NotifyPrintResponse.LogiticsResult()
                            {
                                isSuccess = p.isSuccess,
                                logisticsNo = p.logisticsNo,
                                message = p.message,
                                seq = p.seq,
                                status = (p.status == PrintStatus.打印完成 ? PrintStatus.渲染中 : p.status)
                            }).ToList(),
                            PlatResponse = receivedMessage,
                        };
                        // Send is skipped if the client has disconnected, but the reply is still
                        // logged.
                        if (printSession.Connected)
                            printSession.Send(JsonUtils.ToJson(data));
                        LogHelper.WriteLog(LogLevel.Info, PrintPlat.ToString() + "-" + responseData.cmd + "回传: " + JsonUtils.ToJson(data));
                    }
                    if (printSession.Connected)
                        printSession.Send(JsonUtils.ToJson(responseData));
                    LogHelper.WriteLog(LogLevel.Info, PrintPlat.ToString() + "-" + responseData.cmd + "回传: " + JsonUtils.ToJson(responseData));
                    // The session entry stays after a "print" reply, so the notify that follows
                    // for the same task can still reach the client. It is dropped only after a
                    // notify that is not progress (渲染中) has been relayed.
                    if (responseData.cmd != "print" && !(responseData is NotifyPrintResponse progress && progress.status == PrintResultStatus.渲染中))
                    {
                        lock (___LOCK___)
                        {
                            if (DicPrintSession.ContainsKey(responseData.state))
                                DicPrintSession.Remove(responseData.state);
                        }
                    }
                }
            });
        }

        #region 打印
        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="session">SuperWebSocket.WebSocketSession</param>
        /// <param name="request">Data.PrintRequest</param>
        /// <returns>Data.PrintResponse</returns>
        public PrintResponse Print(WebSocketSession session, Data.PrintRequest request)
        {
            // Prefilled with cmd, state and platform, so the returned object identifies the
            // request even if the body below fails before assigning a result.
            PrintResponse response = new PrintResponse()
            {
                cmd = "print",
                state = request.state,
                printPlat = PrintPlat,
            };
            DoTryCatch(request, "打印", () =>
            {
                // requestID and taskID are both the client's state. A firstDocumentNumber of 0
                // becomes 1, and a totalDocumentCount of 0 becomes the number of logistics
                // entries, so three entries with both values at 0 send 1 and 3. Each document is
                // the entry's printDataJson parsed to an object, so it is embedded as JSON rather
                // than as a quoted string.
                Dictionary<string, object> requestJson = new Dictionary<string, object>()
                {
                    { "cmd", "print" },
                    { "requestID", request.state },
                    { "version", "1.0" },
                    { "task", new Dictionary<string, object>(){
                        { "taskID", request.state },
                        { "printer", request.task.printer },
                        { "firstDocumentNumber", request.task.firstDocumentNumber == 0 ? 1 : request.task.firstDocumentNumber },
                        { "totalDocumentCount", request.task.totalDocumentCount == 0 ? request.task.logistics.Count : request.task.totalDocumentCount },
                        { "documents", request.task.logistics.Select(p => JsonUtils.DeJson<object>(p.printDataJson)) }
                    } }
                };
                // Logistics numbers are recorded only on the first Print for a task ID; a repeated
                // state keeps the earlier list.
                if (request.task.logistics?.Count > 0)
                {
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics == null)
                            dicTaskLogistics = new Dictionary<string, List<string>>();
                        if (!dicTaskLogistics.ContainsKey(request.state))
                            dicTaskLogistics.Add(request.state, request.task.logistics.Select(z => z.logisticsNo).ToList());
                    }
                }
                // The session is registered before the command is sent, so a reply that arrives
                // quickly can be routed to it. A repeated state replaces the older session.
                lock (___LOCK___)
                {
                    if (!DicPrintSession.ContainsKey(request.state))
                        DicPrintSession.Add(request.state, session);
                    else
                        DicPrintSession[request.state] = session;
                }
                string BodyContent = JsonUtils.ToJson(requestJson);
                LogHelper.WriteLog(LogLevel.Info, request.printPlat.ToString() + ": 请求: " + BodyContent);
                string result = socketClient.SendMessage(BodyContent, 5000,false);
                response.message = result;
                // Only the exact result "SUCCESS" counts as sent; any other text becomes the
                // message with code "connect_faild". The printed outcome arrives later through the
                // message handler as a "print" reply or a notification.
                response.isSuccess = result == "SUCCESS" ? true : false;
                response.code = result == "SUCCESS" ? "" : "connect_faild";
                AddMemeryPrintResult(response);
            });
            return response;
        }
        #endregion

        #region 获取打印结果
        /// <summary>
        /// 获取打印结果
        /// </summary>
        /// <param name="session">SuperWebSocket.WebSocketSession</param>
        /// <param name="request">Data.GetPrintRequest</param>
        /// <returns>Data.GetPrintResponse</returns>
        /// <exception cref="Exception"></exception>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // Always throws, because for this platform results reach clients only through
            // notifications relayed by the message handler.
            throw new Exception(string.Format("平台{0}暂不支持获取打印结果", request.printPlat.ToString()));
        }
        #endregion

        #region 打印结果通知
        /// <summary>
        /// 打印结果通知
        /// </summary>
        /// <param name="request">Data.NotifyPrintRequest</param>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            // The message handler calls this with the raw notification text, and it reads the task
            // ID into state for session routing.
            NotifyPrintResponse response = new NotifyPrintResponse()
            {
                cmd = "notifyPrintResult",
                printPlat = PrintPlat
            };
            ServiceUtils.DoTryCatch("快手获取打印结果", () =>
            {
                try
                {
                    // First tries the shape where printStatus is a list of per-document statuses.
                    // If parsing or mapping throws, the catch retries with NotifyPrintResultV2,
                    // where printStatus is a single object, and builds a one-item list.
                    Data.CainiaoCommand.NotifyPrintResult notifyResponse = JsonUtils.DeJson<Data.CainiaoCommand.NotifyPrintResult>(request.notifyData);
                    if (notifyResponse == null)
                    {
                        response.isSuccess = false;
                        response.message = "数据异常！";
                        return;
                    }
                    // taskStatus "failed" maps to 打印失败 and "partPrinted" to 渲染中; any other value,
                    // including null, maps to 打印完成. isSuccess below is false only for "failed".
                    response.status = (notifyResponse.taskStatus == "failed" ? PrintResultStatus.打印失败 : (notifyResponse.taskStatus == "partPrinted" ? PrintResultStatus.渲染中 : PrintResultStatus.打印完成));
                    response.state = notifyResponse.taskID;
                    response.code = string.IsNullOrEmpty(notifyResponse.msg) ? "" : (notifyResponse.msg.Contains("重复") || notifyResponse.msg.Contains("redefined") ? "205" : "");
                    // A null printStatus leaves logisticsResults null, which also makes the
                    // message handler skip its extra 渲染中 copy.
                    response.logisticsResults = notifyResponse.printStatus?.Select(p =>
                    {
                        PrintStatus status = GetStatus(notifyResponse.taskStatus, p.status);
                        return new NotifyPrintResponse.LogiticsResult()
                        {
                            status = GetStatus(notifyResponse.taskStatus, p.status),
                            isSuccess = status == PrintStatus.打印失败 ? false : true,
                            logisticsNo = p.documentID,
                            message = p.msg + p.detail,
                        };
                    }).ToList();
                    response.isSuccess = notifyResponse.taskStatus == "failed" ? false : true;
                    response.message = notifyResponse.msg;
                    AddMemeryPrintResult(response);
                }
                catch (Exception ex)
                {
                    // An exception in the first attempt is logged and then treated as the other
                    // message shape rather than as a failure. An exception in this second attempt
                    // reaches the error callback below.
                    LogHelper.WriteLog(LogLevel.Error, ex.ToString());
                    Data.CainiaoCommand.NotifyPrintResultV2 notifyResponse = JsonUtils.DeJson<Data.CainiaoCommand.NotifyPrintResultV2>(request.notifyData);
                    if (notifyResponse == null)
                    {
                        response.isSuccess = false;
                        response.message = "数据异常！";
                        return;
                    }
                    response.status = (notifyResponse.taskStatus == "failed" ? PrintResultStatus.打印失败 : (notifyResponse.taskStatus == "partPrinted" ? PrintResultStatus.渲染中 : PrintResultStatus.打印完成));
                    response.state = notifyResponse.taskID;
                    response.code = string.IsNullOrEmpty(notifyResponse.msg) ? "" : (notifyResponse.msg.Contains("重复") || notifyResponse.msg.Contains("redefined") ? "205" : "");
                    response.logisticsResults = new List<NotifyPrintResponse.LogiticsResult>
                    {
                        new NotifyPrintResponse.LogiticsResult()
                        {
                            status = GetStatus(notifyResponse.taskStatus, notifyResponse.printStatus.status),
                            isSuccess = GetStatus(notifyResponse.taskStatus, notifyResponse.printStatus.status) == PrintStatus.打印失败 ? false : true,
                            logisticsNo = notifyResponse.printStatus.documentID,
                            message = notifyResponse.printStatus.msg + notifyResponse.printStatus.detail,
                        }
                    };
                    response.isSuccess = notifyResponse.taskStatus == "failed" ? false : true;
                    response.message = notifyResponse.msg;
                    AddMemeryPrintResult(response);
                }
            }, (ex) =>
            {
                // The result is marked failed, and the full exception text becomes the message
                // returned to the caller.
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }
        #endregion

        #region 设置打印机配置
        /// <summary>
        /// 设置打印机配置
        /// </summary>
        /// <param name="session">SuperWebSocket.WebSocketSession</param>
        /// <param name="request">Data.SetPrinterConfigRequest</param>
        /// <returns>Data.SetPrinterConfigResponse</returns>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Returns a failure response instead of throwing, unlike GetPrintResult, and echoes
            // cmd, platform and state back to the caller.
            return new SetPrinterConfigResponse
            {
                cmd = request.cmd,
                printPlat = request.printPlat,
                state = request.state,
                message = string.Format("平台{0}暂不支持设置打印机配置", request.printPlat.ToString()),
                isSuccess = false
            };
        }
        #endregion

        public bool IsConnect(int timeOut)
        {
            // Probes the connection with a timeout, while the IsConnected property only reads the
            // client's IsConnect flag.
            return socketClient.IsConnected(timeOut);
        }

        public void Dispose()
        {
            socketClient.Dispose();
        }

        private PrintStatus GetStatus(string taskStatus, string status)
        {
            // Task status overrides document status: "partPrinted" gives 渲染中 and "failed" gives
            // 打印失败 for every document. Otherwise a document status of "failed" or "canceled" gives
            // 打印失败, "success" gives 打印完成, and any other value keeps 打印中. For example, task
            // "printed" with document "printing" yields 打印中.
            PrintStatus printStatus = PrintStatus.打印中;
            if (taskStatus == "partPrinted")
                printStatus = PrintStatus.渲染中;
            else if (taskStatus == "failed")
                printStatus = PrintStatus.打印失败;
            else
            {
                switch (status)
                {
                    case "failed":
                    case "canceled":
                        printStatus = PrintStatus.打印失败;
                        break;
                    case "success":
                        printStatus = PrintStatus.打印完成;
                        break;
                }
            }
            return printStatus;
        }
    }
}
