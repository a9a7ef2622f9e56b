/*
 * Relays print jobs between callers' WebSocket sessions and a local print plug-in reached through
 * a WebSocketClient on the platform port. Print builds the plug-in command and stores the caller's
 * session and the task's waybill numbers under request.state, the task id. It then sends the
 * command, and replies arrive later in SocketClient_dealReceivedMessage. That handler maps each
 * reply to a response object, finds the session by the same id and forwards the result. The two
 * dictionaries are shared by the sending path and the receive callback, each under its own lock. A
 * "print" reply keeps both entries so a later notifyPrintResult can still reach the caller; any
 * other forwarded reply removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EltaRia.Core;
using EltaRia.Data;
using CommandResponse = EltaRia.Data.CainiaoCommand;
using DouyinCommandResponse = EltaRia.Data.DouyinCommand;

namespace EltaRia.Interface
{
    //抖音
    public class DyPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Created in the constructor and never reassigned; IsConnected, IsConnect and Dispose all
        /// use it directly.
        /// </summary>
        WebSocketClient socketClient = null;

        public override PrintPlatEnums PrintPlat
        {
            get { return PrintPlatEnums.抖音; }
        }

        public override int PlatPort
        {
            get
            {
                // Fallback port, used only when no description attribute is found for PrintPlat;
                // otherwise the attribute's WsPort wins.
                int port = 13528;
                var attr = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (attr != null)
                {
                    port = attr.WsPort;
                }
                return port;
            }
        }

        //打印请求锁
        private Dictionary<string, SuperWebSocket.WebSocketSession> DicPrintSession = new Dictionary<string, SuperWebSocket.WebSocketSession>();
        /// <summary>
        /// Guards DicPrintSession only; the two locks are always taken one after the other and
        /// never nested.
        /// </summary>
        private object ___LOCK___ = new object();
        private object ___LOCKLogistics___ = new object();
        /// <summary>
        /// Task id to waybill numbers, so a "print" reply, which carries only taskID, can still
        /// report one result per waybill.
        /// </summary>
        private Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();

        public DyPrint()
        {

            // PlatPort is read here, so the attribute lookup happens once per instance, and the
            // connection is opened as soon as the object is built.
            socketClient = new WebSocketClient(PlatPort, "");
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            socketClient.ConnectServer();
        }

        public override bool IsConnected { get { return socketClient.IsConnect; } }

        //处理插件返回的消息
        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            DealMessageTryCatch(PrintPlat + "收到通知", receivedMessage, () =>
            {
                // Parsed only to read cmd; each branch then parses the same text again into its
                // own reply type.
                var response = JsonUtils.DeJson<DouyinCommandResponse.BaseResponse>(receivedMessage);
                BaseResponse retResponse = null;
                // When false, nothing is sent to the caller and both dictionary entries stay in
                // place.
                var IsClear = true;//是否清除通讯缓存
                if (response.cmd == "notifyPrintResult")//通知回来的消息
                {
                    // NotifyPrint reads only notifyData and fills printPlat from this class's own
                    // PrintPlat, so the platform passed here does not reach the response.
                    retResponse = NotifyPrint(new NotifyPrintRequest { notifyData = receivedMessage, printPlat = PrintPlatEnums.菜鸟 });
                    retResponse.PlatResponse = receivedMessage;
                    // A successful notification carrying a preview URL is relabelled "print". That
                    // skips the extra notify copy below, and the session entries are kept as for
                    // any print reply.
                    if (retResponse.isSuccess && !String.IsNullOrEmpty(((NotifyPrintResponse)retResponse).previewURL))
                        retResponse.cmd = "print";
                }
                else if (response.cmd == "print")
                {
                    var printResponse = JsonUtils.DeJson<CommandResponse.PrintResponse>(receivedMessage);
                    var logisticsList = new List<string>();
                    lock (___LOCKLogistics___)
                    {
                        // A task sent with no waybills has no entry, so the list stays empty and
                        // logisticsResults becomes an empty list.
                        if (dicTaskLogistics.ContainsKey(printResponse.taskID))
                            logisticsList = dicTaskLogistics[printResponse.taskID];
                    }
                    retResponse = new PrintResponse
                    {
                        cmd = "print",
                        state = printResponse.taskID,
                        printPlat = this.PrintPlat,
                        previewURL = printResponse.previewURL,
                        message = String.IsNullOrEmpty(printResponse.msg) ? printResponse.status : printResponse.msg,
                        code = !string.IsNullOrEmpty(printResponse.status) && (printResponse.status.Contains("重复") || printResponse.status.Contains("redefined")) ? "205" : "",
                        isSuccess = printResponse.status == "success" ? true : false,
                        status = printResponse.status == "success" ? PrintResultStatus.处理中 : PrintResultStatus.失败,
                        logisticsResults = logisticsList?.Select(z => new PrintResponse.LogiticsResult
                        {
                            isSuccess = printResponse.status == "success" ? true : false,
                            message = String.IsNullOrEmpty(printResponse.msg) ? printResponse.status : printResponse.msg,
                            logisticsNo = z,
                            status = printResponse.status == "success" ? PrintStatus.打印中 : PrintStatus.打印不成功
                        }).ToList(),
                        PlatResponse = receivedMessage
                    };
                    AddMemeryPrintResult((PrintResponse)retResponse);
                    // Successful reply without a preview: nothing is forwarded or removed, and the
                    // caller waits for the notification. A failed reply or a preview reply is
                    // still forwarded.
                    if (retResponse.isSuccess && String.IsNullOrEmpty(printResponse.previewURL))//库里不存 客户端返回时，只存预览的结果
                        IsClear = false;
                }
                else if (response.cmd == "setPrinterConfig")
                {
                    // Matched to the caller by requestID instead of taskID; Print sends the same
                    // value in both fields.
                    var printResponse = JsonUtils.DeJson<CommandResponse.SetPrinterConfigResponse>(receivedMessage);
                    retResponse = new SetPrinterConfigResponse
                    {
                        cmd = "setPrinterConfig",
                        state = printResponse.requestID,
                        message = printResponse.msg,
                        isSuccess = printResponse.status == "success" ? true : false,
                        PlatResponse = receivedMessage
                    };
                }
                else
                {
                    // Unknown commands are dropped without forwarding or cleanup.
                    return;
                }
                SuperWebSocket.WebSocketSession printSession;
                lock (___LOCK___)
                {
                    // TryGetValue leaves printSession null for an unknown id, so such replies are
                    // neither forwarded nor cleaned up.
                    DicPrintSession.TryGetValue(retResponse.state, out printSession);
                }
                if (printSession != null && IsClear)
                {
                    // A successful notification with waybill results is sent twice: first this
                    // copy with 打印完成 shown as 渲染中, then the original. Example: taskStatus
                    // "rendered" gives the task 打印完成, so the copy says 渲染中. A document "success"
                    // under a non-final task gives 打印完成, so the copy also says 渲染中.
                    if (retResponse.cmd == "notifyPrintResult" && retResponse.isSuccess && ((NotifyPrintResponse)retResponse).logisticsResults != null && ((NotifyPrintResponse)retResponse).logisticsResults.Count > 0)
                    {
                        var notifyResp = new NotifyPrintResponse
                        {
                            isSuccess = retResponse.isSuccess,
                            printPlat = retResponse.printPlat,
                            cmd = retResponse.cmd,
                            message = retResponse.message,
                            state = retResponse.state,
                            status = ((NotifyPrintResponse)retResponse).status == PrintResultStatus.打印完成 ? PrintResultStatus.渲染中 : ((NotifyPrintResponse)retResponse).status,
                            logisticsResults = ((NotifyPrintResponse)retResponse).logisticsResults.Select(p => new NotifyPrintResponse.LogiticsResult
                            {
                                isSuccess = p.isSuccess,
                                logisticsNo = p.logisticsNo,
                                message = p.message,
                                seq = p.seq,
                                status = p.status == PrintStatus.打印完成 ? PrintStatus.渲染中 : p.status
                            }).ToList(),
                            PlatResponse = receivedMessage//请求上游的真实数据
                        };

                        // Send only while the caller is still connected; the log line is written
                        // either way.
                        if (printSession.Connected)
                        {
                            printSession.Send(JsonUtils.ToJson(notifyResp));
                        }
                        LogHelper.WriteLog(LogLevel.Info, PrintPlat + "-" + retResponse.cmd + "回传: " + JsonUtils.ToJson(notifyResp));
                    }

                    if (printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(retResponse));
                    }
                    LogHelper.WriteLog(LogLevel.Info, PrintPlat + "-" + retResponse.cmd + "回传: " + JsonUtils.ToJson(retResponse));

                    // Every reply except "print" ends the task here, so both maps lose the id even
                    // when the send above was skipped.
                    if (retResponse.cmd != "print")//若是print 表示打印客户端处理中 需要二次回执
                    {
                        lock (___LOCK___)
                        {
                            if (DicPrintSession.ContainsKey(retResponse.state))
                            {
                                DicPrintSession.Remove(retResponse.state);
                            }
                        }
                        lock (___LOCKLogistics___)
                        {
                            // Removing a missing key just returns false, so tasks sent without
                            // waybills need no check.
                            dicTaskLogistics.Remove(retResponse.state);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PrintResponse Print(SuperWebSocket.WebSocketSession session, PrintRequest request)
        {
            // Filled in before the try so the error handler still returns the right cmd, state and
            // platform.
            PrintResponse response = new PrintResponse() { cmd = "print", state = request.state, printPlat = PrintPlat };
            DoTryCatch(request, "打印", () =>
            {
                var task = new Dictionary<string, object>
                {
                    { "cmd","print"},
                    { "requestID",request.state},
                    { "version","1.0"},
                    { "task", new Dictionary<string, object>()
                    {
                        { "taskID",request.state},
                        { "preview", request.task.preview},
                        { "printer",request.task.printer},
                        { "firstDocumentNumber",request.task.firstDocumentNumber==0?1:request.task.firstDocumentNumber},
                        { "totalDocumentCount",request.task.totalDocumentCount==0?request.task.logistics.Count:request.task.totalDocumentCount},
                        { "documents",request.task.logistics.Select(p=>JsonUtils.DeJson<object>(p.printDataJson)) }
                    }}
                };

                // No waybills means no map entry; replies then report an empty waybill list.
                if (request.task.logistics.Count > 0)
                {
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics == null)
                            dicTaskLogistics = new Dictionary<string, List<string>>();
                        // The first request for a task id fixes its waybill list. A resend with
                        // the same id keeps the original list until the task's final reply.
                        if (!dicTaskLogistics.ContainsKey(request.state))
                            dicTaskLogistics.Add(request.state, request.task.logistics.Select(z => z.logisticsNo).ToList());
                    }
                }

                //回调地址
                lock (___LOCK___)
                {
                    // The session is always replaced with the latest caller for this id, while the
                    // waybill list above keeps the first one.
                    if (!DicPrintSession.ContainsKey(request.state))
                        DicPrintSession.Add(request.state, session);
                    else
                        DicPrintSession[request.state] = session;
                }

                var reqData = JsonUtils.ToJson(task);
                LogHelper.WriteLog(LogLevel.Info, $"{request.printPlat}: 请求: " + reqData);
                // Both maps are filled before sending, so they stay filled even if this send
                // fails.
                var ret = socketClient.SendMessage(reqData, 5000, false);
                response.message = ret;
                // Only the exact text "SUCCESS" counts as sent; any other return text becomes the
                // message, with code "connect_faild".
                response.isSuccess = ret == "SUCCESS" ? true : false;
                response.code = ret == "SUCCESS" ? "" : "connect_faild";
                // Records the send acknowledgement; the plug-in's own replies are recorded again
                // when they arrive.
                AddMemeryPrintResult(response);
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 主动获取打印结果
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetPrintResponse GetPrintResult(SuperWebSocket.WebSocketSession session, GetPrintRequest request)
        {
            // Throws instead of returning a failed response, so callers must catch it.
            throw new Exception($"平台{request.printPlat.ToString()}暂不支持获取打印结果");
        }

        /// <summary>
        /// 打印结果异步通知
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            NotifyPrintResponse response = new NotifyPrintResponse { cmd = "notifyPrintResult", printPlat = PrintPlat };
            ServiceUtils.DoTryCatch("打印结果异步通知", () =>
            {
                var notifyResponse = JsonUtils.DeJson<DouyinCommandResponse.NotifyPrintResult>(request.notifyData);
                // Unparseable notification data returns a failure without calling
                // AddMemeryPrintResult.
                if (notifyResponse == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                    return;
                }
                response.previewURL = notifyResponse.previewURL;
                response.state = notifyResponse.taskID;
                // Task status maps failed to 失败 and rendered to 打印完成; any other value, including
                // null, gives 处理中.
                response.status = notifyResponse.taskStatus == "failed" ? PrintResultStatus.失败 : notifyResponse.taskStatus == "rendered" ? PrintResultStatus.打印完成 : PrintResultStatus.处理中;
                // A null printStatus leaves logisticsResults null, which also skips the extra
                // notify copy in the receive handler.
                response.logisticsResults = notifyResponse.printStatus?.Select(p =>
                {
                    var status = GetStatus(notifyResponse.taskStatus, p.status);
                    return new NotifyPrintResponse.LogiticsResult
                    {
                        status = GetStatus(notifyResponse.taskStatus, p.status),
                        isSuccess = status != PrintStatus.打印失败,
                        logisticsNo = p.documentID,
                        message = p.msg
                    };
                }).ToList();
                response.code = !String.IsNullOrEmpty(notifyResponse.msg) && (notifyResponse.msg.Contains("重复") || notifyResponse.msg.Contains("redefined")) ? "205" : "";
                // Only "failed" makes the task unsuccessful; an unknown or missing taskStatus
                // counts as success.
                response.isSuccess = notifyResponse.taskStatus == "failed" ? false : true;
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
        /// <param name="request"></param>
        /// <returns></returns>
        public SetPrinterConfigResponse SetPrinterConfig(SuperWebSocket.WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Nothing is sent to the plug-in and no session is stored; callers get an immediate
            // failure.
            return new SetPrinterConfigResponse
            {
                cmd = request.cmd,
                printPlat = request.printPlat,
                state = request.state,
                message = $"平台{request.printPlat.ToString()}暂不支持设置打印机配置",
                isSuccess = false
            };
        }

        //获取插件状态
        private PrintStatus GetStatus(string taskStatus, string status)
        {
            //taskStatus=failed，整个任务（多个单据）都失败，status是旧的，没有意义。
            var ret = PrintStatus.打印中;
            // The task status overrides each document's status: "rendered" gives 渲染中 and "failed"
            // gives 打印失败 whatever the document says.
            if (taskStatus == "rendered")
            {
                ret = PrintStatus.渲染中;
            }
            else if (taskStatus == "failed")
            {
                ret = PrintStatus.打印失败;
            }
            else
            {
                // Only when the task is neither rendered nor failed: document "success" gives
                // 打印完成, "failed" or "canceled" gives 打印失败, and any other value stays 打印中.
                switch (status)
                {
                    case "success": ret = PrintStatus.打印完成; break;
                    case "failed":
                    case "canceled":
                        ret = PrintStatus.打印失败;break;
                }
            }
            return ret;
        }

        //检查通讯连接是否正常
        public bool IsConnect(int timeOut)
        {
            // Unlike the IsConnected property, which reads the client's flag, this asks the client
            // with a timeout.
            return socketClient.IsConnected(timeOut);
        }

        //释放资源
        public void Dispose()
        {
            // Only the socket client is released; the session and waybill maps are left as they
            // are.
            socketClient.Dispose();
        }
    }
}
