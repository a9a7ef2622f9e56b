/*
 * Bridges print jobs from local websocket sessions to a print component reached through one
 * outgoing websocket client, and routes that component's replies back to the right session. Print
 * caches the caller's session and the task's logistics numbers under the request's state, then
 * sends a print or preview command. Incoming messages arrive in SocketClient_dealReceivedMessage,
 * which turns task-status answers into results for GetPrintResult to poll and passes every other
 * message through NotifyPrint before forwarding it to the cached session. The three dictionaries
 * are shared between the caller threads and the receive handler, so each is touched only under its
 * own lock.
 */
using EltaRia.Core;
using EltaRia.Data;
using Newtonsoft.Json;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Linq;
using static EltaRia.Data.PrintRequest.TaskRequest;

namespace EltaRia.Interface
{
    public class DwPrint : BasePrint, IPrint, IDisposable
    {
        #region 属性

        /// <summary>
        /// Single connection to the print component, created in the constructor and shared by every
        /// request this instance sends.
        /// </summary>
        private WebSocketClient socketClient;
        /// <summary>
        /// 打印插件
        /// </summary>
        public override PrintPlatEnums PrintPlat
        {
            get
            {
                return PrintPlatEnums.得物;
            }
        }

        /// <summary>
        /// Port for that connection: the WsPort of the description attribute on PrintPlat, or 23825
        /// when the attribute is absent.
        /// </summary>
        public override int PlatPort
        {
            get
            {
                var def = 23825;
                var att = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (att != null)
                {
                    return att.WsPort;
                }
                return def;
            }
        }
        /// <summary>
        /// Key:requestID
        /// </summary>
        Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();
        
        /// <summary>
        /// 缓存提交任务的服务端连接
        /// </summary>
        private object ___LOCK___ = new object();
        #endregion

        #region Construct
        
