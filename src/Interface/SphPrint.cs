/*
 * Bridges print jobs between client WebSocket sessions and a print service reached through a
 * WebSocket client on PlatPort. Print turns a PrintRequest into a "print" command whose requestID
 * is the request state and whose task IDs are "state#logisticsNo". Before sending, it records the
 * calling session and the logistics numbers under that state. Replies arrive in
 * SocketClient_dealReceivedMessage, which uses the requestID to find that session and list, builds
 * NotifyPrintResponse objects, stores them through AddMemeryPrintResult and pushes them to the
 * session. NotifyPrint maps a separately delivered status payload into the same response shape,
 * while result queries and printer configuration are answered as unsupported.
 */
using EltaRia.Core;
using EltaRia.Data;
using log4net.Util;
using Spire.Pdf;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Linq;
using NotifyPrintResult = EltaRia.Data.XHSCommand.NotifyPrintResult;

namespace EltaRia.Interface
{
    /// <summary>
    /// Print and the receive callback both use two dictionaries keyed by the request state, and
    /// each dictionary has its own lock object.
    /// </summary>
    public class SphPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Created and connected once in the constructor, then used for sending, for connection
        /// checks and in Dispose.
        /// </summary>
        WebSocketClient socketClient;

        public override PrintPlatEnums PrintPlat
        {
            get { return PrintPlatEnums.视频号; }
        }

        public override int PlatPort
        {
            get
            {
                // Used only when PrintPlat carries no MyDescriptionAttribute; otherwise the
                // attribute's WsPort is returned.
                var defaultPort = 12705; 
                var descriptionAttr = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (descriptionAttr != null)
                {
                    return descriptionAttr.WsPort;
                }
                return defaultPort;
            }
        }

        /// <summary>
        /// Maps request state, sent as requestID, to the session that asked for the print so
        /// replies can be routed back; guarded by ___LOCK___.
        /// </summary>
        Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();
        private object ___LOCK___ = new object();
        /// <summary>
        /// Guards dicTaskLogistics only; DicPrintSession uses ___LOCK___.
        /// </summary>
        private object ___LOCKTask___ = new object();

        /// <summary>
        /// <task物流key，物流list/>
        /// </summary>
        Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();


        /// <summary>
        /// PlatPort is resolved and the connection is opened during construction, and the message
        /// handler is attached before ConnectServer is called.
        /// </summary>
        public SphPrint()
        {
            socketClient = new WebSocketClient(PlatPort, "");
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            socketClient.ConnectServer();
        }

