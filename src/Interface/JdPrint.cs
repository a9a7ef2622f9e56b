/*
 * Bridges print requests from websocket sessions to a local print client that is reached through a
 * WebSocketClient, and relays that client's notifications back to whichever session asked for the
 * print. Print builds one of three JSON payloads from the task's logistics entries. It records the
 * expected waybill numbers for the request state in dicTaskLogistics and maps the state to its
 * session in DicPrintSession before sending. Incoming messages go through
 * SocketClient_dealReceivedMessage, which calls NotifyPrint to turn each notification into
 * per-page results using that recorded list. It then finds the session by the notification's key
 * and forwards the result. The request state string is the one key that ties request, session and
 * notification together.
 */
using EltaRia.Core;
using EltaRia.Data;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static EltaRia.Data.PrintRequest;

namespace EltaRia.Interface
{
    public class JdPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Created, subscribed and connected in the constructor; every send, connection check and
        /// Dispose goes through this one instance.
        /// </summary>
        private WebSocketClient socketClient = null;

        public override PrintPlatEnums PrintPlat
        {
            get
            {
                return PrintPlatEnums.京东;
            }
        }

        public override int PlatPort
        {
            get
            {
                // Fallback port, used only when the platform enum value carries no
                // MyDescriptionAttribute.
                int port = 9113;
                var myAttr = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (myAttr != null)
                {
                    port = myAttr.WsPort;
                }
                return port;
            }
        }