        /// <summary>
        /// Guards dicTaskLogistics, which Print fills and NotifyPrint reads from different threads.
        /// </summary>
        private object ___LOCKLogistics___ = new object();
        /// <summary>
        /// Logistics numbers of each submitted task, keyed by the request state that is also sent
        /// as requestID and taskID.
        /// </summary>
        Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();
        /// <summary>
        /// The receive handler is attached before ConnectServer is called, so it is already in
        /// place for anything the component sends once connected.
        /// </summary>
        public DwPrint()
        {
            socketClient = new WebSocketClient(PlatPort, "");
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            socketClient.ConnectServer();
        }
        /// <summary>
        /// Reports the client's current flag without probing; IsConnect(timeOut) is the variant
        /// that takes a timeout.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return socketClient.IsConnect;
            }
        }

        #endregion

        #region Methods

        #region Feedbak
        /// <summary>
        /// 打印反馈
        /// </summary>
        /// <param name="receivedMessage"></param>
        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            // Messages are split by cmd: getTaskStatus answers are kept for GetPrintResult, and
            // anything else is treated as a print notification.
            DealMessageTryCatch(PrintPlat + "收到通知", receivedMessage, () =>
            {
                //目标结构
                var notifyRequest = receivedMessage.DeJson<Data.DwCommand.BaseResponse>();
                if (notifyRequest.cmd == "getTaskStatus")
                {
                    // The answer to GetPrintResult's query is parked under its requestID, where
                    // GetPrintResult polls for it, and is not sent to a session.
                    var taskStatus = receivedMessage.DeJson<Data.CainiaoCommand.GetTaskStatusResponse>();
                    var getPrintResponse = new GetPrintResponse
                    {
                        cmd = "getPrintResult",
                        state = taskStatus.requestID,
                        message = taskStatus.msg,
                        isSuccess = taskStatus.status == "success",
                        PlatResponse = receivedMessage
                    };
                    // Only the first printStatus entry is read; each of its detail entries becomes
                    // one logistics result, with its status worked out by GetStatus.
                    if (taskStatus.printStatus != null && taskStatus.printStatus.Count > 0 && taskStatus.printStatus[0].detailStatus != null)
                    {
                        getPrintResponse.logisticsResults = taskStatus.printStatus[0].detailStatus.Select(z => new GetPrintResponse.LogiticsResult
                        {
                            logisticsNo = z.documentID,
                            status = GetStatus(taskStatus.status, z.status),
                            isSuccess = GetStatus(taskStatus.status, z.status) != PrintStatus.打印失败,
                            message = z.msg,
                            state = taskStatus.printStatus[0].taskID
                        }).ToList();
                        // Every document finished gives 打印完成 and every document failed gives 打印失败;
                        // a mix, say one finished and one failed, falls through to 打印中.
                        getPrintResponse.status = getPrintResponse.logisticsResults.All(z => z.status == PrintStatus.打印完成) ? PrintResultStatus.打印完成
                            : getPrintResponse.logisticsResults.All(z => z.status == PrintStatus.打印失败) ? PrintResultStatus.打印失败 : PrintResultStatus.打印中;
                    }
                    else
                    {
                        // A reply with no usable printStatus is reported as a failed, unknown
                        // task.
                        getPrintResponse.status = PrintResultStatus.打印失败;
                        getPrintResponse.isSuccess = false;
                        getPrintResponse.message = "未找到该任务";
                    }
                    // Stored under requestID; a second answer for the same ID before it is
                    // collected replaces the first.
                    lock (___LockGetPrintResult___)
                    {
                        dicGetPrintResult[getPrintResponse.state] = getPrintResponse;
                    }
                    return;
                }
                // NotifyPrint parses the message, sets state from its requestID and fills in the
                // cached logistics numbers.
                var notifyResponse = NotifyPrint(new NotifyPrintRequest
                {
                    notifyData = receivedMessage,
                    printPlat = PrintPlat,
                });

                notifyResponse.PlatResponse = receivedMessage;
                WebSocketSession printSession;
                lock (___LOCK___)
                {
                    // printSession stays null when no session was cached for this state, and every
                    // send below checks for that.
                    DicPrintSession.TryGetValue(notifyResponse.state, out printSession);
                }

                //打印成功，会回传预览地址，超时等被取消打印也会回传
                if (notifyResponse.isSuccess && !string.IsNullOrEmpty(notifyResponse.previewURL) && printSession != null)
                {
                    // The reply is relabelled print so the caller reads it as the answer to its
                    // submission.
                    notifyResponse.cmd = "print";
                    if (printSession.Connected)
                    {
                        printSession.Send(notifyResponse.ToJson());
                    }
                    LogHelper.WriteLog(LogLevel.Info, notifyResponse.printPlat + "-" + notifyResponse.cmd + "回传: " + notifyResponse.ToJson());
                    //清空连接
                    lock (___LOCK___)
                    {
                        // The session entry is dropped once answered, so any later message for the
                        // same state is logged but not forwarded.
                        if (DicPrintSession.ContainsKey(notifyResponse.state))
                        {
                            DicPrintSession.Remove(notifyResponse.state);
                        }
                    }
                }
                else
                {
                    //打印物流状态通知
                    if (notifyResponse.isSuccess
                        && notifyResponse.logisticsResults != null
                        && notifyResponse.logisticsResults.Count > 0)
                    {
                        var resultNotify = new NotifyPrintResponse
                        {
                            printPlat = notifyResponse.printPlat,
                            isSuccess = notifyResponse.isSuccess,
                            cmd = notifyResponse.cmd,
                            message = notifyResponse.message,
                            state = notifyResponse.state,
                            status = notifyResponse.status == PrintResultStatus.打印完成 ? PrintResultStatus.渲染中 : notifyResponse.status,
                            logisticsResults = notifyResponse.logisticsResults.Select(p => new NotifyPrintResponse.LogiticsResult
                            {
                                isSuccess = p.isSuccess,
                                logisticsNo = p.logisticsNo,
                                message = p.message,
                                seq = p.seq,
                                status = p.status == PrintStatus.打印完成 ? PrintStatus.渲染中 : p.status
                            }).ToList(),
                            code = !string.IsNullOrEmpty(notifyResponse.message) && (notifyResponse.message.Contains("重复") || notifyResponse.message.Contains("redefined")) ? "205" : "",
                            PlatResponse = receivedMessage,
                        };
                        if (printSession != null && printSession.Connected)
                        {
                            printSession.Send(resultNotify.ToJson());
                        }
                        LogHelper.WriteLog(LogLevel.Info, PrintPlat + "-" + notifyResponse.cmd + "回传: " + resultNotify.ToJson());
                    }
                    // Sent for failures too, so a waiting session also hears about failed or
                    // cancelled tasks.
                    if (printSession != null && printSession.Connected)
                    {
                        printSession.Send(notifyResponse.ToJson());
                    }
                    LogHelper.WriteLog(LogLevel.Info, PrintPlat + "-" + notifyResponse.cmd + "回传: " + notifyResponse.ToJson());
                    //清空连接
                    lock (___LOCK___)
                    {
                        // As in the preview branch, the session is released after its answer is
                        // sent.
                        if (DicPrintSession.ContainsKey(notifyResponse.state))
                        {
                            DicPrintSession.Remove(notifyResponse.state);
                        }
                    }
                }

            });
        }

        #endregion
        /// <summary>
        /// Guards dicGetPrintResult, written by the receive handler and read by GetPrintResult's
        /// polling loop.
        /// </summary>
        object ___LockGetPrintResult___ = new object();
        /// <summary>
        /// Task-status answers keyed by requestID, each held until GetPrintResult takes it out.
        /// </summary>
        Dictionary<string, GetPrintResponse> dicGetPrintResult = new Dictionary<string, GetPrintResponse>();
        #region 接口方法
        /// <summary>
        /// 打印面单
        /// </summary>
        /// <param name="session">websocket服务会话session</param>
        /// <param name="request">请求消息</param>
        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            // state echoes the caller's request state, which also becomes requestID and taskID in
            // the command.
            var response = new PrintResponse
            {
                cmd = "print",
                state = request.state,
                printPlat = PrintPlat,
            };
            DoTryCatch(request, "打印", () =>
           {
               var printCmdObj = new Dictionary<string, object>()
               {
                   {"cmd", request.task.preview?"preview":"print"},
                   { "requestID",request.state},
                   {"version","1.0"},
                   {"task",new Dictionary<string,object>(){
                           {"isvName",request.task.platAppId },//脱敏组件
                           {"taskID",request.state},//平台设备回调该任务的状态。
                           {"printer",request.task.printer},
                           {"firstDocumentNumber",request.task.firstDocumentNumber==0?1:request.task.firstDocumentNumber},//与页面上显示的一致，批量打印第一联单号
                           { "totalDocumentCount",request.task.totalDocumentCount==0?request.task.logistics.Count:request.task.totalDocumentCount  },//待打印的物流单总个数。
                           {"documents",request.task.logistics.Select(p=>p.printDataJson.DeJson<object>()) }//面单打印渲染数据。
                       }
                   },
               };

               ///生成物流队列
               if (request.task.logistics.Count > 0)
               {
                   // The list is stored only the first time a state is seen; resubmitting the same
                   // state keeps the earlier logistics numbers.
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

               #region 缓存连接
               // The session is cached before the command is sent, so a reply arriving quickly can
               // still be matched; a repeated state points to the newest session.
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

               var json = JsonUtils.ToJson(printCmdObj);
               // The send returns a string, and only the exact value SUCCESS is treated as
               // delivered.
               var sendResult = socketClient.SendMessage(json);
               response.message = sendResult;
               response.isSuccess = sendResult == "SUCCESS" ? true : false;
               // Any other send result yields code connect_faild, with the returned string kept as
               // the message.
               response.code = sendResult == "SUCCESS" ? "" : "connect_faild";
               //缓存源数据
               AddMemeryPrintResult(response);
           }, (ex) =>
           {
               // The full exception text becomes the message returned to the caller.
               response.isSuccess = false;
               response.message = ex.ToString();
           });
            return response;
        }

        /// <summary>
        /// 获取打印进度
        /// </summary>
        /// <param name="session">websocket服务会话session</param>
        /// <param name="request">请求消息</param>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // These defaults are returned when no answer turns up before polling stops.
            var response = new GetPrintResponse
            {
                cmd = request.cmd,
                state = request.state,
                isSuccess = false,
                message = "任务不存在"
            };
            DoTryCatch(request, "获取打印结果", () =>
            {
                // requestID and taskID are both the request state, matching the taskID that Print
                // sends for the same task.
                var jsonObj = new Dictionary<string, object>()
                   {
                       {"cmd", "getTaskStatus"   },
                       { "requestID",request.state},
                       {"version","1.0"},
                       { "taskID",new List<string>{ request.state} }
                   };

                var json = JsonUtils.ToJson(jsonObj);
                var sendResult = socketClient.SendMessage(json);

                // Polling is skipped when the query could not be sent; inside this branch the two
                // lines below always give false and connect_faild.
                if (sendResult != "SUCCESS")
                {
                    response.message = sendResult;
                    response.isSuccess = sendResult == "SUCCESS" ? true : false;
                    response.code = sendResult == "SUCCESS" ? "" : "connect_faild";
                    return;
                }
                // Up to 600 checks spaced 100 ms apart, so the calling thread can be blocked for
                // about a minute.
                var offset = 0;
                var reNum = 600;
                while (offset < reNum)
                {
                    bool hasResult = false;
                    GetPrintResponse res = null;
                    lock (___LockGetPrintResult___)
                    {
                        if (dicGetPrintResult.ContainsKey(request.state))
                        {
                            hasResult = true;
                            res = dicGetPrintResult[request.state];
                            // Removing the entry means each answer is handed to one caller only.
                            dicGetPrintResult.Remove(request.state);
                        }
                    }
                    if (hasResult)
                    {
                        // The stored result replaces the whole response; cmd is reset because the
                        // receive handler labels it getPrintResult.
                        response = res;
                        response.cmd = request.cmd;
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                    offset++;
                }
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 搭载插件完成推送打印通知
        /// </summary>
        /// <param name="request">请求消息</param>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            // Called by the receive handler for every message that is not a task-status answer.
            var response = new NotifyPrintResponse
            {
                cmd = "notifyPrintResult",
                printPlat = PrintPlat,
            };

            ServiceUtils.DoTryCatch("得物打印结果通知", () =>
            {
                var notifyResponse = JsonUtils.DeJson<Data.DwCommand.PrintResponse>(request.notifyData);
                // A message that does not deserialize gives a failure with 数据异常！ and no state, so
                // no session can be matched for it.
                if (notifyResponse == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                    return;
                }
                response.previewURL = notifyResponse.previewUrl;
                // requestID links this notification to the cached session and logistics list
                // created by Print.
                response.state = notifyResponse.requestID;
                // Only "success" counts as 打印完成; "failed", a cancelled or timed-out task and
                // unknown values are 打印失败.
                response.status = notifyResponse.status != "success" ? PrintResultStatus.打印失败 : PrintResultStatus.打印完成;
                response.code = !string.IsNullOrEmpty(notifyResponse.msg) && (notifyResponse.msg.Contains("重复") || notifyResponse.msg.Contains("redefined")) ? "205" : "";
                //物流
                List<string> logistics = new List<string>();
                // With no cached list for this requestID, the logistics results come out empty.
                lock (___LOCKLogistics___)
                {
                    if (dicTaskLogistics.ContainsKey(notifyResponse.requestID))
                    {
                        logistics = dicTaskLogistics[notifyResponse.requestID];
                    }
                }
                // Each cached logistics number gets the task-level status and message, because
                // this notification carries no per-document detail.
                response.logisticsResults = logistics.Select(p => new NotifyPrintResponse.LogiticsResult
                {
                    status = notifyResponse.status != "success" ? PrintStatus.打印失败 : PrintStatus.打印完成,
                    isSuccess = notifyResponse.status != "success" ? false : true,
                    logisticsNo = p,
                    message = notifyResponse.msg
                }).ToList();
                // Success is decided only by a status of exactly success.
                response.isSuccess = notifyResponse.status != "success" ? false : true;
                //缓存源数据
                AddMemeryPrintResult(response);
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });

            return response;
        }

        /// <summary>
        /// 设置打印机配置
        /// </summary>
        /// <param name="session">websocket服务会话session</param>
        /// <param name="request">请求消息</param>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Printer configuration is not supported for this platform, so the request is always
            // answered with isSuccess false.
            var response = new SetPrinterConfigResponse
            {
                cmd = request.cmd,
                printPlat = request.printPlat,
                state = request.state,
                message = $"平台{request.printPlat.ToString()}暂不支持设置打印机配置",
                isSuccess = false,
            };
            return response;
        }

        /// <summary>
        /// 检测与打印组件的连接
        /// </summary>
        /// <param name="timeOut">超时时间</param>
        /// <returns>是否已连接</returns>
        public bool IsConnect(int timeOut)
        {
            // 尝试连接websocket服务        
            return socketClient.IsConnected(timeOut);
        }
        #endregion

        /// <summary>
        /// Disposes the shared client; this instance then has no connection for further requests.
        /// </summary>
        public void Dispose()
        {
            socketClient.Dispose();
        }

        #endregion

        /// <summary>
        /// Maps a task status and a document status to one document status. A failed task wins:
        /// failed with anything gives 打印失败. Otherwise success gives 打印完成, failed or canceled gives
        /// 打印失败, and any other value stays 打印中.
        /// </summary>
        private PrintStatus GetStatus(string taskStatus,string status)
        {
            var printState = PrintStatus.打印中;
            if (taskStatus== "failed")
            {
                return PrintStatus.打印失败;
            }
            switch (status)
            {
                case "success":
                    printState = PrintStatus.打印完成;
                    break;
                case "failed":
                case "canceled":
                    printState = PrintStatus.打印失败;
                    break;
                default:
                    break;
            }
            return printState;
        }
    }
}
