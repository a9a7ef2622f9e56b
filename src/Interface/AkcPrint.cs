/*
 * Sends print jobs to a local platform app over a WebSocket client that the constructor connects
 * on PlatPort. Print validates the request and acknowledges it at once. A background task then
 * sends each waybill's printDataJson and polls a shared map, which the receive handler fills, for
 * that waybill's reply. The outcomes go to the requesting session as notifyPrintResult messages
 * and are also recorded in the base class's status store, which JudgePrintComplete reads. The
 * other operations, getting a result and setting printer config, are declined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EltaRia.Core;
using EltaRia.Data;
using SuperWebSocket;

namespace EltaRia.Interface
{
    /// <summary>
    /// 爱库存类
    /// </summary>
    public class AkcPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Connection to the platform app: the constructor creates and connects it, replies arrive
        /// through SocketClient_dealReceivedMessage, and Dispose releases it.
        /// </summary>
        WebSocketClient socketClient;

        /// <summary>
        /// 打印平台
        /// </summary>
        public override PrintPlatEnums PrintPlat
        {
            get
            {
                return PrintPlatEnums.爱库存;
            }
        }

        /// <summary>
        /// ws端口号
        /// </summary>
        public override int PlatPort
        {
            get
            {
                // Used only when PrintPlat carries no description attribute; otherwise the
                // attribute's WsPort is returned.
                int port = 2750;
                var plat = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (plat != null)
                {
                    return plat.WsPort;
                }
                return port;
            }
        }


        Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();

        object ___LOCK___ = new object();


        object ___LOCKRESULT___ = new object();

        /// <summary>
        /// Pending platform replies keyed by waybill number. The receive handler adds them and the
        /// Print pollers take and remove them, both under ___LOCKRESULT___.
        /// </summary>
        Dictionary<string, EltaRia.Data.AkcCommand.AkcResponse> DicRequestLogisticNo = new Dictionary<string, EltaRia.Data.AkcCommand.AkcResponse>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public AkcPrint() : base()
        {
            // The handler is attached before ConnectServer is called, so it is already in place
            // once the connection exists.
            socketClient = new WebSocketClient(PlatPort, "");
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            socketClient.ConnectServer();
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return socketClient.IsConnect;
            }
        }

        /// <summary>
        /// 收到通知
        /// </summary>
        /// <param name="receivedMessage"></param>
        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            DealMessageTryCatch($"{PrintPlat.ToString()}收到通知", receivedMessage, () =>
            {
                // Only replies with a pushBackMessage and a non-empty logisticsNo are kept;
                // anything else is logged by DealMessageTryCatch and dropped.
                var result = JsonUtils.DeJson<EltaRia.Data.AkcCommand.AkcResponse>(receivedMessage);
                if (result != null && result.pushBackMessage != null && !string.IsNullOrEmpty(result.pushBackMessage.logisticsNo))
                {
                    lock (___LOCKRESULT___)
                    {
                        // Dictionary.Add throws if a reply for the same waybill is still waiting;
                        // DealMessageTryCatch catches and logs that, and the earlier entry stays
                        // in place.
                        DicRequestLogisticNo.Add(result.pushBackMessage.logisticsNo, result);
                    }
                }
            });
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="session"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            // The reply echoes request.state so the caller can match it with the later
            // notifyPrintResult messages, which carry the same state.
            var response = new PrintResponse()
            {
                cmd = "print",
                state = request.state,
                printPlat = PrintPlat
            };

            DoTryCatch(request, "打印", () =>
            {
                // A single waybill without print data rejects the whole request before anything is
                // sent; an empty logistics list passes this check.
                if (request.task.logistics.Any(z => string.IsNullOrEmpty(z.printDataJson)))
                {
                    response.message = "请求参数printDataJson不能为空";
                    response.isSuccess = false;
                    AddMemeryPrintResult(response);
                    return;
                }


                response.message = "SUCCESS";
                response.isSuccess = true;
                // Success here only means the request was accepted: the PrintResponse overload
                // records it as 渲染中, and the real outcome follows as notifyPrintResult messages.
                AddMemeryPrintResult(response);



                // Runs in the background so Print returns at once. DoTryCatch above does not see
                // exceptions thrown inside this task; the continuation below reports them.
                Task.Run(() =>
                {
                    // Waits for one waybill's reply: 600 checks with 100 ms sleeps give about 60
                    // seconds before the preset 打印超时 failure is returned. Code "00000" counts as
                    // success and any other code as failure with the platform's message; the entry
                    // is removed so each reply is consumed once.
                    Func<object, NotifyPrintResponse.LogiticsResult> fun = (_info) =>
                    {
                        var info = (PrintRequest.TaskRequest.LogisticsInfo)_info;
                        var result = new NotifyPrintResponse.LogiticsResult()
                        {
                            logisticsNo = info.logisticsNo,
                            billId = info.billId,
                            isSuccess = false,
                            message = "打印超时",
                            status = PrintStatus.打印失败,
                            tradeId = info.tradeId,
                            storageId = info.storageId,
                            printPlat = PrintPlat
                        };
                        for (int j = 0; j < 600; j++)
                        {
                            lock (___LOCKRESULT___)
                            {
                                if (DicRequestLogisticNo.ContainsKey(info.logisticsNo))
                                {
                                    var res = DicRequestLogisticNo[info.logisticsNo];
                                    result.isSuccess = (res.code == "00000");
                                    result.message = res.message;
                                    result.status = (res.code == "00000") ? PrintStatus.打印成功 : PrintStatus.打印失败;
                                    DicRequestLogisticNo.Remove(info.logisticsNo);
                                    break;
                                }
                            }

                            System.Threading.Thread.Sleep(100);
                        }
                        return result;
                    };

                    var list = new List<Task<NotifyPrintResponse.LogiticsResult>>();
                    foreach (var item in request.task.logistics)
                    {
                        LogHelper.WriteLog(LogLevel.Info, request.printPlat.ToString() + ": 请求: " + item.printDataJson);
                        lock (___LOCKRESULT___)
                        {
                            // A result that came after an earlier poller of this waybill timed out
                            // is not this print's result.
                            DicRequestLogisticNo.Remove(item.logisticsNo);
                        }
                        // The old entry is cleared before sending, so a reply to this send is kept
                        // for the poller that starts below, however fast it arrives.
                        socketClient.SendMessage(item.printDataJson, 5000, false);
                        var m = new Task<NotifyPrintResponse.LogiticsResult>(fun, item);
                        list.Add(m);
                        // Waybills are sent one after another, 200 ms apart. Each poller starts
                        // after that pause, which loses nothing because replies wait in the map.
                        System.Threading.Thread.Sleep(200);
                        m.Start();
                    }

                    // Blocks this background thread until every waybill has a reply or has timed
                    // out.
                    Task.WaitAll(list.ToArray());


                    // With an empty logistics list, All is true, so both notifications go out with
                    // no waybill results.
                    if (list.All(z => z.Result.isSuccess))
                    {
                        //通知渲染中
                        var notify = new NotifyPrintResponse()
                        {
                            printPlat = request.printPlat,
                            isSuccess = true,
                            cmd = "notifyPrintResult",
                            state = request.state,
                            status = PrintResultStatus.渲染中,
                            logisticsResults = request.task.logistics.Select(p => new NotifyPrintResponse.LogiticsResult
                            {
                                logisticsNo = p.logisticsNo,
                                billId = p.billId,
                                status = PrintStatus.渲染中,
                                isSuccess = true,
                                storageId = p.storageId,
                                tradeId = p.tradeId
                            }).ToList()
                        };
                        AddMemeryPrintResult(notify);
                        // The session may have closed during a wait of up to about 60 s per
                        // waybill; the result is still recorded in memory when it has.
                        if (session != null && session.Connected)
                        {
                            session.Send(notify.ToJson());
                        }


                        // Sent after the 渲染中 notice; the NotifyPrintResponse overload of
                        // AddMemeryPrintResult overwrites this state's status with 打印完成.
                        var notifyPrint = new NotifyPrintResponse()
                        {
                            printPlat = request.printPlat,
                            isSuccess = true,
                            cmd = "notifyPrintResult",
                            state = request.state,
                            status = PrintResultStatus.打印完成,
                            logisticsResults = list.Select(z => z.Result).ToList()
                        };
                        AddMemeryPrintResult(notifyPrint);
                        if (session != null && session.Connected)
                        {
                            session.Send(notifyPrint.ToJson());
                        }
                    }
                    else
                    {
                        // The top-level message comes from the first waybill's result; the outcome
                        // for each waybill is in logisticsResults.
                        var notifyPrint = new NotifyPrintResponse()
                        {
                            printPlat = request.printPlat,
                            isSuccess = false,
                            cmd = "notifyPrintResult",
                            message = list[0].Result.message,
                            state = request.state,
                            status = PrintResultStatus.打印失败,
                            logisticsResults = list.Select(z => z.Result).ToList()
                        };
                        AddMemeryPrintResult(notifyPrint);
                        if (session != null && session.Connected)
                        {
                            session.Send(notifyPrint.ToJson());
                        }
                    }
                }).ContinueWith(t =>
                {
                    // Runs only if the background task faulted (OnlyOnFaulted), and marks every
                    // waybill as failed because no results for single waybills are at hand there.
                    LogHelper.WriteLog(LogLevel.Error, request.printPlat.ToString() + ": 打印:" + t.Exception.ToString());
                    var notifyPrint = new NotifyPrintResponse()
                    {
                        printPlat = request.printPlat,
                        isSuccess = false,
                        cmd = "notifyPrintResult",
                        message = t.Exception.InnerException.ToString(),
                        state = request.state,
                        status = PrintResultStatus.打印失败,
                        logisticsResults = request.task.logistics.Select(p => new NotifyPrintResponse.LogiticsResult
                        {
                            logisticsNo = p.logisticsNo,
                            billId = p.billId,
                            status = PrintStatus.打印失败,
                            isSuccess = false,
                            storageId = p.storageId,
                            tradeId = p.tradeId
                        }).ToList()
                    };
                    AddMemeryPrintResult(notifyPrint);
                    if (session != null && session.Connected)
                    {
                        session.Send(notifyPrint.ToJson());
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }, (ex) =>
            {
                // Reached only for exceptions thrown before the background task starts, such as a
                // missing task or logistics list; the caller gets the exception text.
                response.isSuccess = false;
                response.message = ex.ToString();
            });

            return response;
        }

        /// <summary>
        /// 获取打印结果
        /// </summary>
        /// <param name="session"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // Always throws, so callers get no result object for this platform.
            throw new Exception($"平台{request.printPlat.ToString()}暂不支持获取打印结果");
        }


        /// <summary>
        /// 获取单据号
        /// </summary>
        /// <returns></returns>
        private string GetBillId(string json, string logisticsNo)
        {
            // Returns the logisticsNo field of the print data JSON when it is present, otherwise
            // the waybill number passed in.
            var dynamicData = JsonUtils.DeJson<Dictionary<string, object>>(json);
            if (dynamicData.ContainsKey("logisticsNo"))
            {
                return dynamicData["logisticsNo"].ToString();
            }
            return logisticsNo;
        }

        /// <summary>
        /// ie通知打印结果
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            var response = new NotifyPrintResponse()
            {
                cmd = "notifyPrintResult",
                printPlat = PrintPlat,
                logisticsResults = new List<NotifyPrintResponse.LogiticsResult>()
            };

            ServiceUtils.DoTryCatch($"菜鸟获取打印结果", () =>
            {
                // The parsed content is only checked for null; none of its fields are copied into
                // the response before it is recorded.
                var notify = JsonUtils.DeJson<EltaRia.Data.AkcCommand.AkcResponse>(request.notifyData);
                if (notify == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                    return;
                }

                AddMemeryPrintResult(response);
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 设置打印配置
        /// </summary>
        /// <param name="session"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Always reports failure, echoing the request's cmd, platform and state so the caller
            // can match the reply.
            return new SetPrinterConfigResponse
            {
                cmd = request.cmd,
                printPlat = request.printPlat,
                state = request.state,
                message = $"平台{request.printPlat.ToString()}暂不支持设置打印机配置",
                isSuccess = false
            };
        }
        /// <summary>
        /// 是否已连接
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public bool IsConnect(int timeOut)
        {
            // Delegates to the client's timed check; the IsConnected property takes no timeout.
            return socketClient.IsConnected(timeOut);
        }



        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            socketClient.Dispose();
        }
    }
}
