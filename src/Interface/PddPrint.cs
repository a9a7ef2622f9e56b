/*
 * Passes print requests to a local print component through a WebSocket client and sends its
 * asynchronous replies back to the caller's WebSocketSession. Print, SetPrinterConfig and
 * GetPrintResult build JSON commands keyed by the request's state, which goes out as requestID
 * (and also as taskID when printing), and send them through one shared client. Replies arrive in
 * SocketClient_dealReceivedMessage, which branches on the reply's cmd, converts the reply into the
 * application's response types and forwards it to the session registered under the same key. Three
 * lock-guarded dictionaries carry state between the sending methods and that handler: sessions per
 * request, logistics numbers per print task, and task-status results that GetPrintResult polls
 * for.
 */
using EltaRia.Core;
using EltaRia.Data;
using log4net;
using Newtonsoft.Json.Linq;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EltaRia.Interface
{
    public class PddPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// The one client used for every outgoing command. The string SendMessage returns is only
        /// compared with "SUCCESS", while the command's real outcome arrives later through the
        /// client's dealReceivedMessage event.
        /// </summary>
        private WebSocketClient socketClient;

        public override PrintPlatEnums PrintPlat => PrintPlatEnums.拼多多;

        /// <summary>
        /// Falls back to 5000 when the PrintPlat value carries no MyDescriptionAttribute, and
        /// otherwise uses the attribute's WsPort; the constructor reads it once to create the
        /// client.
        /// </summary>
        public override int PlatPort
        {
            get
            {
                int port = 5000;
                MyDescriptionAttribute myDescriptionAttribute = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (myDescriptionAttribute != null)
                {
                    port = myDescriptionAttribute.WsPort;
                }
                return port;
            }
        }

        /// <summary>
        /// 打印任务队列
        /// 主key：请求号
        /// Websocket
        /// </summary>
        private Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();
        /// <summary>
        /// 打印任务队列线程锁
        /// </summary>
        private object ___LOCK___ = new object();
        /// <summary>
        /// 打印任务时物流单号队列线程锁
        /// </summary>
        private object ___LOCKLogistics___ = new object();
        /// <summary>
        /// 打印任务时物流单号队列
        /// 主key：请求号
        /// </summary>
        private Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();
        /// <summary>
        /// 结果集操作线程锁
        /// </summary>
        private object ___LockGetPrintResult___ = new object();
        /// <summary>
        /// 获取结果的结果集
        /// 主key：状态查询的主键，规则：查询内容
        /// </summary>
        private Dictionary<string, GetPrintResponse> dicGetPrintResult = new Dictionary<string, GetPrintResponse>();

        public PddPrint()
        {
            socketClient = new WebSocketClient(PlatPort, "");
            // The handler is attached before ConnectServer, so it is already in place when the
            // connection can first deliver messages.
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            //启动监听客户端链接
            socketClient.ConnectServer();
        }

        /// <summary>
        /// Reads the client's current connection flag; IsConnect(int) below asks the client with a
        /// timeout instead.
        /// </summary>
        public override bool IsConnected { get { return socketClient.IsConnect; } }

        /// <summary>
        /// 收到拼多多通知后的处理
        /// </summary>
        /// <param name="receivedMessage"></param>
        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            DealMessageTryCatch(PrintPlat.ToString() + "收到通知", receivedMessage, () =>
            {
                // This first parse is used only to read cmd; each branch parses the same message
                // again into its own reply shape.
                Data.CainiaoCommand.BaseResponse baseResponse = JsonUtils.DeJson<Data.CainiaoCommand.BaseResponse>(receivedMessage);
                BaseResponse response = null;
                bool takeNotify = true;
                if (baseResponse.cmd == "PrintResultNotify")
                {
                    // A completion notification is converted by NotifyPrint, so its state is the
                    // notification's taskID, which equals the state Print registered.
                    response = NotifyPrint(new NotifyPrintRequest { notifyData = receivedMessage, printPlat = PrintPlatEnums.拼多多 });
                    response.PlatResponse = receivedMessage;
                    bool registered;
                    lock (___LOCK___)
                    {
                        registered = DicPrintSession.ContainsKey(response.state);
                    }
                    // The condition reduces to "failed, or succeeded with a preview URL". In that
                    // case, when a session is waiting, the reply is relabelled "print", which
                    // skips the extra rendered copy further down and keeps the session registered.
                    // A successful notification without a preview URL keeps cmd
                    // "notifyPrintResult": the session gets the rendered copy, then the real
                    // result, and is then unregistered.
                    if (((response.isSuccess && !string.IsNullOrEmpty(((NotifyPrintResponse)response).previewURL)) || !response.isSuccess)
                        && registered)
                    {
                        response.cmd = "print";
                    }
                }
                else if (baseResponse.cmd == "setPrinterConfig")
                {
                    // Printer configuration reply: only status "success" maps to isSuccess true,
                    // and requestID becomes the routing key. Because its cmd is not "print", the
                    // session is removed after the reply is forwarded.
                    Data.CainiaoCommand.SetPrinterConfigResponse setPrinterConfigResponse = JsonUtils.DeJson<Data.CainiaoCommand.SetPrinterConfigResponse>(receivedMessage);
                    response = new Data.SetPrinterConfigResponse
                    {
                        printPlat = PrintPlat,
                        cmd = "setPrinterConfig",
                        state = setPrinterConfigResponse.requestID,
                        message = setPrinterConfigResponse.msg,
                        isSuccess = setPrinterConfigResponse.status != "success" ? false : true,
                        PlatResponse = receivedMessage,
                    };
                }
                else if (baseResponse.cmd == "print")
                {
                    // Immediate acknowledgement of a print command, keyed by taskID.
                    Data.CainiaoCommand.PrintResponse printResponse = JsonUtils.DeJson<Data.CainiaoCommand.PrintResponse>(receivedMessage);
                    List<string> logisticsResults = new List<string>();
                    // The logistics numbers stored by Print under the same task ID give one result
                    // per document. For an unknown task the list stays empty, and so does
                    // logisticsResults.
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics.ContainsKey(printResponse.taskID))
                        {
                            logisticsResults = dicTaskLogistics[printResponse.taskID];
                        }
                    }
                    // code becomes "205" when msg contains "重复" or "redefined". Every document
                    // shares the task's outcome, and a successful acknowledgement is reported as
                    // 打印中 rather than finished.
                    response = new Data.PrintResponse
                    {
                        printPlat = PrintPlat,
                        cmd = "print",
                        state = printResponse.taskID,
                        previewURL = printResponse.previewURL,
                        message = printResponse.msg,
                        isSuccess = printResponse.status != "success" ? false : true,
                        code = !string.IsNullOrEmpty(printResponse.msg) && (printResponse.msg.Contains("重复") || printResponse.msg.Contains("redefined")) ? "205" : "",
                        status = printResponse.status != "success" ? PrintResultStatus.打印失败 : PrintResultStatus.打印中,
                        logisticsResults = logisticsResults?.Select(z => 
                        new PrintResponse.LogiticsResult
                        {
                            isSuccess = printResponse.status != "success" ? false : true,
                            message = string.IsNullOrEmpty(printResponse.msg) ? printResponse.status : printResponse.msg,
                            logisticsNo = z,
                            status = printResponse.status != "success" ? PrintStatus.打印失败 : PrintStatus.打印中
                        }).ToList(),
                        PlatResponse = receivedMessage
                    };
                    AddMemeryPrintResult((PrintResponse)response);
                    // A successful acknowledgement without a preview URL is not forwarded, so the
                    // caller hears about that task only from the later PrintResultNotify. Failures
                    // and previews are forwarded at once.
                    if (response.isSuccess && string.IsNullOrEmpty(printResponse.previewURL))
                    {
                        takeNotify = false;
                    }
                }
                else if (baseResponse.cmd == "getTaskStatus")
                {
                    // Status reply to a GetPrintResult query. It is never sent to a session but is
                    // parked in dicGetPrintResult for the polling loop.
                    Data.CainiaoCommand.GetTaskStatusResponse getTaskStatusResponse = JsonUtils.DeJson<Data.CainiaoCommand.GetTaskStatusResponse>(receivedMessage);
                    GetPrintResponse getPrintResponse = new Data.GetPrintResponse
                    {
                        cmd = "getPrintResult",
                        state = getTaskStatusResponse.requestID,
                        message = getTaskStatusResponse.msg,
                        isSuccess = getTaskStatusResponse.status != "success" ? false : true,
                        PlatResponse = receivedMessage
                    };
                    // Only the first printStatus entry is read; any further entries are ignored.
                    if (getTaskStatusResponse.printStatus != null && getTaskStatusResponse.printStatus.Count > 0
                        && getTaskStatusResponse.printStatus[0].detailStatus != null)
                    {
                        List<GetPrintResponse.LogiticsResult> logiticsResults = getTaskStatusResponse.printStatus[0].detailStatus?.Select(z =>
                        new GetPrintResponse.LogiticsResult
                        {
                            logisticsNo = z.documentID,
                            status = z.status == "success" ? PrintStatus.打印完成 : z.status == "failed" ? PrintStatus.打印失败 : PrintStatus.打印中,
                            isSuccess = z.status == "failed" ? false : true,
                            message = z.msg,
                            state = getTaskStatusResponse.printStatus[0].taskID
                        }).ToList();
                        getPrintResponse.logisticsResults = logiticsResults;
                        // Every document 打印完成 gives 打印完成, every document 打印失败 gives 打印失败, and any
                        // mix gives 打印中; for example [success, failed] gives 打印中. If detailStatus
                        // is present but empty, both All checks are true and the first one wins,
                        // giving 打印完成.
                        getPrintResponse.status = logiticsResults.All(z => z.status == PrintStatus.打印完成) ? PrintResultStatus.打印完成
                            : (logiticsResults.All(z => z.status == PrintStatus.打印失败) ? PrintResultStatus.打印失败 : PrintResultStatus.打印中);
                    }
                    else
                    {
                        // With no status entries the task is reported as failed with the message
                        // "未找到该任务", even if the reply itself had status "success".
                        getPrintResponse.status = PrintResultStatus.打印失败;
                        getPrintResponse.isSuccess = false;
                        getPrintResponse.message = "未找到该任务";
                    }
                    // Keyed by requestID. A newer reply for the same key replaces one that has not
                    // been read yet, and the dictionary is recreated if it is null.
                    lock (___LockGetPrintResult___)
                    {
                        if (dicGetPrintResult == null)
                        {
                            dicGetPrintResult = new Dictionary<string, GetPrintResponse>();
                        }
                        if (dicGetPrintResult.ContainsKey(getPrintResponse.state))
                        {
                            dicGetPrintResult[getPrintResponse.state] = getPrintResponse;
                        }
                        else
                        {
                            dicGetPrintResult.Add(getPrintResponse.state, getPrintResponse);
                        }
                    }
                    // Returning here skips the session routing below; GetPrintResult collects this
                    // result itself.
                    return;
                }
                // The converted reply's state selects the waiting session. If no session is
                // registered under it, either never or no longer, nothing is sent.
                WebSocketSession printSession = null;
                if (response != null)
                {
                    lock (___LOCK___)
                    {
                        DicPrintSession.TryGetValue(response.state, out printSession);
                    }
                }
                if (printSession != null && takeNotify)
                {
                    // For a successful completion notification that lists documents, a copy is
                    // sent first in which 打印完成 is turned into 渲染中 at task and document level. The
                    // unchanged reply follows after it.
                    if (response.cmd == "notifyPrintResult" && response.isSuccess
                        && ((NotifyPrintResponse)response).logisticsResults != null
                        && ((NotifyPrintResponse)response).logisticsResults.Count > 0)
                    {
                        Data.NotifyPrintResponse notifyPrintResponse = new NotifyPrintResponse
                        {
                            printPlat = PrintPlat,
                            isSuccess = response.isSuccess,
                            cmd = response.cmd,
                            message = response.message,
                            state = response.state,
                            status = ((NotifyPrintResponse)response).status == PrintResultStatus.打印完成 ?
                                PrintResultStatus.渲染中 : ((NotifyPrintResponse)response).status,
                            logisticsResults = ((NotifyPrintResponse)response).logisticsResults.Select(p =>
                            new NotifyPrintResponse.LogiticsResult
                            {
                                isSuccess = p.isSuccess,
                                logisticsNo = p.logisticsNo,
                                message = p.message,
                                seq = p.seq,
                                status = p.status == PrintStatus.打印完成 ? PrintStatus.渲染中 : p.status
                            }).ToList(),
                            PlatResponse = receivedMessage
                        };
                        // A disconnected session is not sent to, but the reply is still logged as
                        // returned.
                        if (printSession.Connected)
                        {
                            printSession.Send(JsonUtils.ToJson(notifyPrintResponse));
                        }
                        LogHelper.WriteLog(LogLevel.Info, PrintPlat.ToString() + "-" + response.cmd + "回传: " + JsonUtils.ToJson(notifyPrintResponse));
                    }
                    if (printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(response));
                    }
                    LogHelper.WriteLog(LogLevel.Info, PrintPlat.ToString() + "-" + response.cmd + "回传: " + JsonUtils.ToJson(response));
                    // Sessions whose reply is "print" stay registered so that the later completion
                    // notification for the same task can still reach them. Every other forwarded
                    // reply ends the registration.
                    if (response.cmd != "print")
                    {
                        lock (___LOCK___)
                        {
                            if (DicPrintSession.ContainsKey(response.state))
                            {
                                DicPrintSession.Remove(response.state);
                            }
                        }
                    }
                }
            });
        }

        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            // The returned response only reports whether the command was sent; document results
            // reach the same session later through the handler.
            PrintResponse response = new PrintResponse
            {
                cmd = "print",
                state = request.state,
                printPlat = PrintPlat
            };
            DoTryCatch(request, "打印", () =>
            {
                // request.state is used as both requestID and taskID, which lets print replies
                // (matched by taskID) and notifications find the session. firstDocumentNumber 0
                // becomes 1, and totalDocumentCount 0 becomes the number of logistics entries, so
                // three documents with count 0 send 3. Each printDataJson is parsed back into an
                // object so documents are embedded as JSON rather than as strings; this lazy
                // Select runs when dic is serialized.
                Dictionary<string, Object> dic = new Dictionary<string, object>
            {
                { "ERPId", request.task.platAppId },
                { "cmd", "print" },
                { "requestID", request.state },
                { "version", "1.0" },
                { "task", new Dictionary<string, object>
                    {
                        { "taskID", request.state },
                        { "preview", request.task.preview },
                        { "printer", request.task.printer },
                        { "firstDocumentNumber", request.task.firstDocumentNumber==0?1:request.task.firstDocumentNumber },
                        { "totalDocumentCount", request.task.totalDocumentCount==0?request.task.logistics.Count:request.task.totalDocumentCount },
                        { "notifyType",new List<string>{ "print" } },
                        { "documents",request.task.logistics.Select(p=>JsonUtils.DeJson<object>(p.printDataJson)) }
                    }
                }
            };
                // Saves the logistics numbers for the handler's print branch. An existing entry
                // for the same state is kept, not replaced.
                if (request.task.logistics.Count > 0)
                {
                    lock (___LOCKLogistics___)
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
                // The session is registered before sending so that a fast reply can already be
                // routed. Registering the same state again points it at the newest session.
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
                string req = JsonUtils.ToJson(dic);
                LogHelper.WriteLog(LogLevel.Info, request.printPlat.ToString() + ": 请求: " + req);
                // Any result other than exactly "SUCCESS" counts as failure, with code
                // "connect_faild" and the returned text as message.
                string res = socketClient.SendMessage(req, timeOut: 5000);
                response.message = res;
                response.isSuccess = res == "SUCCESS" ? true : false;
                response.code = res == "SUCCESS" ? "" : "connect_faild";
                // Recorded through AddMemeryPrintResult whether sending succeeded or failed.
                AddMemeryPrintResult(response);
            }, new Action<Exception>((ex) =>
            {
                // An exception while building or sending sets isSuccess false and puts the full
                // exception text in message.
                response.isSuccess = false;
                response.message = ex.ToString();
            }));
            return response;
        }

        /// <summary>
        /// Turns the asynchronous status query into a blocking call; the session parameter is not
        /// used.
        /// </summary>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // This default ("任务不存在") is returned unchanged when no status reply arrives in time.
            GetPrintResponse response = new GetPrintResponse { cmd = request.cmd, state = request.state, isSuccess = false, message = "任务不存在" };
            DoTryCatch(request, "获取打印结果", () =>
            {
                Dictionary<string, Object> dic = new Dictionary<string, object>
            {
                { "cmd", "getTaskStatus" },
                { "requestID", request.state },
                { "version", "1.0" },
                { "taskID", new List<string>{ request.state } }
            };
                string res = socketClient.SendMessage(JsonUtils.ToJson(dic), timeOut: 5000);
                // If sending fails, the method returns at once with the send result as message and
                // code "connect_faild", without waiting.
                if (res != "SUCCESS")
                {
                    response.message = res;
                    response.isSuccess = res == "SUCCESS" ? true : false;
                    response.code = res == "SUCCESS" ? "" : "connect_faild";
                    return;
                }
                // Polls 600 times with 100 ms sleeps, so it waits about 60 seconds at most. The
                // entry is removed when taken, so a later query for the same state waits for a
                // fresh reply. cmd is set back to the request's value because the handler stores
                // "getPrintResult".
                for (int i = 0; i < 600; i++)
                {
                    lock (___LockGetPrintResult___)
                    {
                        if (dicGetPrintResult.ContainsKey(request.state))
                        {
                            response = dicGetPrintResult[request.state];
                            dicGetPrintResult.Remove(request.state);
                            response.cmd = request.cmd;
                            break;
                        }
                    }
                    // The sleep happens outside the lock so that the handler can store the reply
                    // meanwhile.
                    System.Threading.Thread.Sleep(100);
                }
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            // Used by the handler's PrintResultNotify branch; state stays unset when the data
            // cannot be parsed.
            NotifyPrintResponse response = new NotifyPrintResponse() { cmd = "notifyPrintResult", printPlat = PrintPlat };
            ServiceUtils.DoTryCatch("拼多多打印结果通知", () =>
            {
                Data.PddCommand.NotifyPrintResult notifyResponse = JsonUtils.DeJson<Data.PddCommand.NotifyPrintResult>(request.notifyData);
                if (notifyResponse == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                    return;
                }
                response.previewURL = notifyResponse.previewURL;
                response.state = notifyResponse.taskID;
                // Any taskStatus other than "failed" counts as 打印完成 at task level.
                response.status = notifyResponse.taskStatus == "failed" ? PrintResultStatus.打印失败 : PrintResultStatus.打印完成;
                response.code = !string.IsNullOrEmpty(notifyResponse.msg) && (notifyResponse.msg.Contains("重复") || notifyResponse.msg.Contains("redefined")) ? "205" : "";
                // Only failures get a message. An empty msg is taken from the first printStatus
                // entry: msg "A" with detail "B" gives "A：B", and msg and detail both "A" give
                // "A". If that is still empty, "打印异常" is used.
                if (notifyResponse.taskStatus == "failed")
                {
                    string msg = notifyResponse.msg;
                    if (string.IsNullOrEmpty(msg) && notifyResponse.printStatus != null && notifyResponse.printStatus.Count > 0)
                    {
                        if (notifyResponse.printStatus[0].msg != notifyResponse.printStatus[0].detail)
                        {
                            msg = notifyResponse.printStatus[0].msg + "：" + notifyResponse.printStatus[0].detail;
                        }
                        else
                        {
                            msg = notifyResponse.printStatus[0].msg;
                        }
                    }
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = "打印异常";
                    }
                    // A message containing "risk judgement" is replaced. Without a preview URL the
                    // replacement is prefixed with "打印异常：".
                    if (!string.IsNullOrEmpty(notifyResponse.previewURL))
                    {
                        msg = msg.Contains("risk judgement") ? "订单状态异常/打印机是虚拟打印机" : msg;
                    }
                    else
                    {
                        msg = msg.Contains("risk judgement") ? "打印异常：订单状态异常/打印机是虚拟打印机" : msg;
                    }
                    // A message containing "print exception" gets the same replacement text
                    // whether or not there is a preview URL.
                    if (!string.IsNullOrEmpty(notifyResponse.previewURL))
                    {
                        msg = msg.Contains("print exception") ? "请确认收件人信息里是否有特殊字符，若无，则重新取号后重试" : msg;
                    }
                    else
                    {
                        msg = msg.Contains("print exception") ? "请确认收件人信息里是否有特殊字符，若无，则重新取号后重试" : msg;
                    }
                    response.message = msg;
                }
                // One result per printStatus entry, with the status from GetStatus. isSuccess is
                // false only for 打印失败, and a null printStatus leaves logisticsResults null.
                response.logisticsResults = notifyResponse.printStatus?.Select(p =>
                {
                    PrintStatus status = GetStatus(notifyResponse.taskStatus, p.status);
                    return new NotifyPrintResponse.LogiticsResult
                    {
                        status = GetStatus(notifyResponse.taskStatus, p.status),
                        isSuccess = status == PrintStatus.打印失败 ? false : true,
                        logisticsNo = p.documentID,
                        message = p.msg
                    };
                }).ToList();
                // isSuccess depends on the task status alone, whatever the individual document
                // statuses are.
                response.isSuccess = notifyResponse.taskStatus == "failed" ? false : true;
                AddMemeryPrintResult(response);
            }, ex =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 设置打印机配置
        /// </summary>
        /// <param name="session"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Like Print, this reports only whether the command was sent; unlike Print, it sets no
            // code on failure.
            SetPrinterConfigResponse response = new SetPrinterConfigResponse
            {
                cmd = "setPrinterConfig",
                state = request.state,
                printPlat = request.printPlat
            };
            DoTryCatch(request, "拼多多设置打印机配置", () =>
            {
                // autoOrientation is always sent as false. A null paperSize sends null width and
                // height, while a null request.printer throws and is caught by the handler below.
                Dictionary<string, object> dic = new Dictionary<string, object>
            {
                    { "cmd", "setPrinterConfig" },
                    { "requestID", request.state },
                    { "version", "1.0" },
                    { "printer", new Dictionary<string, object> {

                            { "name", request.printer.name },
                            { "needTopLogo", request.printer.needTopLogo },
                            { "needBottomLogo", request.printer.needBottomLogo },
                            { "horizontalOffset", request.printer.horizontalOffset },
                            { "verticalOffset", request.printer.verticalOffset },
                            { "forceNoPageMargins", request.printer.forceNoPageMargins },
                            { "autoOrientation", false },
                            { "paperSize", new
                                {
                                    width= request.printer.paperSize?.width,
                                    height= request.printer.paperSize?.height
                                }
                            }
                        }
                    }
                };
                // Registering the session lets the handler forward the setPrinterConfig reply and
                // then unregister it.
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
                string res = socketClient.SendMessage(JsonUtils.ToJson(dic), timeOut: 5000, false);
                response.message = res;
                response.isSuccess = res == "SUCCESS" ? true : false;
            }, new Action<Exception>((ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            }));
            return response;
        }

        public bool IsConnect(int timeOut)
        {
            // Asks the client with a timeout, whereas the IsConnected property only reads its
            // flag.
            return socketClient.IsConnected(timeOut);
        }

        public void Dispose()
        {
            // Disposes only the client; the three dictionaries keep their entries.
            socketClient.Dispose();
        }

        /// <summary>
        /// taskStatus "failed" overrides every document status. Otherwise "success" gives 打印完成,
        /// "failed" or "canceled" gives 打印失败, and any other value, null included, gives 打印中. For
        /// example ("success", "canceled") gives 打印失败, and ("failed", "success") also gives 打印失败.
        /// </summary>
        private PrintStatus GetStatus(string taskStatus, string status)
        {
            PrintStatus code = PrintStatus.打印中;
            if (taskStatus == "failed")
            {
                code = PrintStatus.打印失败;
            }
            else
            {
                switch (status)
                {
                    case "success":
                        code = PrintStatus.打印完成;
                        break;
                    case "failed":
                    case "canceled":
                        code = PrintStatus.打印失败;
                        break;
                }
            }
            return code;
        }
    }
}
