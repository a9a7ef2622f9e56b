/*
 * Passes print jobs between client WebSocket sessions and a local print service that it reaches
 * through a WebSocketClient on PlatPort. Print, SetPrinterConfig and GetPrintResult turn client
 * requests into JSON commands sent on socketClient. SocketClient_dealReceivedMessage turns the
 * service's replies back into responses and sends them to the session stored in DicPrintSession
 * under the request's state. A request with a "KJ" logistics entry that is not a preview is split
 * into batches of TaskLogisticsCount documents, each with a task ID of the form state$index, and
 * per-document progress for it is kept in taskMemoryRequests. With IsRunPreviewPrint the service
 * only renders each batch to a file, and this class prints that file itself on the printer saved
 * in DicPrinter. GetPrintResult polls dicGetPrintResult, which the getTaskStatus reply fills, and
 * the shared collections each have their own lock object.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.PrintHelp;
using EltaRia.PrintUtils;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using RestSharp;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using SuperSocket.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;

namespace EltaRia.Interface
{
    /// <summary>
    /// 菜鸟打印V2
    /// </summary>
    public class CaiNiaoPrintV2 : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Socket客户端
        /// </summary>
        private WebSocketClient socketClient;

        /// <summary>
        /// 打印的轨迹记录
        /// </summary>
        private Dictionary<string, SuperWebSocket.WebSocketSession> DicPrintSession = new Dictionary<string, SuperWebSocket.WebSocketSession>();

        /// <summary>
        /// 打印机信息
        /// </summary>
        private Dictionary<string, string> DicPrinter = new Dictionary<string, string>();

        /// <summary>
        /// 线程锁
        /// </summary>
        private object ___LOCK___ = new object();

        /// <summary>
        /// 当前页码
        /// </summary>
        private int m_CurrentPage = 1;

        /// <summary>
        /// 页面尺寸
        /// </summary>
        private IList<SizeF> PageSizes;

        /// <summary>
        /// 本地文件下载地址前缀
        /// </summary>
        private const string downloadUrlPrex = "http://127.0.0.1:8100/";

        /// <summary>
        /// 菜鸟--面单文件保存路径
        /// </summary>
        public readonly string saveFilePath = "/App_Data/Printer/";

        /// <summary>
        /// Platform value this class reports; PlatPort reads its description attribute to find the
        /// socket port.
        /// </summary>
        public override PrintPlatEnums PrintPlat
        {
            get { return PrintPlatEnums.菜鸟缓存打印; }
        }

        public override int PlatPort
        {
            get
            {
                // Fallback port, used only when PrintPlat carries no MyDescriptionAttribute;
                // otherwise its WsPort wins.
                int port = 13528;
                MyDescriptionAttribute myDescription = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (myDescription != null)
                {
                    port = myDescription.WsPort;
                }
                return port;
            }
        }

        /// <summary>
        /// 包裹缓存表--多个物流-按批次拆分内存打印
        /// </summary>
        private object ___LOCKTask___ = new object();
        /// <summary>
        /// One entry per batched request, keyed by the request's state, whose logistics list keeps
        /// the request's document order. A document's position in it is batch index times
        /// TaskLogisticsCount plus its position within the batch, which is how NotifyPrint and
        /// NotifyTaskMemoryStatus find it.
        /// </summary>
        private List<TaskMemoryRequest> taskMemoryRequests = new List<TaskMemoryRequest>();

        /// <summary>
        /// 包裹缓存表-物流信息-根据页数拆分批次
        /// </summary>
        private object ___LOCKLogistics___ = new object();
        /// <summary>
        /// Maps the state of an unbatched request to its logistics numbers, so the print reply can
        /// build one result per document; an entry is added only when the state is not already
        /// present.
        /// </summary>
        private Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();

        /// <summary>
        /// 查询打印结果
        /// </summary>
        private object ___LockGetPrintResult___ = new object();
        /// <summary>
        /// Filled by the getTaskStatus reply under its requestID and emptied by the polling loop in
        /// GetPrintResult, which removes each entry it takes.
        /// </summary>
        private Dictionary<string, GetPrintResponse> dicGetPrintResult = new Dictionary<string, GetPrintResponse>();

        /// <summary>
        /// PDF缓存盘符
        /// </summary>
        private string pdfSaveFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "\\App_Data\\Pdf\\");

        /// <summary>
        /// Builds the socket client on PlatPort and connects at once; the reply handler is attached
        /// before ConnectServer, so it is in place for the first message.
        /// </summary>
        public CaiNiaoPrintV2()
        {
            this.socketClient = new WebSocketClient(PlatPort, "");
            this.socketClient.dealReceivedMessage += this.SocketClient_dealReceivedMessage;
            this.socketClient.ConnectServer();
        }

        /// <summary>
        /// Reflects the socket client's connection flag; it does not itself try to reconnect.
        /// </summary>
        public override bool IsConnected
        {
            get { return this.socketClient.IsConnect; }
        }

        /// <summary>
        /// 处理收到的消息
        /// </summary>
        /// <param name="receivedMessage"></param>
        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            // Each cmd branch below either returns early or leaves a response in `response`; the
            // shared tail at the end sends it to the session stored under response.state. flag set
            // to false suppresses that send, and clearCacheFlag set to false keeps the session
            // mapping for later messages.
            DealMessageTryCatch($"{this.PrintPlat.ToString()}收到通知", receivedMessage, () =>
            {
                // Deserialized only to read cmd; each branch deserializes the same text again into
                // the type of its own command.
                Data.CainiaoCommand.BaseResponse CmdRes = JsonUtils.DeJson<Data.CainiaoCommand.BaseResponse>(receivedMessage);
                BaseResponse response = null;
                bool flag = true;
                bool clearCacheFlag = true;//默认终结这次打印
                // Progress notices go through NotifyPrint, which also updates taskMemoryRequests
                // for batched tasks; a null result ends handling without any send.
                if (CmdRes.cmd == "notifyPrintResult")
                {
                    response = this.NotifyPrint(new NotifyPrintRequest() { notifyData = receivedMessage, printPlat = PrintPlatEnums.菜鸟 });
                    if (response == null)
                    {
                        return;
                    }

                    // While the task is 渲染中 or 打印中, more notices will follow, so the session
                    // mapping must survive the removal rule in the shared tail.
                    if (((NotifyPrintResponse)response).status == PrintResultStatus.渲染中 || ((NotifyPrintResponse)response).status == PrintResultStatus.打印中)
                    {
                        clearCacheFlag = false;//打印回传渲染中还得接收后面的打印结果，这次不终结打印进程
                    }
                }
                else if (CmdRes.cmd == "print")
                {
                    Data.CainiaoCommand.PrintResponse proResponse = JsonUtils.DeJson<Data.CainiaoCommand.PrintResponse>(receivedMessage);
                    // A successful "#KJ" reply with a preview URL is a batch that was only
                    // rendered and must be printed here; every other print reply goes to the else
                    // branch further down.
                    if (proResponse.requestID.EndsWith("#KJ") && !string.IsNullOrEmpty(proResponse.previewURL) && proResponse.status == "success")
                    {
                        // No DicPrinter entry means the printer for this batch was never stored or
                        // was already taken by an earlier reply, so the batch is reported as
                        // failed instead of printed twice; state is the raw taskID here.
                        if (this.DicPrinter == null || !this.DicPrinter.ContainsKey(proResponse.requestID.Replace("#KJ", "")))
                        {
                            response = new PrintResponse() { cmd = "print", state = proResponse.taskID, previewURL = proResponse.previewURL, message = "打印失效，请重新打印", isSuccess = false };
                        }
                        else
                        {
                            response = new BaseResponse();
                            // Removing "#KJ" leaves state$index, the key Print used in DicPrinter.
                            response.state = proResponse.requestID.Replace("#KJ", "");
                            SuperWebSocket.WebSocketSession session;
                            lock (___LOCK___)
                            {
                                // Looked up with the full requestID including "#KJ", the key Print
                                // registered for the batch; with no session the reply is dropped.
                                this.DicPrintSession.TryGetValue(proResponse.requestID, out session);
                            }
                            if (session == null)
                            {
                                return;
                            }
                            string printerName = "";

                            // The printer name is taken and removed in one locked step, so a
                            // repeated reply for the same batch falls into the failure branch
                            // above instead of printing again.
                            lock (___LOCK___)
                            {
                                if (this.DicPrinter == null)
                                {
                                    this.DicPrinter = new Dictionary<string, string>();
                                }
                                if (this.DicPrinter.ContainsKey(response.state))
                                {
                                    printerName = this.DicPrinter[response.state];
                                    this.DicPrinter.Remove(response.state);
                                }
                            }

                            // Only the status values listed in the cases count as ready; any other
                            // value sends a failure carrying the printer's status description, and
                            // nothing is printed.
                            int statusInt = PrinterUtils.GetPrinterStatusInt(printerName);
                            string statusDescription = PrinterUtils.GetPrinterStatus(printerName);
                            bool printerReady = true;
                            switch (statusInt)
                            {
                                case 0:
                                case 8:
                                case 16:
                                case 32:
                                case 256:
                                case 1024:
                                case 16384:
                                case 65536:
                                    break;
                                default:
                                    printerReady = false;
                                    response.cmd = "print";
                                    response.isSuccess = false;
                                    response.message = "打印异常，当前打印机状态：" + statusDescription;
                                    session.Send(JsonUtils.ToJson(response));
                                    break;
                            }

                            if (printerReady)
                            {
                                // The rendered file is looked for under the base directory plus
                                // the FilePath of the 菜鸟 attribute plus "\output\" and the file
                                // name of previewURL; a configured FolderPath for this PrintPlat
                                // replaces that base. For example, a preview URL ending in a.pdf
                                // gives FolderPath\output\a.pdf.
                                MyDescriptionAttribute myDescription = MyDescriptionAttribute.GetAttribute(PrintPlatEnums.菜鸟);
                                if (myDescription == null || string.IsNullOrEmpty(myDescription.FilePath))
                                {
                                    return;
                                }

                                List<PrintConfig> printConfigs = MemoryPrintConfig.LoadPrintConfig();
                                string path = Path.Combine((AppDomain.CurrentDomain.BaseDirectory.TrimEnd(new char[] { '\\' }) + myDescription.FilePath) + "\\output\\" + Path.GetFileName(proResponse.previewURL));
                                int index = printConfigs.FindIndex(z => z.PrintPlat == PrintPlat);
                                if (index >= 0)
                                {
                                    path = Path.Combine(printConfigs[index].FolderPath + "\\output\\" + Path.GetFileName(proResponse.previewURL));
                                }

                                // A missing output file sends a failure with the raw taskID as
                                // state and stops before any status change.
                                if (!File.Exists(path))
                                {
                                    response = new PrintResponse() { cmd = "print", state = proResponse.taskID, previewURL = proResponse.previewURL, message = "打印失效, 菜鸟路径有误，请卸载菜鸟后重新启动", isSuccess = false };
                                    session.Send(JsonUtils.ToJson(response));
                                    return;
                                }

                                TaskMemoryRequest taskMemoryRequest = null;
                                // For state "S$2" this gives refTaskId "S"; a state with several
                                // '$', such as "A$B$2", keeps everything before the last one,
                                // "A$B".
                                string[] taskArrs = response.state.Split('$');
                                if (taskArrs != null && taskArrs.Length > 0)
                                {
                                    // The key rule is the same as in NotifyPrint: the batch ID
                                    // without its last '$' segment, the batch index.
                                    string refTaskId = string.Join("$", taskArrs.Take(taskArrs.Length - 1));
                                    lock (___LOCKTask___)
                                    {
                                        index = this.taskMemoryRequests.FindIndex(z => z.state == refTaskId);
                                        if (index >= 0)
                                        {
                                            taskMemoryRequest = this.taskMemoryRequests[index];
                                        }
                                    }
                                }
                                // The last '$' segment is the batch index, so "S$2" selects batch
                                // 2, which NotifyTaskMemoryStatus turns into a range of document
                                // positions.
                                int taskIndex = (taskArrs[taskArrs.Length - 1]).ToInt32();
                                // Sends 打印中 and then 渲染中 for the batch's documents, 100 ms apart,
                                // before printing; each call also sends a notifyPrintResult to the
                                // session. If no memory entry exists, these calls send nothing.
                                NotifyTaskMemoryStatus(taskMemoryRequest, taskIndex, PrintStatus.打印中, session);
                                System.Threading.Thread.Sleep(100);
                                NotifyTaskMemoryStatus(taskMemoryRequest, taskIndex, PrintStatus.渲染中, session);
                                try
                                {
                                    // The whole file is loaded into one image entry whose
                                    // ImageType is the upper-case extension without its dot, so
                                    // a.pdf gives "PDF"; page width and height are passed as 0.
                                    List<byte[]> images = new List<byte[]>();
                                    images.Add(GetFileByte(path));
                                    OutputImage outputImage = new OutputImage()
                                    {
                                        ImageType = Path.GetExtension(path).Replace(".", "").ToUpper(),
                                        PageHeight = 0,
                                        PageWidth = 0,
                                        Images = images
                                    };
                                    // PrintHelper is disposed as soon as the print call returns;
                                    // only after a normal return are the batch's documents marked
                                    // 打印完成.
                                    using (PrintHelper printHelper = new PrintHelper())
                                    {
                                        printHelper.Print(outputImage, printerName, true, true);
                                    }
                                    images = null;
                                    outputImage = null;
                                    NotifyTaskMemoryStatus(taskMemoryRequest, taskIndex, PrintStatus.打印完成, session);
                                }
                                catch (Exception e)
                                {
                                    // On a print error the session gets a failure with the
                                    // exception message, and the batch's documents keep the 渲染中
                                    // status set above.
                                    response.cmd = "print";
                                    response.isSuccess = false;
                                    response.message = e.Message.ToString();
                                    session.Send(JsonUtils.ToJson(response));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Covers every reply that is not a rendered "#KJ" batch: real prints,
                        // previews and failures.
                        var previewUrl = proResponse.previewURL;
                        // With more than one response, every URL of every response is downloaded
                        // and merged into one local PDF whose URL replaces previewURL; with one or
                        // no responses the reply's own previewURL is kept.
                        if (proResponse.responses != null && proResponse.responses.Count > 1)
                        {
                            List<string> lstImgUrl = new List<string> { };
                            proResponse.responses.ForEach(z =>
                            {
                                if (z.urls != null && z.urls.Count > 0)
                                {
                                    lstImgUrl.AddRange(z.urls);
                                }
                            });
                            previewUrl = DownloadAndMerge(lstImgUrl);
                        }


                        // A taskID with a '$' belongs to a batched request; "S$1" reports under
                        // "S", the state the client used.
                        string[] taskArr = proResponse.taskID.Split('$');
                        if (taskArr != null && taskArr.Length > 1)
                        {
                            var taskIndex = (taskArr[taskArr.Length - 1]).ToInt32();
                            var refTaskId = string.Join("$", taskArr.Take(taskArr.Length - 1));
                            // code "205" is set only when msg contains "重复" or "redefined";
                            // isSuccess and status both follow status == "success".
                            response = new PrintResponse()
                            {
                                cmd = "print",
                                state = refTaskId,
                                previewURL = previewUrl,
                                message = proResponse.msg,
                                code = !string.IsNullOrEmpty(proResponse.msg) && (proResponse.msg.Contains("重复") || proResponse.msg.Contains("redefined")) ? "205" : "",
                                isSuccess = proResponse.status != "success" ? false : true,
                                status = proResponse.status != "success" ? PrintResultStatus.打印失败 : PrintResultStatus.打印完成
                            };
                            // Recorded before the send, so the result is kept even when no session
                            // is found or flag suppresses the send.
                            this.AddMemeryPrintResult((PrintResponse)response);
                            // A successful reply with no preview URL is not forwarded; the client
                            // hears about the task through the later notifyPrintResult messages
                            // instead.
                            if (response.isSuccess && string.IsNullOrEmpty(previewUrl))
                            {
                                flag = false;//如果是连续打印的，这次不终结打印进程
                            }

                            SuperWebSocket.WebSocketSession batchSession;
                            lock (___LOCK___)
                            {
                                // The batch reply is routed to the session of the original state,
                                // which Print registered before splitting.
                                this.DicPrintSession.TryGetValue(response.state, out batchSession);
                            }
                            if (batchSession != null && flag)
                            {
                                if (batchSession.Connected)
                                {
                                    batchSession.Send(JsonUtils.ToJson(response));
                                }
                            }
                            // Returns before the shared tail, so a batch reply never removes a
                            // session mapping.
                            return;
                        }
                        else
                        {
                            // An unknown taskID leaves the list empty, so logisticsResults becomes
                            // an empty list rather than null; every document gets the same status
                            // and message as the whole reply.
                            List<string> lstLogi = new List<string>();
                            lock (___LOCKLogistics___)
                            {
                                if (this.dicTaskLogistics.ContainsKey(proResponse.taskID))
                                {
                                    lstLogi = this.dicTaskLogistics[proResponse.taskID];
                                }
                            }

                            response = new PrintResponse()
                            {
                                cmd = "print",
                                state = proResponse.taskID,
                                previewURL = previewUrl,
                                message = proResponse.msg,
                                code = !string.IsNullOrEmpty(proResponse.msg) && (proResponse.msg.Contains("重复") || proResponse.msg.Contains("redefined")) ? "205" : "",
                                isSuccess = proResponse.status != "success" ? false : true,
                                status = proResponse.status != "success"
                                ? PrintResultStatus.打印失败 : PrintResultStatus.打印完成,
                                logisticsResults = lstLogi != null
                                    ? lstLogi.Select(z => new PrintResponse.LogiticsResult()
                                    {
                                        isSuccess = proResponse.status == "success",
                                        message = proResponse.msg,
                                        logisticsNo = z,
                                        status = proResponse.status == "success" ? PrintStatus.打印完成 : PrintStatus.打印失败
                                    }).ToList()
                                    : null
                            };
                            this.AddMemeryPrintResult((PrintResponse)response);

                            // Same rule as for batches; after this the shared tail runs, and for a
                            // print reply it removes the mapping only when the reply failed.
                            if (response.isSuccess && string.IsNullOrEmpty(previewUrl))
                            {
                                flag = false;//如果是连续打印的，这次不终结打印进程
                            }
                        }
                    }
                }
                else if (CmdRes.cmd == "setPrinterConfig")
                {
                    // The state is the service's requestID; for the config that Print sends this
                    // is state + "_setPrinterConfig", a key Print does not register in
                    // DicPrintSession.
                    Data.CainiaoCommand.SetPrinterConfigResponse proResponse = JsonUtils.DeJson<Data.CainiaoCommand.SetPrinterConfigResponse>(receivedMessage);
                    response = new SetPrinterConfigResponse()
                    {
                        cmd = "setPrinterConfig",
                        state = proResponse.requestID,
                        message = proResponse.msg,
                        isSuccess = proResponse.status != "success" ? false : true
                    };
                }
                else if (CmdRes.cmd == "getTaskStatus")
                {
                    // Only the first printStatus entry is read; each document maps success to
                    // 打印完成, failed to 打印失败 and anything else to 无, and only failed documents get
                    // isSuccess false.
                    Data.CainiaoCommand.GetTaskStatusResponse proResponse = JsonUtils.DeJson<Data.CainiaoCommand.GetTaskStatusResponse>(receivedMessage);
                    GetPrintResponse logTaskResult = new GetPrintResponse()
                    {
                        cmd = "getPrintResult",
                        state = proResponse.requestID,
                        message = proResponse.msg,
                        isSuccess = proResponse.status != "success" ? false : true
                    };

                    if (proResponse.printStatus != null && proResponse.printStatus.Count > 0 && proResponse.printStatus[0].detailStatus != null)
                    {
                        var lst = proResponse.printStatus[0].detailStatus.Select(z => new GetPrintResponse.LogiticsResult()
                        {
                            logisticsNo = z.documentID,
                            status = z.status == "success" ? PrintStatus.打印完成 : z.status == "failed" ? PrintStatus.打印失败 : PrintStatus.无,
                            isSuccess = z.status == "failed" ? false : true,
                            message = z.msg,
                            state = proResponse.printStatus[0].taskID
                        }).ToList();
                        logTaskResult.logisticsResults = lst;
                        // All 打印完成 gives 打印成功, all 打印失败 gives 打印失败, any mix gives 打印完成; for
                        // example [打印完成, 打印失败] gives 打印完成. An empty detail list passes the first
                        // All check and gives 打印成功.
                        logTaskResult.status = lst.All(z => z.status == PrintStatus.打印完成) ? PrintResultStatus.打印成功
                            : (lst.All(z => z.status == PrintStatus.打印失败) ? PrintResultStatus.打印失败 : PrintResultStatus.打印完成);
                    }
                    else
                    {
                        // No details means the service did not know the task; the result is a
                        // failure with the message "未找到该任务".
                        logTaskResult.status = PrintResultStatus.打印失败;
                        logTaskResult.isSuccess = false;
                        logTaskResult.message = "未找到该任务";
                    }

                    // Stored or overwritten under the requestID for GetPrintResult to take; the
                    // return skips the shared tail, because the polling call, not this handler,
                    // answers the client.
                    lock (___LockGetPrintResult___)
                    {
                        if (this.dicGetPrintResult == null)
                        {
                            this.dicGetPrintResult = new Dictionary<string, GetPrintResponse>();
                        }
                        if (this.dicGetPrintResult.ContainsKey(logTaskResult.state))
                        {
                            this.dicGetPrintResult[logTaskResult.state] = logTaskResult;
                        }
                        else
                        {
                            this.dicGetPrintResult.Add(logTaskResult.state, logTaskResult);
                        }
                    }

                    return;
                }

                // Shared tail: sends the built response to the session stored under its state,
                // unless flag was cleared.
                SuperWebSocket.WebSocketSession printSession = null;
                if (response != null)
                {
                    lock (___LOCK___)
                    {
                        this.DicPrintSession.TryGetValue(response.state, out printSession);
                    }
                }
                if (printSession != null && flag)
                {
                    LogHelper.WriteLog(LogLevel.Info, this.PrintPlat.ToString() + "-" + response.cmd + "回传: " + JsonUtils.ToJson(response));
                    if (printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(response));
                    }
                    // A non-print response removes the mapping unless clearCacheFlag was cleared,
                    // and any failed response removes it. A successful print reply keeps it so
                    // later notices still reach the client; a notice with 渲染中 keeps it, while one
                    // with 打印成功 removes it.
                    if ((response.cmd != "print" && clearCacheFlag) || !response.isSuccess)
                    {
                        lock (___LOCK___)
                        {
                            if (this.DicPrintSession.ContainsKey(response.state))
                            {
                                this.DicPrintSession.Remove(response.state);
                            }
                        }
                    }
                }
                return;
            });
        }


        /// <summary>
        /// 根据任务列表，回传过程记录
        /// </summary>
        /// <param name="taskMemoryRequest"></param>
        /// <param name="taskIndex"></param>
        /// <param name="status"></param>
        /// <param name="session"></param>
        private void NotifyTaskMemoryStatus(TaskMemoryRequest taskMemoryRequest, int taskIndex, PrintStatus status, SuperWebSocket.WebSocketSession session)
        {
            // Marks the documents of batch taskIndex, positions taskIndex*N up to
            // (taskIndex+1)*N-1 with N = TaskLogisticsCount, and stops at the end of the list.
            // With N = 20, batch 2 of a 45-document request covers positions 40 to 44.
            if (taskMemoryRequest != null && taskIndex >= 0)
            {
                //多行对齐算法, 按 Print 拆分批次的 TaskLogisticsCount 计算偏移，如 20 时: 0至19为0批次, 20至39为1批次
                for (var logiticIndex = taskIndex * EltaRia.Properties.Settings.Default.TaskLogisticsCount; logiticIndex < (taskIndex + 1) * EltaRia.Properties.Settings.Default.TaskLogisticsCount; logiticIndex++)
                {
                    if (taskMemoryRequest.logistics.Count <= logiticIndex)
                    {
                        break;
                    }
                    taskMemoryRequest.logistics[logiticIndex].isComplete = true;
                    taskMemoryRequest.logistics[logiticIndex].status = status;
                    taskMemoryRequest.logistics[logiticIndex].isSuccess = true;
                }
            }
            // Without a memory entry nothing can be summed up, so no message is sent.
            if (taskMemoryRequest == null)
            {
                //内存中没有该任务，没有可回传的状态
                return;
            }

            var response = new NotifyPrintResponse
            {
                cmd = "notifyPrintResult",
                message = "SUCCESS",
                isSuccess = true
            };
            // Documents start as 打印中 in Print, so this branch is the usual one. All 打印完成 gives
            // 打印成功, all 打印失败 gives 打印失败, any 打印失败 gives 打印异常, else 打印中; for example batch 0 完成 and
            // batch 1 still 打印中 gives 打印中.
            if (taskMemoryRequest.logistics.All(z => z.status != PrintStatus.无))
            {
                var resSuccess = taskMemoryRequest.logistics.All(z => z.status == PrintStatus.打印完成);
                var resFailed = taskMemoryRequest.logistics.All(z => z.status == PrintStatus.打印失败);
                var resContainFail = taskMemoryRequest.logistics.Any(z => z.status == PrintStatus.打印失败);

                response.state = taskMemoryRequest.state;
                response.status = resSuccess ? PrintResultStatus.打印成功 : resFailed ? PrintResultStatus.打印失败 : resContainFail ? PrintResultStatus.打印异常 : PrintResultStatus.打印中;
                response.logisticsResults = taskMemoryRequest.logistics.Select(p => new NotifyPrintResponse.LogiticsResult
                {
                    status = p.status,
                    isSuccess = p.isSuccess,
                    logisticsNo = p.logisticsNo,
                    message = p.message
                }).ToList();
                // Any failed document makes the whole response a failure, even when the overall
                // status is 打印异常 and not 打印失败.
                response.isSuccess = resFailed || resContainFail ? false : true;
                this.AddMemeryPrintResult(response);
                session.Send(JsonUtils.ToJson(response));
            }
            else
            {
                response.state = taskMemoryRequest.state;
                response.status = PrintResultStatus.打印中;
                response.logisticsResults = taskMemoryRequest.logistics.Select(p => new NotifyPrintResponse.LogiticsResult
                {
                    status = p.status,
                    isSuccess = p.isSuccess,
                    logisticsNo = p.logisticsNo,
                    message = p.message
                }).ToList();
                response.isSuccess = true;
                // Sent straight to the given session without checking Connected, unlike the shared
                // tail of the message handler.
                session.Send(JsonUtils.ToJson(response));

                this.AddMemeryPrintResult(response);
            }
        }


        /// <summary>
        /// 合成PDF
        /// </summary>
        /// <param name="downloadUrls"></param>
        /// <returns></returns>
        private string DownloadAndMerge(List<string> downloadUrls)
        {
            // The millisecond time key names both the temporary download folder and the merged
            // PDF, and the returned URL is downloadUrlPrex followed by the same name.
            string timeKey = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var tmpFilePath = Path.Combine(this.pdfSaveFolder + timeKey + "\\");
            if (!Directory.Exists(tmpFilePath))
            {
                Directory.CreateDirectory(tmpFilePath);
            }
            string outputFilePath = Path.Combine(this.pdfSaveFolder + timeKey + ".pdf");
            List<String> lstFileName = new List<string>();
            foreach (var downloadUrl in downloadUrls)
            {
                // Downloaded files are named after their index and the last segment of their URL, so
                // two URLs ending in the same name write to files of their own.
                string downloadFileName = lstFileName.Count + "_" + Path.GetFileName(downloadUrl);
                var downloadFilePath = tmpFilePath + downloadFileName;
                string fileName = Path.Combine(downloadFilePath);
                // Each URL is streamed to disk in 10240-byte reads until Read returns 0; files are
                // merged in download order, which is the order of the input list.
                using (HttpWebResponse wr = HttpUtils.GetResponse(downloadUrl, null, 60000, null, null))
                {
                    using (Stream serverStream = wr.GetResponseStream())
                    {
                        Byte[] streamByte = new Byte[10240];
                        using (FileStream fileStream = System.IO.File.Open(fileName, FileMode.OpenOrCreate))
                        {
                            int len = 0;
                            while ((len = serverStream.Read(streamByte, 0, 10240)) != 0)
                            {
                                fileStream.Write(streamByte, 0, len);
                            }
                        }
                    }
                }
                lstFileName.Add(fileName);
            }

            // This iTextSharp flag is static, so it applies to every PdfReader in the process, not
            // only the ones below.
            PdfReader.AllowOpenWithFullPermissions = true;
            Document doc = new Document();
            // PdfCopy appends every page of every downloaded file, in list order, to the output;
            // FreeReader releases each reader's data before the reader is closed.
            PdfCopy copy = new PdfCopy(doc, new FileStream(outputFilePath, FileMode.Create));
            doc.Open();
            for (int i = 0; i < lstFileName.Count; i++)
            {
                PdfReader reader = new PdfReader(lstFileName[i]);
                int pageCount = reader.NumberOfPages;
                for (int j = 1; j <= pageCount; j++)
                {
                    doc.NewPage();
                    PdfImportedPage page = copy.GetImportedPage(reader, j);
                    copy.AddPage(page);
                }
                copy.FreeReader(reader);
                reader.Close();
            }
            doc.Close();

            // The caller puts this local URL in place of the service's preview URL.
            return downloadUrlPrex + timeKey + ".pdf";
        }

       
        /// <summary>
        /// 获取文件字节
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public byte[] GetFileByte(string file)
        {
            // Reads the whole file into memory through StreamToBytes and closes the stream once it
            // has been read.
            Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read);
            byte[] bytes = StreamToBytes(stream);
            stream.Close();

            return bytes;
        }
        /// <summary>
        ///   将 Stream 转成 byte[] 
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public byte[] StreamToBytes(Stream stream)
        {
            // Copies in 1024-byte reads until Read returns 0, so the result holds the stream's
            // bytes from its current position to the end.
            MemoryStream ms = new MemoryStream();

            byte[] bt = new byte[1024];

            int readResult = 0;
            while (true)
            {
                readResult = stream.Read(bt, 0, 1024);
                if (readResult == 0)
                    break;
                ms.Write(bt, 0, readResult);
            }
            // 设置当前流的位置为流的开始 
            ms.Position = 0;
            byte[] bytes = ms.ToArray();
            ms.Close();
            return bytes;
        }
        /// <summary>
        /// 打印一页处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // m_CurrentPage is 1-based; each printed page moves it on, so QueryPageSettings picks
            // the next entry of PageSizes.
            this.m_CurrentPage++;
        }

        /// <summary>
        /// 打印前，改变页面尺寸
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintDocument_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            var _doc = sender as PrintDocument;
            // Pages beyond the PageSizes list keep the settings they already have.
            if (this.m_CurrentPage > this.PageSizes.Count)
            {
                return;
            }
            SizeF size = this.PageSizes[this.m_CurrentPage - 1];
            // A wide page keeps the default paper width and scales the height by the page's aspect
            // ratio: a default width of 400 with a 150 × 100 page gives 400 × 100 / 150 = 266.67,
            // rounded to 267. A tall or square page uses the default width and height unchanged.
            if (size.Width > size.Height)
            {
                e.PageSettings.PaperSize = new PaperSize("galvelin", _doc.DefaultPageSettings.PaperSize.Width, Convert.ToInt32(_doc.DefaultPageSettings.PaperSize.Width * size.Height / size.Width));
            }
            else
            {
                e.PageSettings.PaperSize = new PaperSize("galvelin", _doc.DefaultPageSettings.PaperSize.Width, _doc.DefaultPageSettings.PaperSize.Height);
            }
        }

        /// <summary>
        /// 打印入口
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PrintResponse Print(SuperWebSocket.WebSocketSession session, PrintRequest request)
        {
            // DoTryCatch runs the action, and on an exception the handler at the end turns this
            // response into a failure carrying the exception text.
            var response = new PrintResponse
            {
                cmd = "print",
                state = request.state,
                printPlat = request.printPlat
            };
            DoTryCatch(request, "打印", () =>
            {

                //设置打印机
                var needSetPrintFlag = request.task.logistics.Any(z => z.type == "KJ") && !request.task.preview;
                if (needSetPrintFlag)
                {
                    // The config file is named after the printer; IsInsideFolder rejects names
                    // that resolve outside the printer folder, such as ones with "..\". The file
                    // is read as UTF-16 and sent only when width and height are positive, and the
                    // print commands follow after a 200 ms pause.
                    string systemPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + saveFilePath + "/" + request.task.printer + ".json");
                    if (IsInsideFolder(systemPath, AppDomain.CurrentDomain.BaseDirectory + saveFilePath) && File.Exists(systemPath))
                    {
                        string printerConfigJson = File.ReadAllText(systemPath, Encoding.Unicode);
                        if (!string.IsNullOrEmpty(printerConfigJson))
                        {
                            View.PrintPropertyConfig printerConfig = JsonUtils.DeJson<View.PrintPropertyConfig>(printerConfigJson);
                            if (printerConfig.Width > 0 && printerConfig.Height > 0)
                            {
                                var printRequest = new Data.CainiaoCommand.SetPrinterConfigRequest()
                                {
                                    cmd = "setPrinterConfig",
                                    requestID = request.state + "_setPrinterConfig",
                                    version = "1.0",
                                    printer = new Data.CainiaoCommand.SetPrinterConfigRequest.PrinterConfig()
                                    {
                                        name = request.task.printer,
                                        needTopLogo = true,
                                        needBottomLogo = true,
                                        forceNoPageMargins = true,
                                        paperSize = new Data.CainiaoCommand.SetPrinterConfigRequest.PrinterConfig.PaperInfo()
                                        {
                                            width = printerConfig.Width,
                                            height = printerConfig.Height
                                        }
                                    }
                                };
                                this.socketClient.SendMessage(JsonUtils.ToJson(printRequest), 5000, false);
                                System.Threading.Thread.Sleep(200);
                            }
                        }
                    }
                }

                // Registering, or replacing, the session under the state lets batch replies, which
                // look up the state, and unbatched replies reach the latest caller.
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
                // A memory entry is created only once per state; a repeated request with the same
                // state keeps the existing entry and its statuses. Every document starts as 打印中,
                // not complete and successful.
                if (request.task.logistics.Any(z => z.type == "KJ") && !request.task.preview)
                {
                    //添加缓存记录 - 针对大批量多物流对
                    lock (___LOCKTask___)
                    {
                        if (this.taskMemoryRequests.FindIndex(z => z.state == request.state) < 0)
                        {
                            this.taskMemoryRequests.Add(new TaskMemoryRequest()
                            {
                                state = request.state,
                                createTime = DateTime.Now,
                                logistics = request.task.logistics.Select(z => new TaskMemoryRequest.LogisticsResult
                                {
                                    isComplete = false,
                                    isSuccess = true,
                                    logisticsNo = z.logisticsNo,
                                    status = PrintStatus.打印中
                                }).ToList()
                            });
                        }
                    }

                    //拆分组合发送打印 - 针对多物流流转线程处理 (出现原因，单个物流打印时发现卡顿，多物流+数据结构组合+批次拆分)

                    //多行对齐算法, 根据每批次数量计算偏移次
                    var logisticLine = (request.task.logistics.Count - 1) / EltaRia.Properties.Settings.Default.TaskLogisticsCount + 1;
                    // The batch count is a rounded-up division, so 45 documents with
                    // TaskLogisticsCount 20 give (45 - 1) / 20 + 1 = 3 batches of 20, 20 and 5.
                    for (var printLineIndex = 0; printLineIndex < logisticLine; printLineIndex++)
                    {
                        // With IsRunPreviewPrint, "#KJ" is appended and the printer is stored
                        // under state$index, so the reply takes the local-print branch of the
                        // message handler; the session is registered under the full task ID either
                        // way.
                        var newTaskId = request.state + "$" + printLineIndex.ToString();
                        if (EltaRia.Properties.Settings.Default.IsRunPreviewPrint)
                        {
                            newTaskId = request.state + "$" + printLineIndex.ToString() + "#KJ";
                            lock (___LOCK___) this.DicPrinter[request.state + "$" + printLineIndex.ToString()] = request.task.printer;
                        }

                        lock (___LOCK___)
                        {
                            if (!this.DicPrintSession.ContainsKey(newTaskId))
                            {
                                this.DicPrintSession.Add(newTaskId, session);
                            }
                            else
                            {
                                this.DicPrintSession[newTaskId] = session;
                            }
                        }

                        // firstDocumentNumber is 1-based, so batch 2 with 20 per batch starts at
                        // 41, while totalDocumentCount is the whole request. Each printDataJson
                        // goes through ConvertLocalImg and is parsed into a dynamic object so it
                        // is sent as JSON, not as a string.
                        string jsonData = JsonUtils.ToJson(new Dictionary<string, object>
                        {
                            { "cmd", "print" },
                            { "requestID", newTaskId },
                            { "version", "1.0" },
                            { "task", new Dictionary<string, object>
                                {
                                    { "taskID", newTaskId },
                                    { "preview", EltaRia.Properties.Settings.Default.IsRunPreviewPrint ? true : false },
                                    { "printer", request.task.printer },
                                    { "previewType", "pdf" },
                                    { "firstDocumentNumber", printLineIndex * EltaRia.Properties.Settings.Default.TaskLogisticsCount + 1 },
                                    { "totalDocumentCount", request.task.logistics.Count },
                                    { "documents", request.task.logistics
                                        .Skip(printLineIndex * EltaRia.Properties.Settings.Default.TaskLogisticsCount)
                                        .Take(EltaRia.Properties.Settings.Default.TaskLogisticsCount).Select(p => JsonUtils.DeJson<dynamic>(this.ConvertLocalImg(p.printDataJson))) }
                                }
                            }
                        });
                        // The result of each batch send is not checked; the response reports
                        // SUCCESS once every batch has been sent.
                        this.socketClient.SendMessage(jsonData, 5000, false);
                    }

                    response.message = "SUCCESS";
                    response.isSuccess = true;
                    AddMemeryPrintResult(response);
                    return;
                }

                // Kept so the print reply can list each logistics number; a later request with the
                // same state keeps the first list.
                if (request.task.logistics.Count > 0)
                {
                    lock (___LOCKLogistics___)
                    {
                        if (this.dicTaskLogistics == null)
                        {
                            this.dicTaskLogistics = new Dictionary<string, List<string>>();
                        }
                        if (!this.dicTaskLogistics.ContainsKey(request.state))
                        {
                            this.dicTaskLogistics.Add(request.state, request.task.logistics.Select(z => z.logisticsNo).ToList());
                        }
                    }
                }

                // A firstDocumentNumber of 0 is sent as 1, and a totalDocumentCount of 0 is sent
                // as the number of logistics entries.
                string _jsonData = JsonUtils.ToJson(new Dictionary<string, object>
                {
                    { "cmd", "print" },
                    { "requestID", request.state },
                    { "version", "1.0" },
                    { "task", new Dictionary<string, object>
                        {
                            { "taskID", request.state },
                            { "preview", request.task.preview },
                            { "printer", request.task.printer },
                            { "previewType", "pdf" },
                            { "firstDocumentNumber", request.task.firstDocumentNumber == 0 ? 1 :  request.task.firstDocumentNumber },
                            { "totalDocumentCount", request.task.totalDocumentCount == 0 ? request.task.logistics.Count : request.task.totalDocumentCount },
                            { "documents", request.task.logistics.Select(p => JsonUtils.DeJson<dynamic>(this.ConvertLocalImg(p.printDataJson)))
                        }}
                    }
                });
                // Success only when SendMessage returns "SUCCESS"; any other return value becomes
                // the message, with code "connect_faild".
                var res = this.socketClient.SendMessage(_jsonData, 5000, false);

                response.message = res;
                response.isSuccess = res == "SUCCESS" ? true : false;
                response.code = res == "SUCCESS" ? "" : "connect_faild";
                this.AddMemeryPrintResult(response);
                return;
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }


        /// <summary>
        /// 查询打印结果
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetPrintResponse GetPrintResult(SuperWebSocket.WebSocketSession session, GetPrintRequest request)
        {
            // Stays as the answer, with "任务不存在", when no getTaskStatus reply arrives within the
            // polling loop.
            var response = new GetPrintResponse
            {
                cmd = request.cmd,
                state = request.state,
                isSuccess = false,
                message = "任务不存在"
            };
            DoTryCatch(request, "获取打印结果", () =>
            {
                //异步查找打印结果
                var _jsonData = JsonUtils.ToJson(new Dictionary<string, object>
                {
                    { "cmd", "getTaskStatus" },
                    { "requestID", request.state },
                    { "version", "1.0" },
                    { "taskID", new List<string>(){
                        request.state
                    }
                    }
                }
            );
                // A failed send returns at once with the socket's text as the message and code
                // "connect_faild".
                var res = this.socketClient.SendMessage(_jsonData, 5000, false);
                if (res != "SUCCESS")
                {
                    response.message = res;
                    response.isSuccess = res == "SUCCESS" ? true : false;
                    response.code = res == "SUCCESS" ? "" : "connect_faild";
                    return;
                }
                // Polls up to 600 times with 100 ms sleeps, about a minute, releasing the lock
                // before each sleep. A found result is removed, so each reply answers one call,
                // and it replaces the response object with cmd set back to the request's.
                for (int i = 0; i < 600; i++)
                {
                    lock (___LockGetPrintResult___)
                    {
                        if (this.dicGetPrintResult.ContainsKey(request.state))
                        {
                            response = this.dicGetPrintResult[request.state];
                            this.dicGetPrintResult.Remove(request.state);
                            response.cmd = request.cmd;
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }

                return;
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });

            return response;
        }

        /// <summary>
        /// 打印结果异步回传
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            var response = new NotifyPrintResponse
            {
                cmd = "notifyPrintResult"
            };

            ServiceUtils.DoTryCatch("打印结果异步回传", () =>
            {
                // Undecodable notify data gives a failure with "数据异常！" and no state.
                var notifyResponse = JsonUtils.DeJson<Data.CainiaoCommand.NotifyPrintResult>(request.notifyData);
                if (notifyResponse == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                    return;
                }

                TaskMemoryRequest taskMemoryRequest = null;
                // "S$3" gives batch index 3 and memory key "S"; a taskID without '$' skips the
                // lookup and is handled as an unbatched task below.
                string[] taskArrs = notifyResponse.taskID.Split('$');
                int taskIndex = 0;
                if (taskArrs != null && taskArrs.Length > 1)
                {
                    taskIndex = (taskArrs[taskArrs.Length - 1]).ToInt32();
                    string refTaskId = string.Join("$", taskArrs.Take(taskArrs.Length - 1));
                    lock (___LOCKTask___)
                    {
                        var index = this.taskMemoryRequests.FindIndex(z => z.state == refTaskId);
                        if (index >= 0)
                        {
                            taskMemoryRequest = this.taskMemoryRequests[index];
                        }
                    }
                }

                // Entries of printStatus map in order to positions taskIndex*N + 0, 1, 2 and so
                // on, with N = TaskLogisticsCount; with N = 20 and batch 1, three entries update
                // positions 20, 21 and 22. Positions past the end of the list are skipped.
                if (taskMemoryRequest != null)
                {
                    if (notifyResponse.printStatus != null && notifyResponse.printStatus.Count > 0)
                    {
                        var numIndex = 0;
                        foreach (var logisticsResult in notifyResponse.printStatus)
                        {
                            // A task status of rendered or failed overrides each document's own
                            // status; see GetStatus.
                            var logisticsResultStatus = GetStatus(notifyResponse.taskStatus, logisticsResult.status);
                            //多行对齐算法, 根据每批次数量计算偏移次
                            var logiticIndex = taskIndex * EltaRia.Properties.Settings.Default.TaskLogisticsCount + (numIndex++);
                            if (logiticIndex < taskMemoryRequest.logistics.Count)
                            {
                                taskMemoryRequest.logistics[logiticIndex].status = logisticsResultStatus;
                                taskMemoryRequest.logistics[logiticIndex].isSuccess = logisticsResultStatus == PrintStatus.打印失败 ? false : true;
                                taskMemoryRequest.logistics[logiticIndex].isComplete = true;
                                taskMemoryRequest.logistics[logiticIndex].message = logisticsResult.msg;
                            }
                        }
                    }

                    // Summed up by the same rules as NotifyTaskMemoryStatus, but here the result
                    // is only recorded and returned; the message handler decides whether to send
                    // it.
                    if (taskMemoryRequest.logistics.All(z => z.status != PrintStatus.无))
                    {
                        var resSuccess = taskMemoryRequest.logistics.All(z => z.status == PrintStatus.打印完成);
                        var resFailed = taskMemoryRequest.logistics.All(z => z.status == PrintStatus.打印失败);
                        var resContainFail = taskMemoryRequest.logistics.Any(z => z.status == PrintStatus.打印失败);

                        response.state = taskMemoryRequest.state;
                        response.status = resSuccess ? PrintResultStatus.打印成功 : resFailed ? PrintResultStatus.打印失败 : resContainFail ? PrintResultStatus.打印异常 : PrintResultStatus.打印中;
                        response.logisticsResults = taskMemoryRequest.logistics.Select(p => new NotifyPrintResponse.LogiticsResult
                        {
                            status = p.status,
                            isSuccess = p.isSuccess,
                            logisticsNo = p.logisticsNo,
                            message = p.message
                        }).ToList();
                        response.isSuccess = resFailed || resContainFail ? false : true;
                        this.AddMemeryPrintResult(response);
                        return;
                    }
                    else
                    {
                        response.state = taskMemoryRequest.state;
                        response.status = PrintResultStatus.打印中;
                        response.logisticsResults = taskMemoryRequest.logistics.Select(p => new NotifyPrintResponse.LogiticsResult
                        {
                            status = p.status,
                            isSuccess = p.isSuccess,
                            logisticsNo = p.logisticsNo,
                            message = p.message
                        }).ToList();
                        response.isSuccess = true;
                        this.AddMemeryPrintResult(response);
                        return;
                    }
                }

                //非连续打印处理
                response.state = notifyResponse.taskID;
                // failed gives 打印失败, rendered gives 打印中, and any other task status, including an
                // empty one, gives 打印成功.
                response.status = notifyResponse.taskStatus == "failed" ? PrintResultStatus.打印失败 : notifyResponse.taskStatus == "rendered" ? PrintResultStatus.打印中 : PrintResultStatus.打印成功;
                // Without a top-level message, the first document's message is used; a null
                // printStatus leaves the message null.
                response.message = string.IsNullOrEmpty(notifyResponse.msg) ? notifyResponse.printStatus?[0].msg : notifyResponse.msg;
                // A null printStatus makes logisticsResults null; otherwise each document is
                // mapped through GetStatus and fails only when that yields 打印失败.
                response.logisticsResults = notifyResponse.printStatus?.Select(p =>
                {
                    var logisticsResultStatus = GetStatus(notifyResponse.taskStatus, p.status);
                    return new NotifyPrintResponse.LogiticsResult
                    {
                        status = logisticsResultStatus,
                        isSuccess = logisticsResultStatus == PrintStatus.打印失败 ? false : true,
                        logisticsNo = p.documentID,
                        message = p.msg
                    };
                }).ToList();

                response.isSuccess = notifyResponse.taskStatus == "failed" ? false : true;
                this.AddMemeryPrintResult(response);

                return;
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 下载本地缓存菜鸟图片打印
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string ConvertLocalImg(string data)
        {
            // With local caching off the document text is passed on untouched; otherwise it is
            // parsed and serialized again even when no value changes.
            if (EltaRia.Properties.Settings.Default.IsCacheLocalFile == false)
            {
                return data;
            }

            CainiaoTemplete templete = JsonUtils.DeJson<CainiaoTemplete>(data);
            if (templete.contents != null && templete.contents.Count > 0)
            {
                var appFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "App_Data\\img\\");
                if (!Directory.Exists(appFolder))
                {
                    Directory.CreateDirectory(appFolder);
                }
                foreach (var content in templete.contents)
                {
                    if (content.data != null)
                    {
                        // Keys are visited by position with ElementAt, not with foreach, so
                        // content.data[key] can be reassigned inside the loop without breaking an
                        // enumerator.
                        for (var i = 0; i < content.data.Keys.Count; i++)
                        {
                            try
                            {
                                var key = content.data.Keys.ElementAt(i);
                                var value = content.data[key];

                                //解析地址
                                if (value != null && value is string)
                                {
                                    // 获取扩展名
                                    var url = value.ToString();
                                    // Only absolute http or https values with a .png, .img, .jpg
                                    // or .bmp extension (any case) are downloaded; other strings
                                    // and URLs are left as they are, and an error on one key skips
                                    // only that key.
                                    if (IsValidUrl(url))
                                    {
                                        string extension = GetUrlExtension(url);
                                        string localName = Guid.NewGuid().ToString();
                                        var localPath = appFolder + localName + extension;

                                        //下载
                                        if (extension.ToUpper() == ".PNG" || extension.ToUpper() == ".IMG" || extension.ToUpper() == ".JPG" || extension.ToUpper() == ".BMP")
                                        {
                                            // The response body is written to a file with a new
                                            // GUID name in App_Data\img, and the value is replaced
                                            // by downloadUrlPrex followed by that name.
                                            using (var client = new RestClient(url))
                                            {
                                                var request = new RestRequest();
                                                request.Method = Method.Get;
                                                var response = client.Execute(request);
                                                using (FileStream fs = new FileStream(localPath, FileMode.OpenOrCreate))
                                                {
                                                    fs.Write(response.RawBytes, 0, response.RawBytes.Length);
                                                }
                                                content.data[key] = downloadUrlPrex + localName + extension;
                                            }
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                }
            }

            return JsonUtils.ToJson(templete);
        }

        /// <summary>
        /// True only for absolute URIs with the http or https scheme; relative paths and other
        /// schemes such as ftp give false.
        /// </summary>
        public bool IsValidUrl(string url)
        {
            // 尝试创建Uri对象，如果创建成功说明url合法
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                   // 检查协议是http或https
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Takes the extension from the URI path, so a URL with path /a/b.png and query ?x=1 gives
        /// ".png"; a path ending in '/' or an unparsable URL falls back to the extension of the raw
        /// string.
        /// </summary>
        public string GetUrlExtension(string url)
        {
            // 创建Uri对象
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                // 判断URL是否以目录结尾
                bool isDirectory = uri.Segments.Last().EndsWith("/");
                if (!isDirectory)
                {
                    // 获取路径部分并找到文件扩展名
                    return Path.GetExtension(uri.AbsolutePath);
                }
            }
            // 如果URL不合法或者以目录结尾，返回原地址的扩展名
            return Path.GetExtension(url);
        }

        /// <summary>
        /// 设置打印机配置
        /// </summary>
        /// <param name="session"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public SetPrinterConfigResponse SetPrinterConfig(SuperWebSocket.WebSocketSession session, SetPrinterConfigRequest request)
        {
            // Copies the client's settings into the service command with requestID = state; a
            // missing paperSize is sent as 0 by 0.
            var response = new SetPrinterConfigResponse
            {
                cmd = "setPrinterConfig",
                state = request.state,
                printPlat = request.printPlat
            };
            DoTryCatch(request, "设置打印机配置", () =>
            {
                //转换为菜鸟特定数据
                Data.CainiaoCommand.SetPrinterConfigRequest cainiaoRequest = new Data.CainiaoCommand.SetPrinterConfigRequest
                {
                    cmd = "setPrinterConfig",
                    requestID = request.state,
                    version = "1.0",
                    printer = new Data.CainiaoCommand.SetPrinterConfigRequest.PrinterConfig
                    {
                        name = request.printer.name,
                        needTopLogo = request.printer.needTopLogo,
                        needBottomLogo = request.printer.needBottomLogo,
                        horizontalOffset = request.printer.horizontalOffset,
                        verticalOffset = request.printer.verticalOffset,
                        forceNoPageMargins = request.printer.forceNoPageMargins,
                        paperSize = new Data.CainiaoCommand.SetPrinterConfigRequest.PrinterConfig.PaperInfo
                        {
                            width = request.printer.paperSize == null ? 0 : request.printer.paperSize.width,
                            height = request.printer.paperSize == null ? 0 : request.printer.paperSize.height,
                        }
                    }
                };

                // Registered so that the setPrinterConfig reply, whose state is this requestID,
                // reaches the caller; the shared tail of the message handler then removes the
                // mapping, because the cmd is not print.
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

                // isSuccess only tells whether the command was sent; the service's answer reaches
                // the session later through the message handler.
                var res = this.socketClient.SendMessage(JsonUtils.ToJson(cainiaoRequest), 5000, false);
                response.message = res;
                response.isSuccess = res == "SUCCESS" ? true : false;
                return;
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 连接服务端
        /// </summary>
        /// <returns></returns>
        public bool IsConnect(int timeOut)
        {
            // Passes the timeout to the socket client's own connection check.
            return this.socketClient.IsConnected(timeOut);
        }

        public void Dispose()
        {
            // Only the socket client is released; the dictionaries and the lists are left as they
            // are.
            this.socketClient.Dispose();
        }


        /// <summary>
        /// Both paths are normalized with GetFullPath, and a separator is appended to the folder,
        /// so a sibling such as Printer2 does not match Printer. The comparison ignores case, and
        /// any path error counts as outside.
        /// </summary>
        private bool IsInsideFolder(string path, string folder)
        {
            try
            {
                string fullFolder = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Task-level rendered gives 渲染中 and failed gives 打印失败, before any per-document value is
        /// read. Otherwise success gives 打印完成, failed or canceled gives 打印失败, and anything else,
        /// including null, stays 打印中.
        /// </summary>
        private PrintStatus GetStatus(string taskStatus, string status)
        {
            PrintStatus printStatus = PrintStatus.打印中;
            if (taskStatus == "rendered")
            {
                printStatus = PrintStatus.渲染中;
                return printStatus;
            }
            if (taskStatus == "failed")
            {
                printStatus = PrintStatus.打印失败;
                return printStatus;
            }

            switch (status)
            {
                case "success":
                    printStatus = PrintStatus.打印完成;
                    break;
                case "failed":
                case "canceled":
                    printStatus = PrintStatus.打印失败;
                    break;
            }
            return printStatus;
        }
    }
}
