/*
 * Bridges print requests for the 美团 platform to a local print service over a WebSocket client that
 * connects to PlatPort when the object is constructed. Print builds a JSON command whose "key" is
 * request.state, stores the calling session under that key in DicPrintSession, and sends the
 * command. The service later pushes notifications; SocketClient_dealReceivedMessage turns each one
 * into a NotifyPrintResponse through NotifyPrint, finds the session by the returned state,
 * forwards the result and removes the entry. Print and the receive handler both touch
 * DicPrintSession, so every access goes through ___LOCK___.
 */
using EltaRia.Core;
using EltaRia.Data;
using SuperSocket.SocketBase;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EltaRia.Interface
{
    /// <summary>
    /// 美团打印
    /// </summary>
    public class MtPrint : BasePrint, IPrint
    {
        /// <summary>
        /// Created in the constructor; IsConnected, IsConnect and Dispose all delegate to it.
        /// </summary>
        WebSocketClient socketClient = null;

        public override PrintPlatEnums PrintPlat => PrintPlatEnums.美团;

        public override int PlatPort
        {
            get
            {
                // Falls back to 28613 when the platform enum value has no attribute.
                int port = 28613;
                var att = MyDescriptionAttribute.GetAttribute(this.PrintPlat);
                if (att != null)
                {
                    return att.WsPort;
                }
                return port;
            }
        }
        Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();

        object ___LOCK___ = new object();
        /// <summary>
        /// The handler is attached before ConnectServer is called, so it is in place for any
        /// message delivered once the client connects.
        /// </summary>
        public MtPrint()
        {
            socketClient = new WebSocketClient(this.PlatPort, "");
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            this.socketClient.ConnectServer();
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public override bool IsConnected => socketClient.IsConnect;

        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            DealMessageTryCatch(this.PrintPlat.ToString() + "收到通知", receivedMessage, () =>
            {
                JsonUtils.DeJson<EltaRia.Data.CainiaoCommand.BaseResponse>(receivedMessage);
                // NotifyPrint sets the response state from the notification's key, which is what
                // links this message back to the session stored by Print.
                var notifyResponse = this.NotifyPrint(new NotifyPrintRequest()
                {
                    notifyData = receivedMessage,
                    printPlat = this.PrintPlat
                });
                notifyResponse.PlatResponse = receivedMessage;
                WebSocketSession printSession;
                lock (___LOCK___)
                {
                    // TryGetValue leaves printSession null when no entry exists. A null state, for
                    // example when NotifyPrint failed to parse the message, makes TryGetValue
                    // throw ArgumentNullException.
                    this.DicPrintSession.TryGetValue(notifyResponse.state, out printSession);
                }

                // A successful preview with a file goes back to the client as a "print" reply,
                // answering the preview request itself, and then the state's entry is dropped.
                if (notifyResponse.isSuccess && !string.IsNullOrEmpty(notifyResponse.previewFile) && printSession != null)
                {
                    notifyResponse.cmd = "print";
                    if (printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(notifyResponse));
                    }
                    LogHelper.WriteLog(LogLevel.Info, $"{notifyResponse.printPlat.ToString()}-{notifyResponse.cmd}回传: {JsonUtils.ToJson(notifyResponse)}");
                    lock (___LOCK___)
                    {
                        if (this.DicPrintSession.ContainsKey(notifyResponse.state))
                        {
                            this.DicPrintSession.Remove(notifyResponse.state);
                        }
                    }
                }
                else
                {
                    // When item results exist, a copy is sent first with 打印完成 mapped to 渲染中, both
                    // overall and per item. For example, seq 1 completed and seq 2 failed gives a
                    // copy with 渲染中 overall, seq 1 渲染中 and seq 2 打印失败; the real notification
                    // follows.
                    if (notifyResponse.isSuccess && notifyResponse.logisticsResults != null && notifyResponse.logisticsResults.Count > 0)
                    {
                        var renderResponse = new NotifyPrintResponse()
                        {
                            printPlat = notifyResponse.printPlat,
                            isSuccess = notifyResponse.isSuccess,
                            cmd = notifyResponse.cmd,
                            message = notifyResponse.message,
                            state = notifyResponse.state,
                            status = notifyResponse.status == PrintResultStatus.打印完成 ? PrintResultStatus.渲染中 : notifyResponse.status,
                            logisticsResults = notifyResponse.logisticsResults.Select(p => new NotifyPrintResponse.LogiticsResult()
                            {
                                isSuccess = p.isSuccess,
                                logisticsNo = p.logisticsNo,
                                message = p.message,
                                seq = p.seq,
                                status = p.status == PrintStatus.打印完成 ? PrintStatus.渲染中 : p.status
                            }).ToList(),
                            PlatResponse = receivedMessage
                        };
                        if (printSession != null && printSession.Connected)
                        {
                            printSession.Send(JsonUtils.ToJson(renderResponse));
                        }
                        LogHelper.WriteLog(LogLevel.Info, $"{this.PrintPlat.ToString()}-{notifyResponse.cmd}回传: {JsonUtils.ToJson(renderResponse)}");
                    }

                    // The real notification is sent whether it succeeded or not. Removing the
                    // entry afterwards means any later notification for the same state finds no
                    // session.
                    if (printSession != null && printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(notifyResponse));
                    }
                    LogHelper.WriteLog(LogLevel.Info, $"{this.PrintPlat.ToString()}-{notifyResponse.cmd}回传: {JsonUtils.ToJson(notifyResponse)}");
                    lock (___LOCK___)
                    {
                        if (this.DicPrintSession.ContainsKey(notifyResponse.state))
                        {
                            this.DicPrintSession.Remove(notifyResponse.state);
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
        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            PrintResponse response = new PrintResponse()
            {
                cmd = "print",
                state = request.state,
                printPlat = this.PrintPlat,
            };
            DoTryCatch(request, "打印", () =>
            {
                // orderType is "PRE_View:multi" for preview and "PRINT" otherwise. Only the first
                // logistics entry's printDataJson is used, and it is parsed so it is embedded as
                // JSON rather than as a string. An empty logistics list throws here and ends in
                // the error lambda.
                var printParam = new Dictionary<string, object>()
                {
                    { "orderType",request.task.preview ?"PRE_View:multi" :"PRINT" },
                    { "version","1" },//文档 / 教程 / 物流云打印(cainiao-print) / 教程 / 对接教程 _ 菜鸟
                    { "key",request.state },//文档 / 教程 / 物流云打印(cainiao-print) / 教程 / 对接教程 _ 菜鸟
                    { "parameters",JsonUtils.DeJson<object>(request.task.logistics[0].printDataJson)}
                };
                // The session is registered before the send, so a notification that arrives right
                // after sending can still find it.
                lock (___LOCK___)
                {
                    if (!this.DicPrintSession.ContainsKey(request.state))
                    {
                        this.DicPrintSession.Add(request.state, session);
                    }
                    else
                    {
                        this.DicPrintSession[request.state] = session;
                    }
                }
                string json = JsonUtils.ToJson(printParam);
                LogHelper.WriteLog(LogLevel.Info, $"{request.printPlat.ToString()}: 请求: {json}");
                // Only the exact string "SUCCESS" counts as sent; any other reply is treated as a
                // failure below.
                string res = socketClient.SendMessage(json, 5000, false);
                if (res != "SUCCESS")
                {
                    //未发出的任务不会有通知
                    lock (___LOCK___)
                    {
                        this.DicPrintSession.Remove(request.state);
                    }
                }
                // Any reply other than "SUCCESS" becomes the message, and the code is set to
                // "connect_faild".
                response.message = res;
                response.isSuccess = res == "SUCCESS" ? true : false;
                response.code = res == "SUCCESS" ? "" : "connect_faild";
                // Records only whether the command was sent; the printed outcome is recorded later
                // by NotifyPrint.
                this.AddMemeryPrintResult(response);
            }, ex =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 获取打印结果
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // Always throws, with the platform name in the message.
            throw new Exception(string.Format("平台{0}暂不支持获取打印结果", request.printPlat.ToString()));
        }


        #region 普通通知
        /// <summary>
        /// 通知打印结果
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            // Builds the reply that the receive handler routes; state stays unset if parsing
            // fails.
            NotifyPrintResponse response = new NotifyPrintResponse()
            {
                cmd = "notifyPrintResult",
                printPlat = this.PrintPlat,
                logisticsResults = new List<NotifyPrintResponse.LogiticsResult>()
            };
            ServiceUtils.DoTryCatch("菜鸟获取打印结果", () =>
            {

                //解析数据
                var notifyParam = JsonUtils.DeJson<EltaRia.Data.JdCommand.PrintResponse>(request.notifyData);

                if (notifyParam == null)
                {

                    response.isSuccess = false;
                    response.message = "数据异常！";
                    return;
                }
                // total is "N" or "N-M", and the count comes from the part before the dash. For
                // example, "3-1" gives entries with seq 1, 2 and 3, each 打印完成 unless errors has a
                // matching seq. A non-numeric part makes Convert throw, which ends in the error
                // lambda.
                if (notifyParam.detailinfo != null && !string.IsNullOrEmpty(notifyParam.detailinfo.total))
                {
                    var total = Convert.ToInt32(notifyParam.detailinfo.total.Split('-')[0]);
                    var seq = Convert.ToInt32(notifyParam.detailinfo.total.Split('-').Length > 1 ? notifyParam.detailinfo.total.Split('-')[1] : notifyParam.detailinfo.total.Split('-')[0]);

                    for (int i = 1; i <= total; i++)
                    {
                        var p = new NotifyPrintResponse.LogiticsResult()
                        {
                            seq = i,
                            status = PrintStatus.打印完成,
                            isSuccess = true
                        };
                        if (notifyParam.detailinfo.errors != null && notifyParam.detailinfo.errors.Count > 0)
                        {
                            // Only the first error with a matching seq is used, and its msg
                            // becomes the item message.
                            var err = notifyParam.detailinfo.errors.FirstOrDefault(t => t.seq == i);
                            if (err != null)
                            {
                                p.status = PrintStatus.打印失败;
                                p.isSuccess = false;
                                p.message = err.msg;
                            }
                        }
                        response.logisticsResults.Add(p);
                    }
                }

                // Overall status is 打印完成 only when status equals "500". isSuccess also requires
                // success not to be "false", so a null success still counts.
                response.status = notifyParam.status == "500" ? PrintResultStatus.打印完成 : PrintResultStatus.打印失败;
                response.state = notifyParam.key;
                // Preview fields are null when detailinfo is null; previewFile is what selects the
                // preview branch in the receive handler.
                response.previewURL = notifyParam.detailinfo?.imgurl;
                response.previewFile = notifyParam.detailinfo?.imgpath;
                response.previewData = notifyParam.detailinfo?.imgdata;
                response.isSuccess = notifyParam.success != "false" && notifyParam.status == "500" ? true : false;

                // Two records are written for the same key: a PrintResponse holding only state and
                // success, then the full notification response.
                this.AddMemeryPrintResult(new PrintResponse()
                {
                    state = notifyParam.key,
                    isSuccess = notifyParam.success != "false" && notifyParam.status == "500" ? true : false
                });
                this.AddMemeryPrintResult(response);
            }, ex =>
            {
                // The exception text is returned in place of the parsed result, and isSuccess is
                // false.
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
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Always returns a failure, echoing the request's cmd, and leaves DicPrintSession
            // untouched.
            return new SetPrinterConfigResponse()
            {
                cmd = request.cmd,
                printPlat = request.printPlat,
                state = request.state,
                message = string.Format("平台{0}暂不支持设置打印机配置", request.printPlat.ToString()),
                isSuccess = false
            };
        }
        #endregion


        /// <summary>
        /// 查询连接状态
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public bool IsConnect(int timeOut)
        {
            // Delegates the check and its timeout to the socket client.
            return this.socketClient.IsConnected(timeOut);
        }

        /// <summary>
        /// Disposes the socket client, after which Print and IsConnect rely on a disposed client.
        /// </summary>
        public void Dispose()
        {
            this.socketClient.Dispose();
        }
    }

}