        /// <summary>
        /// Reads the client's current flag, whereas IsConnect passes a timeout to the client.
        /// </summary>
        public override bool IsConnected
        {
            get { return socketClient.IsConnect; }
        }

        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            BasePrint.DealMessageTryCatch(PrintPlat.ToString() + "收到通知", receivedMessage, () =>
            {
                // The message is parsed once as a base response only to read its command; any
                // command other than "print" returns before a response is built, stored or sent.
                var baseResponse = JsonUtils.DeJson<Data.SPHCommand.BaseResponse>(receivedMessage);
                BaseResponse response = null;
                // Neither flag is changed later in this handler, so the sending block at the end
                // depends only on response and printSession.
                var notify = true;       //是否回传
                var notifyAllStatus = true;      //所有的状态都回传，包括打印中
                WebSocketSession printSession = null;
                switch (baseResponse.command)
                {
                    case "print":
                        var printResponse = JsonUtils.DeJson<Data.SPHCommand.PrintResponse>(receivedMessage);
                        lock (___LOCK___)
                        {
                            // If no session is recorded for the requestID, printSession stays
                            // null; responses are still stored through AddMemeryPrintResult, but
                            // the final send and cleanup are skipped.
                            DicPrintSession.TryGetValue(printResponse.requestID, out printSession);
                        }
                        // A reply with no results is reported as a duplicate taskID failure with
                        // code 205. Every logistics number stored for this requestID is marked
                        // 打印失败, and if none were stored the list is empty.
                        if (printResponse.results == null || printResponse.results.Count == 0)
                        {
                            var dicLogistics = new List<string>();
                            lock (___LOCKTask___)
                            {
                                if (dicTaskLogistics.ContainsKey(printResponse.requestID))
                                {
                                    dicLogistics = dicTaskLogistics[printResponse.requestID];
                                }
                            }
                            response = new NotifyPrintResponse()
                            {
                                cmd = "notifyPrintResult",
                                printPlat = PrintPlat,
                                status = PrintResultStatus.打印失败,
                                state = printResponse.requestID,
                                message = "taskID 重复",
                                code = "205",
                                isSuccess = false,
                                logisticsResults = dicLogistics?.Select(p => new Data.NotifyPrintResponse.LogiticsResult()
                                {
                                    isSuccess = false,
                                    message = "taskId重复",
                                    logisticsNo = p,
                                    status = Core.PrintStatus.打印失败,
                                }).ToList(),
                                PlatResponse = receivedMessage,
                            };
                            AddMemeryPrintResult((NotifyPrintResponse)response);

                        }
                        else
                        {
                            // Example: results [success, failed] give status 打印失败 but isSuccess
                            // true, because status needs all to succeed and isSuccess needs any.
                            // Message comes from the first result only. Each taskID "abc#SF1" with
                            // requestID "abc" becomes logisticsNo "SF1".
                            response = new NotifyPrintResponse()
                            {
                                cmd = "notifyPrintResult",
                                printPlat = PrintPlat,
                                status = printResponse.results.All(z => z.success) ? PrintResultStatus.打印完成 : Core.PrintResultStatus.打印失败,
                                state = printResponse.requestID,
                                message = printResponse?.results?[0].failureReason,
                                isSuccess = printResponse.results.Any(z => z.success),
                                logisticsResults = printResponse?.results?.Select(z => new NotifyPrintResponse.LogiticsResult()
                                {
                                    logisticsNo = z.taskID.Replace($"{printResponse.requestID}#", ""),
                                    isSuccess = z.success,
                                    message = z.failureReason,
                                    status = z.success ? PrintStatus.打印完成 : PrintStatus.打印失败,
                                }).ToList(),
                                PlatResponse = receivedMessage
                            };

                            //视频号没有渲染成功的状态，这里模拟添加一个                    
                            if (printResponse.results.All(z => z.success))
                            {
                                // Created only when every result succeeded. It is sent directly
                                // and stored before the final response is stored and sent, so the
                                // session sees 渲染中 before 打印完成.
                                var renderdResponse = new NotifyPrintResponse()
                                {
                                    cmd = "notifyPrintResult",
                                    printPlat = PrintPlat,
                                    status = PrintResultStatus.渲染中,
                                    state = printResponse.requestID,
                                    message = printResponse?.results?[0].failureReason,
                                    isSuccess = printResponse.results.Any(z => z.success),
                                    logisticsResults = printResponse?.results?.Select(z => new NotifyPrintResponse.LogiticsResult()
                                    {
                                        logisticsNo = z.taskID.Replace($"{printResponse.requestID}#", ""),
                                        isSuccess = z.success,
                                        message = z.failureReason,
                                        status = Core.PrintStatus.渲染中
                                    }).ToList(),
                                    PlatResponse = receivedMessage
                                };
                                if (printSession != null && printSession.Connected)
                                {
                                    printSession.Send(JsonUtils.ToJson(renderdResponse));
                                }

                                AddMemeryPrintResult(renderdResponse);
                            }
                            //2020.8.28,增加渲染状态
                            AddMemeryPrintResult((NotifyPrintResponse)response);
                        }
                        break;
                    default:
                        return;
                }

                // Logs the reply, sends it if the session is still connected, then decides whether
                // to forget the session.
                if (response != null && printSession != null && notify)
                {
                    //log
                    LogHelper.WriteLog(LogLevel.Info, $"{PrintPlat.ToString()}-{response.cmd}"+ "回传: " + JsonUtils.ToJson(response));

                    if (printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(response));
                    }
                    // Because && binds tighter than ||, and cmd here is always "notifyPrintResult"
                    // with notifyAllStatus true, the condition holds for every reply. The session
                    // entry is therefore removed, and a later reply with the same requestID finds
                    // no session.
                    if (response.cmd != "print" && notifyAllStatus || !response.isSuccess)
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
            }

            );
        }

        /// <summary>
        /// Always returns a PrintResponse carrying the request state. Whether the service accepted
        /// the job is only known from the send result; the actual print outcome arrives later
        /// through the receive callback.
        /// </summary>
        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            var printResponse = new PrintResponse()
            {
                cmd = "print",
                state = request.state,
                printPlat = PrintPlat,
            };

            DoTryCatch(request, "打印", () =>
            {
                // Document numbers start at 1 when firstDocumentNumber is 0. Example: three
                // logistics with totalDocumentCount 0 give start 1, 2, 3 and total 3.
                int iFirstDocumentNumber = request.task.firstDocumentNumber == 0 ? 1 : request.task.firstDocumentNumber;
                // Each logistics printDataJson is parsed into Info and forwarded as printData,
                // customInfo and extendData. The Select is lazy, so the parsing and the numbering
                // run when ToJson enumerates the list.
                var postData = new Dictionary<string, object>() 
                { 
                    { "command", "print" }, 
                    { "requestID", request.state }, 
                    { "version", "2.0" }, 
                    { "taskList", request.task.logistics.Select(p => { var info = JsonUtils.DeJson<Info>(p.printDataJson); return new { taskID = $"{request.state }#{p.logisticsNo}", printData = info.printInfo, documentNumber = new { start = iFirstDocumentNumber++, total = request.task.totalDocumentCount == 0 ? request.task.logistics.Count : request.task.totalDocumentCount }, customInfo = info.customInfo,extendData=info.extendData }; }) }, 
                    { "printer", request.task.printer }
                };

                #region 保存物流对应的taskI

                // A state's logistics list is stored only the first time that state is seen. A
                // repeated state keeps the earlier list, and that list is what the empty-results
                // branch reports.
                if (request.task.logistics.Count > 0)
                {
                    lock (___LOCKTask___)
                    {
                        if (dicTaskLogistics == null)
                            dicTaskLogistics = new Dictionary<string, List<string>>();

                        if (!dicTaskLogistics.ContainsKey(request.state))
                            dicTaskLogistics.Add(request.state, request.task.logistics.Select(i => i.logisticsNo).ToList());


                    }
                }
                #endregion

                #region 保存session
                // A repeated state overwrites the stored session, so replies go to the most recent
                // caller.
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
                #endregion
                
                var sJson = JsonUtils.ToJson(postData);
                LogHelper.WriteLog(LogLevel.Info, request.printPlat.ToString() + ": 请求: " + sJson);

                // Waits up to 5000 for the send result. Only the exact text "SUCCESS" counts as
                // success; any other text becomes the message and sets code connect_faild.
                var result = socketClient.SendMessage(sJson, 5000,false);
                printResponse.message = result;
                printResponse.isSuccess= result == "SUCCESS" ? true : false;
                printResponse.code = result == "SUCCESS" ? "" : "connect_faild";

                // The response is stored whether the send succeeded or not.
                AddMemeryPrintResult(printResponse);
               
            }, ex =>
            {
                // On an exception the response reports failure and carries the full exception
                // text.
                printResponse.isSuccess = false;
                printResponse.message = ex.ToString();
            });
            return printResponse;
        }

        /// <summary>
        /// Not supported for this platform, so every call throws.
        /// </summary>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            throw new Exception(string.Format("平台{0}暂不支持获取打印结果", request.printPlat.ToString()));
        }

        /// <summary>
        /// Builds a notifyPrintResult from request.notifyData. The logistics list starts empty, so
        /// it is never null even if parsing fails.
        /// </summary>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            var notifyResponse = new NotifyPrintResponse() { cmd = "notifyPrintResult", printPlat = PrintPlat ,logisticsResults= new List<NotifyPrintResponse.LogiticsResult>() };

            ServiceUtils.DoTryCatch("小红书获取打印结果", () =>
            {
                var data = JsonUtils.DeJson<NotifyPrintResult>(request.notifyData);
                if (data == null)
                {
                    notifyResponse.isSuccess = false;
                    notifyResponse.message = "数据异常！";
                    return;
                }
                notifyResponse.state = data.taskID;
                // taskStatus "failed" maps to 打印失败 and "rendered" to 渲染中; any other value,
                // including an unknown one, maps to 打印完成.
                notifyResponse.status = data.taskStatus == "failed" ? PrintResultStatus.打印失败 : (data.taskStatus == "rendered" ? PrintResultStatus.渲染中 : PrintResultStatus.打印完成);

                notifyResponse.logisticsResults = data.printStatus.Select(p =>
                {
                    // The task-level status overrides each document's own status; see GetStatus.
                    var status = GetStatus(data.taskStatus, p.status);
                    return new NotifyPrintResponse.LogiticsResult()
                    {
                        status = status,
                        isSuccess = status == Core.PrintStatus.打印失败 ? false : true,
                        logisticsNo = p.documentID,
                        message = p.msg
                    };
                }).ToList();


                // Only taskStatus "failed" counts as failure, so every other value is reported as
                // success.
                notifyResponse.isSuccess = data.taskStatus == "failed" ? false : true;
                AddMemeryPrintResult(notifyResponse);

            }, ex =>
            {
                notifyResponse.isSuccess = false;
                notifyResponse.message = ex.ToString();
            });

            return notifyResponse;
        }


        /// <summary>
        /// Maps task and document status to a PrintStatus. A "rendered" or "failed" task decides
        /// the result without looking at the document status.
        /// </summary>
        private Core.PrintStatus GetStatus(string taskStatus, string status)
        {
            var printStatus = PrintStatus.打印中;
            if (taskStatus == "rendered")
                printStatus = PrintStatus.渲染中;
            else if (taskStatus == "failed")
                printStatus = PrintStatus.打印失败;
            else
            {
                switch (status)
                {
                    //打印成功
                    case "success":
                        printStatus = PrintStatus.打印完成;
                        break;
                    //打印失败
                    case "failed":
                        printStatus = PrintStatus.打印失败;
                        break;
                    //订单关闭
                    case "canceled":
                        printStatus = PrintStatus.打印失败;
                        break;
                    // An unrecognized document status leaves the initial 打印中.
                    default:
                        break;
                }
            }
            return printStatus;
        }

        /// <summary>
        /// Echoes cmd, platform and state back with isSuccess false instead of throwing.
        /// </summary>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            return new SetPrinterConfigResponse()
            {
                cmd = request.cmd,
                printPlat = request.printPlat,
                state = request.state,
                message = string.Format("平台{0}暂不支持设置打印机配置", request.printPlat.ToString()),
                isSuccess = false,
            };
        }

        public bool IsConnect(int timeOut)
        {
            return socketClient.IsConnected(timeOut);
        }

        /// <summary>
        /// Releases the WebSocket client created in the constructor.
        /// </summary>
        public void Dispose()
        {
            socketClient.Dispose();
        }

        /// <summary>
        /// Shape of each logistics entry's printDataJson. Print reads printInfo, customInfo and
        /// extendData but builds its own taskID rather than using this one.
        /// </summary>
        public class Info
        {
            public string taskID { get; set; }
            public string printInfo { get; set; }
            public object customInfo { get; set; }
            public object extendData { get; set; }
        }
    }
}
