/*
 * Bridges print requests from local WebSocket sessions to the 唯品会 print service, which is reached
 * through a WebSocketClient, and sends that service's later replies back to the session that
 * asked. Print and SetPrinterConfig serialize a command and store the calling session under the
 * request's state, which is sent as requestID. Their immediate response only reports whether the
 * send returned "SUCCESS". Replies arrive in SocketClient_dealReceivedMessage. Print results go
 * through NotifyPrint and setPrinter replies become a SetPrinterConfigResponse; the handler then
 * finds the stored session by state and forwards the result. Two locks guard the shared
 * dictionaries: one for sessions and one for the logistics numbers that NotifyPrint uses to fill
 * gaps in a reply.
 */
using EltaRia.Core;
using EltaRia.Data;
using WphCommand = EltaRia.Data.WphCommand;
using Newtonsoft.Json.Linq;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EltaRia.Interface
{
    /// <summary>
    /// 唯品会-服务模式管理类
    /// </summary>
    public class WphPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Created and connected in the constructor; every outgoing command and every incoming
        /// notification passes through this client.
        /// </summary>
        private WebSocketClient socketClient;

        //平台
        public override PrintPlatEnums PrintPlat => PrintPlatEnums.唯品会;

        /// <summary>
        /// Port the client connects to: the WsPort from the 唯品会 description attribute when one is
        /// found, otherwise 12233.
        /// </summary>
        public override int PlatPort
        {
            get
            {
                int port = 12233;
                MyDescriptionAttribute desDescription = MyDescriptionAttribute.GetAttribute(PrintPlatEnums.唯品会);
                if (desDescription != null)
                    return desDescription.WsPort;
                return port;
            }
        }

        /// <summary>
        /// 存储调用通知是的连接WebSocketSession
        /// </summary>
        private Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();

        /// <summary>
        /// 锁对象
        /// </summary>
        private object ___LOCK___ = new object();

        /// <summary>
        /// 任务物流单号锁
        /// </summary>
        private object ___LOCKLogistics___ = new object();

        /// <summary>
        /// Logistics numbers for each request state, kept in the order they were sent in the task.
        /// When a reply leaves printId empty, NotifyPrint uses the reply detail's position to pick
        /// a number from this list.
        /// </summary>
        private Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();

        /// <summary>
        /// The message handler is attached before ConnectServer is called, so messages received
        /// once connected reach this class.
        /// </summary>
        public WphPrint()
        {
            socketClient = new WebSocketClient(this.PlatPort, "");
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            socketClient.ConnectServer();
        }

        /// <summary>
        /// Reads the client's stored connection flag; IsConnect below asks the client to check
        /// within a timeout instead.
        /// </summary>
        public override bool IsConnected
        {
            get { return socketClient.IsConnect; }

        }

        /// <summary>
        /// Dispatches on the cmd field of the raw JSON. "setPrinter" replies become a
        /// SetPrinterConfigResponse, and any other cmd, including "print", is parsed as a print
        /// result by NotifyPrint. The result is then sent to the session stored under its state, if
        /// there is one.
        /// </summary>
        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            DealMessageTryCatch(this.PrintPlat.ToString() + "收到通知", receivedMessage, () =>
            {
                // Parsed only to read cmd; each branch parses the message again into its own type.
                var queryInfo = JsonUtils.DeJson<WphCommand.BaseResponse>(receivedMessage);
                BaseResponse resposne = null;
                if (queryInfo.cmd == "print")
                {

                    resposne = NotifyPrint(new NotifyPrintRequest()
                    {
                        notifyData = receivedMessage,
                        printPlat = this.PrintPlat
                    });
                    resposne.PlatResponse = receivedMessage;

                    //添加打印记录
                    AddMemeryPrintResult(new PrintResponse()
                    {
                        state = resposne.state,
                        isSuccess = resposne.isSuccess
                    });

                    // A successful reply that carries a previewURL is a preview result, so its cmd
                    // is changed to the print command before it is forwarded.
                    if (resposne.isSuccess && !string.IsNullOrEmpty(((NotifyPrintResponse)resposne).previewURL))//判断是否是预览
                    {
                        resposne.cmd = PrintConst.PrintCmd.print;
                    }
                }
                else if (queryInfo.cmd == "setPrinter")
                {
                    var setPrinterData = JsonUtils.DeJson<WphCommand.SetPrinterResponse>(receivedMessage);
                    // requestID becomes state so the reply matches the session stored by
                    // SetPrinterConfig; only code "200" counts as success.
                    resposne = new SetPrinterConfigResponse()
                    {
                        printPlat = this.PrintPlat,
                        cmd = CommonConst.WebSocketCmd.setPrinterConfig,
                        state = setPrinterData.requestID,
                        message = setPrinterData.msg,
                        isSuccess = setPrinterData.code != "200" ? false : true,
                        PlatResponse = receivedMessage
                    };
                }
                else
                {
                    // Handled the same way as the "print" branch, so an unrecognised cmd is still
                    // treated as a print result notification.
                    resposne = NotifyPrint(new NotifyPrintRequest()
                    {
                        notifyData = receivedMessage,
                        printPlat = this.PrintPlat
                    });
                    resposne.PlatResponse = receivedMessage;

                    //添加打印记录
                    AddMemeryPrintResult(new PrintResponse()
                    {

                        state = resposne.state,
                        isSuccess = resposne.isSuccess
                    });
                    if (resposne.isSuccess && !string.IsNullOrEmpty(((NotifyPrintResponse)resposne).previewURL))//判断是否是预览
                    {
                        resposne.cmd = PrintConst.PrintCmd.print;
                    }
                }

                WebSocketSession printSession;
                // Read under the same lock that Print and SetPrinterConfig use when they store
                // sessions.
                lock (___LOCK___)
                {
                    DicPrintSession.TryGetValue(resposne.state, out printSession);
                }
                // Without a stored session for this state, nothing is sent or logged here; the
                // result has already been recorded above.
                if (printSession != null)
                {
                    //打印结果通知时先回传渲染中状态
                    if (resposne.cmd == "notifyPrintResult" && resposne.isSuccess
                        && ((NotifyPrintResponse)resposne).logisticsResults != null && ((NotifyPrintResponse)resposne).logisticsResults.Count > 0)
                    {
                        // For a successful result that has logistics entries, this copy is sent
                        // first, with 打印完成 turned into 渲染中 on the result and on each entry. The
                        // unchanged response follows below, so the caller sees rendering before
                        // completion. The cmd test is evaluated before the casts to
                        // NotifyPrintResponse.
                        NotifyPrintResponse comResponse = new NotifyPrintResponse()
                        {
                            printPlat = this.PrintPlat,
                            isSuccess = resposne.isSuccess,
                            cmd = resposne.cmd,
                            message = resposne.message,
                            state = resposne.state,
                            status = ((NotifyPrintResponse)resposne).status == PrintResultStatus.打印完成 ? PrintResultStatus.渲染中 : ((NotifyPrintResponse)resposne).status,//如果成功返回为打印完成需更改为渲染中
                            logisticsResults = ((NotifyPrintResponse)resposne).logisticsResults.Select(p =>
                                 new NotifyPrintResponse.LogiticsResult()
                                 {
                                     isSuccess = p.isSuccess,
                                     logisticsNo = p.logisticsNo,
                                     message = p.message,
                                     seq = p.seq,
                                     status = p.status == PrintStatus.打印完成 ? PrintStatus.渲染中 : p.status//如果成功返回为打印完成需更改为渲染中
                                 }).ToList(),
                            PlatResponse = receivedMessage
                        };

                        // The rendering copy and the original response are both recorded, in the
                        // order they are sent.
                        AddMemeryPrintResult(comResponse);
                        // A closed session skips the send, but the log line is still written.
                        if (printSession.Connected)
                        {
                            printSession.Send(JsonUtils.ToJson(comResponse));
                        }
                        LogHelper.WriteLog(LogLevel.Info, this.PrintPlat.ToString() + "-" + resposne.cmd + "回传: " + JsonUtils.ToJson(comResponse));
                        AddMemeryPrintResult((NotifyPrintResponse)resposne);
                    }
                    // Sent for every response type, after the rendering copy when one was built.
                    if (printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(resposne));
                    }
                    LogHelper.WriteLog(LogLevel.Info, this.PrintPlat.ToString() + "-" + resposne.cmd + "回传: " + JsonUtils.ToJson(resposne));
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
            // state echoes the request so the caller can match this immediate reply; the print
            // outcome arrives later through the notification handler.
            var response = new PrintResponse()
            {
                cmd = CommonConst.WebSocketCmd.print,
                state = request.state
            };
            DoTryCatch(request, "打印", () =>
            {
                // Command for the platform. The request state is used as both requestID and
                // traceId, and NotifyPrint reads either one back as the state. Each printDataJson
                // is parsed into an object so it is embedded as JSON rather than as an escaped
                // string.
                Dictionary<string, object> obj = new Dictionary<string, object>()
                {
                    {
                        "cmd", PrintConst.PrintCmd.print
                    },
                    {
                        "requestID", request.state
                    },
                    {
                        "task",new Dictionary<string,object>()
                        {
                            {
                                "storeId",request.task.platAppId
                            },
                            {
                                "actionType", request.task.preview ? PrintConst.SocketPrintAction.PREVIEW : PrintConst.SocketPrintAction.PRINT
                            },
                            {
                                "printerName",request.task.printer
                            },
                            {
                                "traceId",request.state
                            },
                            {
                                "channel",request.task.channel
                            },
                            {
                                "printParamDTO",new
                                {
                                    templateUrl= request.task.templateUrl,
                                    documents = request.task.logistics.Select(p => JsonUtils.DeJson<object>(p.printDataJson))
                                }
                            }
                        }
                    }
                };

                // Only the first registration for a state is kept; a repeated state does not
                // replace the stored logistics numbers.
                if (request.task.logistics.Count > 0)
                {
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics == null)
                            dicTaskLogistics = new Dictionary<string, List<string>>();
                        if (!dicTaskLogistics.ContainsKey(request.state))
                            dicTaskLogistics.Add(request.state, request.task.logistics.Select(z => z.logisticsNo).ToList());
                    }
                }

                // The session is stored before the command is sent, so a reply that arrives right
                // after the send can already find it. A later request with the same state replaces
                // the earlier session.
                lock (___LOCK___)
                {
                    if (DicPrintSession.ContainsKey(request.state))
                        DicPrintSession[request.state] = session;
                    else
                        DicPrintSession.Add(request.state, session);
                }

                string query = JsonUtils.ToJson(obj);
                LogHelper.WriteLog(LogLevel.Info, $"{request.printPlat.ToString()}: 请求: {query}");

                //发送命令给唯品会
                string res = socketClient.SendMessage(query, 5000, false);

                // Only the literal "SUCCESS" from SendMessage counts as sent. Any other text is
                // kept as the message, and code becomes "connect_faild". This reflects only the
                // send, not the print outcome.
                response.message = res;
                response.isSuccess = res == "SUCCESS" ? true : false;
                response.code = res == "SUCCESS" ? "" : "connect_faild";

                AddMemeryPrintResult(response);
            }, (ex) =>
             {
                 // Error handler passed to DoTryCatch: it marks the response failed and stores the
                 // full exception text as the message.
                 response.isSuccess = false;
                 response.message = ex.ToString();
             });
            return response;
        }



        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // Not supported for this platform: every call throws, and results come only through
            // notifications.
            throw new Exception($"平台{request.printPlat.ToString()}暂不支持获取打印结果");
        }


        /// <summary>
        /// Turns a raw platform notification into a NotifyPrintResponse. It first parses the
        /// payload with details as a list. If that throws, the catch parses it again as
        /// PrintResponseV2, whose details is a single object. Both paths fill the same fields by
        /// the same rules and record the result.
        /// </summary>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            var response = new NotifyPrintResponse()
            {
                cmd = PrintConst.WebSocketCmd.notifyPrintResult,
                printPlat = this.PrintPlat
            };
            ServiceUtils.DoTryCatch("获取打印结果通知", () =>
            {
                try
                {
                    var queryInfo = JsonUtils.DeJson<WphCommand.PrintResponse>(request.notifyData);
                    // A null parse result returns early as a failed 打印失败 response, with no state
                    // set.
                    if (queryInfo == null)
                    {
                        response.isSuccess = false;
                        response.message = "数据异常！";
                        response.status = PrintResultStatus.打印失败;
                        return;
                    }

                    // requestID is preferred, and traceId is used when it is empty; Print sends
                    // the same value in both fields.
                    var state = string.IsNullOrEmpty(queryInfo.requestID) ? queryInfo.traceId : queryInfo.requestID;
                    List<string> logistics = new List<string>();
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics.ContainsKey(state))
                        {
                            logistics = dicTaskLogistics[state];
                        }
                    }

                    // The platform's template-missing message is replaced with guidance to
                    // reselect the store template; any other msg passes through unchanged.
                    response.message = !string.IsNullOrEmpty(queryInfo.msg)
                        && queryInfo.msg.Contains("打印模板不存在或非在用模板")
                        ? "打印模板已被修改，请在承运商档案中重新选择店铺模板。" : queryInfo.msg;
                    // Code "200" maps to 打印完成 and anything else to 打印失败.
                    response.status = queryInfo.code == "200" ? PrintResultStatus.打印完成 : PrintResultStatus.打印失败;
                    response.previewURL = queryInfo.previewURL;
                    response.state = string.IsNullOrEmpty(queryInfo.requestID) ? queryInfo.traceId : queryInfo.requestID;
                    // code "205" flags a message that mentions a duplicate (重复 or "redefined");
                    // otherwise code is empty.
                    response.code = !string.IsNullOrEmpty(queryInfo.msg)
                        && (queryInfo.msg.Contains("重复") || queryInfo.msg.Contains("redefined"))
                        ? "205" : "";
                    // zCount is the index of the detail being mapped. Example: stored numbers [A,
                    // B] and three details with empty printId give A, then B, then the empty
                    // printId, because the third index is past the list.
                    int zCount = 0;
                    // When details is null, logisticsResults stays null. A successful detail is
                    // marked 渲染中 rather than 打印完成.
                    response.logisticsResults = queryInfo.details?.Select(p =>
                    {
                        var result = new NotifyPrintResponse.LogiticsResult()
                        {
                            status = p.status == "success" ? PrintStatus.渲染中 : PrintStatus.打印失败,
                            isSuccess = p.status == "success" ? true : false,
                            logisticsNo = string.IsNullOrEmpty(p.printId) && logistics.Count > zCount ? logistics[zCount] : p.printId,
                            message = p.msg
                        };
                        zCount++;
                        return result;
                    }).ToList();
                    // Overall success follows code alone, whatever the per-detail statuses are.
                    response.isSuccess = queryInfo.code == "200" ? true : false;

                    AddMemeryPrintResult(response);
                }
                catch
                {
                    // Fallback for payloads whose details is a single object; an exception thrown
                    // here reaches the error handler given to ServiceUtils.DoTryCatch.
                    var queryInfo = JsonUtils.DeJson<WphCommand.PrintResponseV2>(request.notifyData);
                    if (queryInfo == null)
                    {
                        response.isSuccess = false;
                        response.message = "数据异常！";
                        response.status = PrintResultStatus.打印失败;
                        return;
                    }
                    var state = string.IsNullOrEmpty(queryInfo.requestID) ? queryInfo.traceId : queryInfo.requestID;
                    List<string> logistics = new List<string>();
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics.ContainsKey(state))
                        {
                            logistics = dicTaskLogistics[state];
                        }
                    }
                    response.message = !string.IsNullOrEmpty(queryInfo.msg)
                        && queryInfo.msg.Contains("打印模板不存在或非在用模板")
                        ? "打印模板已被修改，请在承运商档案中重新选择店铺模板。" : queryInfo.msg;
                    response.status = queryInfo.code == "200" ? PrintResultStatus.打印完成 : PrintResultStatus.打印失败;
                    response.previewURL = queryInfo.previewURL;
                    response.state = string.IsNullOrEmpty(queryInfo.requestID) ? queryInfo.traceId : queryInfo.requestID;
                    response.code = !string.IsNullOrEmpty(queryInfo.msg)
                        && (queryInfo.msg.Contains("重复") || queryInfo.msg.Contains("redefined"))
                        ? "205" : "";
                    // With a single detail the index stays 0, so an empty printId takes the first
                    // stored logistics number.
                    int zCount = 0;
                    response.logisticsResults = new List<NotifyPrintResponse.LogiticsResult>()
                    {
                        new NotifyPrintResponse.LogiticsResult()
                        {
                            status = queryInfo.details.status == "success" ? PrintStatus.渲染中 : PrintStatus.打印失败,
                            isSuccess = queryInfo.details.status == "success" ? true : false,
                            logisticsNo = string.IsNullOrEmpty(queryInfo.details.printId) && logistics.Count > zCount ? logistics[zCount] : queryInfo.details.printId,
                            message = queryInfo.details.msg
                        }
                    };
                    response.isSuccess = queryInfo.code == "200" ? true : false;

                    AddMemeryPrintResult(response);
                }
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
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Unlike Print, no cmd is set and nothing is recorded here; the platform's setPrinter
            // reply is sent back later by the message handler.
            var response = new SetPrinterConfigResponse()
            {
                state = request.state,
                printPlat = this.PrintPlat
            };
            DoTryCatch(request, "设置打印机配置", () =>
            {
                // requestID carries the state so the platform's reply can be matched to the
                // session stored below.
                Dictionary<string, object> obj = new Dictionary<string, object>()
                {
                    {
                        "cmd", PrintConst.PrintCmd.setPrinter
                    },
                    {
                        "requestID", request.state
                    },
                    {
                        "printer", request.printer
                    }
                };

                // Same rule as in Print: the session is stored before sending, and a later request
                // with the same state replaces the earlier session.
                lock (___LOCK___)
                {
                    if (DicPrintSession.ContainsKey(request.state))
                        DicPrintSession[request.state] = session;
                    else
                        DicPrintSession.Add(request.state, session);
                }

                string query = JsonUtils.ToJson(obj);

                //发送命令给唯品会
                string res = socketClient.SendMessage(query, 5000, false);

                //更新回执信息
                response.message = res;
                // Only the literal "SUCCESS" counts as sent; any other text gives code
                // "connect_faild".
                response.isSuccess = res == "SUCCESS" ? true : false;
                response.code = res == "SUCCESS" ? "" : "connect_faild";
            }
            , (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// Asks the client to check the connection within timeOut, while the IsConnected property
        /// returns the client's stored flag.
        /// </summary>
        public bool IsConnect(int timeOut)
        {
            return socketClient.IsConnected(timeOut);
        }
        /// <summary>
        /// Disposes the socket client when one exists.
        /// </summary>
        public void Dispose()
        {
            if (socketClient != null)
                socketClient.Dispose();
        }
    }
}