        /// <summary>
        /// PDF保存路径
        /// </summary>
        private string pdfSaveFolder = Path.Combine($@"{AppDomain.CurrentDomain.BaseDirectory}App_Data\");
        /// <summary>
        /// 打印状态会话
        /// </summary>
        private Dictionary<string, SuperWebSocket.WebSocketSession> DicPrintSession = new Dictionary<string, SuperWebSocket.WebSocketSession>();

        /// <summary>
        /// Guards every read and write of DicPrintSession, including the lookup in the notification
        /// handler.
        /// </summary>
        private Object ___LOCK___ = new Object();
        /// <summary>
        /// Guards every read and write of dicTaskLogistics, separately from the session lock.
        /// </summary>
        private Object ___LOCKTask___ = new Object();
        /// <summary>
        /// Maps a request state to one entry per printed page: a waybill with several contents
        /// appears once by its number, then once more per extra page with "_$" appended, so
        /// NotifyPrint can line pages up with waybills.
        /// </summary>
        private Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();
        
        public JdPrint() :base()
        {
            // The handler is attached before ConnectServer so that messages arriving right after
            // the connection opens are not missed.
            this.socketClient = new WebSocketClient(PlatPort, "");
            this.socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            this.socketClient.ConnectServer();
        }
        /// <summary>
        /// 检测客户端连接
        /// </summary>
        public override bool IsConnected
        {
            // Reads the client's flag without a timeout; IsConnect(timeOut) is the variant that
            // takes one.
            get { return this.socketClient.IsConnect; }
        }

        /// <summary>
        /// 回调消息
        /// </summary>
        /// <param name="receivedMessage"></param>
        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            DealMessageTryCatch($"{PrintPlat.ToString()}收到通知", receivedMessage, () => {
                receivedMessage.DeJson<Data.CainiaoCommand.BaseResponse>();
                var messageResponse = NotifyPrint(new NotifyPrintRequest { notifyData = receivedMessage, printPlat = PrintPlat });
                messageResponse.PlatResponse = receivedMessage;
                SuperWebSocket.WebSocketSession printSession;
                lock (___LOCK___)
                {
                    // TryGetValue leaves printSession null for an unknown or already removed
                    // state, so every send below checks it for null first.
                    DicPrintSession.TryGetValue(messageResponse.state, out printSession);
                }
                // A preview result needs success plus a local preview file; NotifyPrint only
                // reports success when the status is "500", so this branch fires only on the final
                // notification, and the session entry is dropped at once.
                if (messageResponse.isSuccess && !string.IsNullOrEmpty(messageResponse.previewFile) && printSession != null)
                {//返回打印成功
                    //兼容新协议
                    messageResponse.cmd = "print";
                    if (printSession.Connected)
                    {
                        printSession.Send(messageResponse.ToJson());
                    }
                    LogHelper.WriteLog(LogLevel.Info, $"{messageResponse.printPlat}-{messageResponse.cmd}回传: {messageResponse.ToJson()}");
                    lock (___LOCK___)
                    {
                        if (DicPrintSession.ContainsKey(messageResponse.state))
                        {
                            DicPrintSession.Remove(messageResponse.state);
                        }
                    }
                }
                else
                {
                    if (messageResponse.isSuccess && messageResponse.logisticsResults != null && messageResponse.logisticsResults.Count >0)
                    {//返回打印成功
                        // When per-waybill results exist, an extra copy is sent first in which
                        // 打印完成 is reported as 渲染中, both overall and per entry; the unchanged
                        // response follows below, so the session sees 渲染中 before 打印完成. Code "205"
                        // is set when the message contains 重复 or redefined.
                        var logisticsResults = new NotifyPrintResponse { printPlat = messageResponse.printPlat, isSuccess = messageResponse.isSuccess, cmd = messageResponse.cmd, message = messageResponse.message, state = messageResponse.state, status = messageResponse.status == PrintResultStatus.打印完成 ? PrintResultStatus.渲染中 : messageResponse.status, logisticsResults = messageResponse.logisticsResults.Select(p => { return new NotifyPrintResponse.LogiticsResult { isSuccess = p.isSuccess, logisticsNo = p.logisticsNo, message = p.message, seq = p.seq, status = p.status == PrintStatus.打印完成 ? PrintStatus.渲染中:p.status }; }).ToList(),
                            code = string.IsNullOrEmpty(messageResponse.message) ? "" : (messageResponse.message.Contains("重复")|| messageResponse.message.Contains("redefined") ? "205": ""), PlatResponse = receivedMessage
                        };
                        if (printSession != null && printSession.Connected)
                        {
                            printSession.Send(logisticsResults.ToJson());
                        }
                        LogHelper.WriteLog(LogLevel.Info, $"{PrintPlat}-{messageResponse.cmd}回传: {logisticsResults.ToJson()}");
                    }
                    if (printSession != null && printSession.Connected)
                    {
                        printSession.Send(messageResponse.ToJson());
                    }
                    LogHelper.WriteLog(LogLevel.Info, $"{PrintPlat}-{messageResponse.cmd}回传: {messageResponse.ToJson()}");
                    lock (___LOCK___)
                    {
                        //打印中的过程通知之后还有结果通知，会话保留到结果
                        if (messageResponse.status != PrintResultStatus.打印中 && DicPrintSession.ContainsKey(messageResponse.state))
                        {
                            DicPrintSession.Remove(messageResponse.state);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns only the immediate send outcome; the real print result reaches the session later
        /// through the notification handler. Any exception sets isSuccess to false and puts the
        /// exception text in message.
        /// </summary>
        public PrintResponse Print(SuperWebSocket.WebSocketSession session, PrintRequest request)
        {
            var response = new PrintResponse
            {
                cmd = "print",
                state = request.state,
                printPlat = PrintPlat
            };
            DoTryCatch(request, "打印", () => {
                Dictionary<string, Object> printJd = new Dictionary<string, Object>();

                // The first entry's JSON picks the format: contents present selects the version 2
                // payload. An empty logistics list throws here.
                var logisticsInfo = request.task.logistics[0].printDataJson.DeJson<PrintInfo>();
                List<string> logisticsNos = new List<string>();
                if (logisticsInfo.contents != null && logisticsInfo.contents.Count>0)
                {
                    var contents = new List<PrintInfo.PrintInfoV2>();
                    foreach (var logisticsItem in request.task.logistics)
                    {
                        var itemInfo = logisticsItem.printDataJson.DeJson<PrintInfo>();
                        if (itemInfo.contents != null && itemInfo.contents.Count>0)
                        {
                            // Example: waybill A with three contents adds A, A_$, A_$, giving one
                            // list entry per page in the same order as the merged contents.
                            for (int i = 0; i < itemInfo.contents.Count; i++)
                            {
                                if (i == 0)
                                {
                                    logisticsNos.Add(logisticsItem.logisticsNo);
                                }
                                else
                                {
                                    logisticsNos.Add($"{logisticsItem.logisticsNo}_$");
                                }
                            }
                            contents.AddRange(itemInfo.contents);
                        }
                    }
                    // printName is taken from the first entry only; each entry's contents keep
                    // their own templates.
                    printJd = new Dictionary<string, Object> {
                    { "orderType", request.task.preview ? "PRE_View:multi": "PRINT"},
                    { "version", "2"},//版本为2的协议，支持多张面单内容同时打印
                    { "key", request.state },
                    { "parameters", new PrintInfo {
                            printName =  logisticsInfo.printName,
                            contents = contents
                    } },
                };
                }
                else if(request.task.logistics.Count > 1)
                {
                    // Version 1 with several entries: printData and customData from all entries
                    // are concatenated, while templates, addData and offsets come from the first
                    // entry alone.
                    PrintInfo printJson = request.task.logistics[0].printDataJson.DeJson<PrintInfo>();
                    List<string> printData = new List<string>();
                    List<object> customData = new List<object>();
                    foreach (var logisticsItem in request.task.logistics)
                    {
                        var itemInfo = logisticsItem.printDataJson.DeJson<PrintInfo>();
                        if (itemInfo.printData != null && itemInfo.printData.Count >0)
                        {
                            printData.AddRange(itemInfo.printData);
                            customData.AddRange(itemInfo.customData);
                        }
                        // Each waybill number is added once, even when its entry has no printData,
                        // so the list length can differ from the page count reported back;
                        // NotifyPrint then leaves the numbers blank.
                        logisticsNos.Add(logisticsItem.logisticsNo);
                    }
                    printJd = new Dictionary<string, Object> {
                    { "orderType", request.task.preview ? "PRE_View:multi": "PRINT"},
                    { "version", "1"},
                    { "key", request.state },
                    { "parameters", new PrintInfo {
                            customData = customData,
                            printData = printData,
                            customTempUrl = printJson.customTempUrl,
                            tempUrl = printJson.tempUrl,
                            addData = printJson.addData,
                            offsetLeft = printJson.offsetLeft,
                            offsetTop = printJson.offsetTop
                    } },
                };
                }
                else
                {
                    logisticsNos.Add(request.task.logistics[0].logisticsNo);
                    // A single entry is passed through as its parsed JSON object, unchanged.
                    printJd = new Dictionary<string, Object> {
                    { "orderType", request.task.preview ? "PRE_View:multi": "PRINT"},
                    { "version", "1"},
                    { "key", request.state },
                    { "parameters",request.task.logistics[0].printDataJson.DeJson<object>() },
                };
                }

                if (request.task.logistics.Count > 0)
                {
                    lock (___LOCKTask___)
                    {
                        if (dicTaskLogistics == null)
                        {
                            dicTaskLogistics = new Dictionary<string, List<string>>();
                        }
                        // A repeated state keeps the list from its first request; a later request
                        // with the same state but different waybills does not replace it.
                        if (!dicTaskLogistics.ContainsKey(request.state))
                        {
                            dicTaskLogistics.Add(request.state, logisticsNos);
                        }
                    }
                }
                // The latest session for a state replaces any earlier one, so only that session
                // receives the notifications.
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
                string printJdJson = printJd.ToJson() ;
                LogHelper.WriteLog(LogLevel.Info, request.printPlat.ToString() + ": 请求: " + printJdJson);
                var result = socketClient.SendMessage(printJdJson, 5000, false);
                // Only the exact string "SUCCESS" counts as sent; on any other result the session
                // mapping is removed, while the waybill list stays in dicTaskLogistics.
                if (result != "SUCCESS")
                {
                    //未发出的任务不会有通知
                    lock (___LOCK___)
                    {
                        DicPrintSession.Remove(request.state);
                    }
                }
                response.message = result;
                response.isSuccess = result == "SUCCESS" ? true : false;
                response.code = result == "SUCCESS" ? "" : "connect_faild";
                AddMemeryPrintResult(response);
            }, (ex) => {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;

        }

        /// <summary>
        /// Always throws, so callers must handle the exception; this differs from SetPrinterConfig,
        /// which returns a failed response instead.
        /// </summary>
        public GetPrintResponse GetPrintResult(SuperWebSocket.WebSocketSession session, GetPrintRequest request)
        {
            throw new Exception($"平台{request.printPlat.ToString()}暂不支持获取打印结果");
        }

        /// <summary>
        /// Parses one notification and builds per-page results plus the overall status. On an
        /// exception, isSuccess is false and message holds the exception text.
        /// </summary>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            NotifyPrintResponse response = new NotifyPrintResponse
            {
                cmd = "notifyPrintResult",
                printPlat = PrintPlat,
                logisticsResults = new List<NotifyPrintResponse.LogiticsResult> { }
            };
            ServiceUtils.DoTryCatch(@"菜鸟获取打印结果", () => {
                var jdNotifyObj = request.notifyData.DeJson<Data.JdCommand.PrintResponse>();
                if (jdNotifyObj == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                    return;
                }
                List<string> logisticsNos = new List<string>();
                lock (___LOCKTask___)
                {
                    // An unknown key leaves the list empty, so every result gets a blank waybill
                    // number.
                    if (dicTaskLogistics.ContainsKey(jdNotifyObj.key))
                    {
                        logisticsNos = dicTaskLogistics[jdNotifyObj.key];
                    }
                }

                if (jdNotifyObj.detailinfo !=null && !string.IsNullOrEmpty(jdNotifyObj.detailinfo.total))
                {
                    // total is either "N-M" or "N": "3-2" gives total 3 and success 2, and "4"
                    // gives 4 for both. An unparsable total becomes 0, and then no per-page
                    // results are built.
                    var countArry = jdNotifyObj.detailinfo.total.Split('-');
                    Int32.TryParse(countArry[0], out int total);
                    Int32.TryParse( countArry.Length > 1? countArry[1]:countArry[0], out int success);

                    for (int i = 1; i <= total; i++)
                    {
                        string logisticsNo = string.Empty;
                        // Numbers are mapped only when the page count equals the list length.
                        // Example: list [A, A_$, B] with total 3 gives seq 1 as A, skips seq 2,
                        // and gives seq 3 as B; with total 2, both pages get a blank number.
                        if (total == logisticsNos.Count) {
                            logisticsNo = logisticsNos[i-1];
                            if (!string.IsNullOrEmpty(logisticsNo) && logisticsNo.EndsWith("_$"))
                            {
                                continue;
                            }
                        }
                        // Only the exact string "false" marks failure; any other value, including
                        // null, starts the page as 打印中.
                        NotifyPrintResponse.LogiticsResult logiticsResult = new NotifyPrintResponse.LogiticsResult { seq = i, message = jdNotifyObj.message, logisticsNo = logisticsNo, status = jdNotifyObj.success == "false" ? PrintStatus.打印失败 : PrintStatus.打印中, isSuccess = jdNotifyObj.success == "false" ? false : true };
                        //查询非成功订单
                        if (jdNotifyObj.detailinfo.errors !=null && jdNotifyObj.detailinfo.errors.Count > 0)
                        {
                            // Errors are matched by seq against the 1-based page position i, not
                            // by waybill number.
                            var errorLogistics = jdNotifyObj.detailinfo.errors.FirstOrDefault(t => t.seq == i);
                            if (errorLogistics != null)
                            {
                                logiticsResult.status = PrintStatus.打印失败;
                                logiticsResult.isSuccess = false;
                                logiticsResult.message = errorLogistics.msg;
                            }
                        }
                        response.logisticsResults.Add(logiticsResult);
                    }
                }
                // Only status "500" counts as finished. isSuccess needs both "500" and success not
                // equal to "false", so progress notifications always report isSuccess false.
                response.status = jdNotifyObj.status == "500" ? PrintResultStatus.打印完成 : PrintResultStatus.打印中;
                response.state = jdNotifyObj.key;
                response.previewURL = jdNotifyObj.detailinfo?.imgurl;
                response.previewFile = jdNotifyObj.detailinfo?.imgpath;
                response.previewData = jdNotifyObj.detailinfo?.imgdata;
                response.message = jdNotifyObj.message;
                response.isSuccess = jdNotifyObj.success == "false" || jdNotifyObj.status != "500" ? false : true;
                response.code = string.IsNullOrEmpty(jdNotifyObj.message) ? "" : (jdNotifyObj.message.Contains("重复") || jdNotifyObj.message.Contains("redefined") ? "205" : "");
                // When the client returns only a local path, the file is copied under the save
                // folder and served through a local preview URL. Example: a path ending in .PNG is
                // not .pdf after lowercasing, so it goes to the img folder under a GUID name that
                // keeps the .PNG extension.
                if (string.IsNullOrEmpty(jdNotifyObj.detailinfo?.imgurl) && !string.IsNullOrEmpty(jdNotifyObj.detailinfo?.imgpath))
                {
                    var saveType = "pdf";
                    if (Path.GetExtension(jdNotifyObj.detailinfo?.imgpath).ToLower() != ".pdf")
                    {
                        saveType = "img";
                    }
                    var fileName = Guid.NewGuid().ToString().Replace("-", "");
                    //文件拷贝
                    var fileCopyName = Path.Combine(new string[] { $"{pdfSaveFolder}{saveType}\\{fileName}{ System.IO.Path.GetExtension(jdNotifyObj.detailinfo?.imgpath)}" });
                    // CreateDirectory also creates any missing parent folders.
                    if (Directory.Exists(Path.Combine(new string[] { $"{pdfSaveFolder}{saveType}\\" })) == false)//如果不存在就创建file文件夹
                    {
                        Directory.CreateDirectory(Path.Combine(new string[] { $"{pdfSaveFolder}{saveType}\\" }));
                    }
                    System.IO.File.Copy(jdNotifyObj.detailinfo?.imgpath, fileCopyName);
                    response.previewURL = "http://127.0.0.1:8100/" + fileName + Path.GetExtension(jdNotifyObj.detailinfo?.imgpath);
                }
                // Two results are recorded under the same state: a minimal one with only the
                // success flag, then the full response.
                AddMemeryPrintResult(new PrintResponse { state = jdNotifyObj.key, isSuccess = jdNotifyObj.success == "false" || jdNotifyObj.status != "500" ? false : true });
                AddMemeryPrintResult(response);
            }, (ex) => {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// Unsupported on this platform; a failed response is returned instead of throwing.
        /// </summary>
        public SetPrinterConfigResponse SetPrinterConfig(SuperWebSocket.WebSocketSession session, SetPrinterConfigRequest request)
        {
            return new SetPrinterConfigResponse
            {
                cmd = request.cmd,
                printPlat = request.printPlat,
                state = request.state,
                message = $"平台{request.printPlat.ToString()}暂不支持设置打印机配置",
                isSuccess = false
            };
        }

        public bool IsConnect(int timeOut)
        {
            return socketClient.IsConnected(timeOut);
        }

        /// <summary>
        /// Disposes only the socket client; the session and task dictionaries are left as they are.
        /// </summary>
        public void Dispose()
        {
            socketClient.Dispose();
        }
    }
    /// <summary>
    /// Serves both as the parse target for each entry's printDataJson and as the parameters object
    /// that Print sends. The version 2 payload uses printName and contents, while version 1 uses
    /// the flat template, data and offset fields.
    /// </summary>
    public class PrintInfo
    {
        /// <summary>
        /// 模板尺寸名称
        /// </summary>
        public string printName { get; set; }
        /// <summary>
        /// 多任务打印文档
        /// </summary>
        public List<PrintInfoV2> contents { get; set; }
        /// <summary>
        /// 设置打印机内容与顶部边距的距离
        /// </summary>
        public int offsetTop { get; set; }
        /// <summary>
        /// 设置打印机内容与左边边距的距离
        /// </summary>
        public int offsetLeft { get; set; }
        /// <summary>
        /// 系统模板地址
        /// </summary>
        public string tempUrl { get; set; }
        /// <summary>
        /// 自定义模板标签地址
        /// </summary>
        public string customTempUrl { get; set; }
        /// <summary>
        /// 多个面单打印数据
        /// </summary>
        public List<string> printData { get; set; }
        /// <summary>
        /// 多个自定义标签打印数据
        /// </summary>
        public List<object> customData { get; set; }
        /// <summary>
        /// 自定义打印参数
        /// </summary>
        public object addData { get; set; }


        /// <summary>
        /// 多任务打印文档
        /// </summary>
        public class PrintInfoV2
        {
            /// <summary>
            /// 系统模板地址
            /// </summary>
            public string tempUrl { get; set; }
            /// <summary>
            /// 自定义模板标签地址
            /// </summary>
            public string customTempUrl { get; set; }
            /// <summary>
            /// 多个面单打印数据
            /// </summary>
            public string printData { get; set; }
            /// <summary>
            /// 多个自定义标签打印数据
            /// </summary>
            public object customData { get; set; }
            /// <summary>
            /// 自定义打印参数
            /// </summary>
            public object addData { get; set; }
            /// <summary>
            /// 必选，所有可选值：JSON/XML 依据哪种数据进行渲染
            /// </summary>
            public string dataType { get; set; }
        }
    }
}
