/*
 * Bridges client print requests, each arriving with a WebSocketSession, to a print service reached
 * through one WebSocket client on PlatPort, and routes that service's asynchronous replies back to
 * the right session. Print, SetPrinterConfig and GetPrintResult send JSON commands through
 * socketClient and register the caller's session in DicPrintSession under the request state or a
 * per-chunk id. SocketClient_dealReceivedMessage dispatches each incoming message by its cmd and
 * looks those sessions up again to forward results. Quick-print jobs are split into chunks whose
 * ids are the state plus "$" and a chunk number, and per-document progress for them lives in
 * taskMemoryRequests so NotifyPrint and NotifyTaskMemoryStatus can report one status for the whole
 * job. GetPrintResult waits on dicGetPrintResult, which the receive handler fills when a
 * getTaskStatus reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using EltaRia.Data;
using EltaRia.Core;
using System.Printing;
using System.Xml.Serialization;
using System.Data;
using System.Drawing;
using System.IO;
using iTextSharp.text.pdf;
using SuperWebSocket;
using SuperSocket.SocketBase;
using EltaRia.View;
using EltaRia.Properties;
using SuperSocket.Common;
using static EltaRia.Data.PrintRequest.TaskRequest;
using EltaRia.PrintHelp;
using EltaRia.PrintUtils;

namespace EltaRia.Interface
{
    /// <summary>
    /// 菜鸟打印机
    /// </summary>
    public class CaiNiaoPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Identifies this implementation as the 菜鸟 member of PrintPlatEnums; PlatPort, the
        /// attribute lookups and the saved-config search below all key off this value.
        /// </summary>
        public override PrintPlatEnums PrintPlat
        {
            get { return PrintPlatEnums.菜鸟; }
        }

        /// <summary>
        /// Takes the WebSocket port from the description attribute on the platform enum value when
        /// one is present, otherwise the fixed default; the constructor reads it once to open the
        /// connection.
        /// </summary>
        public override int PlatPort
        {
            get
            {
                var defaultPort = 13528;
                var des = MyDescriptionAttribute.GetAttribute(this.PrintPlat);
                if (des != null) return des.WsPort;
                return defaultPort;
            }
        }

        /// <summary>
        /// Folder, relative to the application base directory, holding one JSON size file per
        /// printer name; Print reads it before a quick print to push the paper size to the service.
        /// </summary>
        public readonly string saveFilePath = "/App_Data/Printer/";
        /// <summary>
        /// Per-page sizes read by PrintDocument_QueryPageSettings, indexed by the current page
        /// number minus one.
        /// </summary>
        private IList<SizeF> PageSizes;

        /// <summary>
        /// Single connection shared by every request: all outgoing commands go through it and every
        /// incoming reply arrives at SocketClient_dealReceivedMessage.
        /// </summary>
        private WebSocketClient socketClient;

        /// <summary>
        /// The receive handler is attached before ConnectServer, so it is already in place for any
        /// message received once the connection opens.
        /// </summary>
        public CaiNiaoPrint()
        {
            socketClient = new WebSocketClient(this.PlatPort, "");
            socketClient.dealReceivedMessage += new DealReceivedMessage(SocketClient_dealReceivedMessage);
            socketClient.ConnectServer();
        }

        /// <summary>
        /// Reflects the socket client's current connection flag; IsConnect below instead asks the
        /// client with a timeout.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return this.socketClient.IsConnect;
            }
        }

        /// <summary>
        /// 菜鸟回传打印任务状态
        /// </summary>
        private Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();
        /// <summary>
        /// 定义线程锁对象
        /// </summary>
        private object ___LOCK___ = new object();

        /// <summary>
        /// 点睛-打印机
        /// </summary>
        private Dictionary<string, string> DicPrinter = new Dictionary<string, string>();

        /// <summary>
        /// Guards taskMemoryRequests; DicPrintSession and DicPrinter use ___LOCK___ instead, and
        /// dicTaskLogistics uses ___LOCKLogistics___.
        /// </summary>
        private object ___LOCKTask___ = new object();
        /// <summary>
        /// Progress of chunked quick prints, one entry per request state with one LogisticsResult
        /// per document in request order; chunk n covers the entries from n × TaskLogisticsCount
        /// onward, which is how NotifyPrint and NotifyTaskMemoryStatus find the documents a reply
        /// refers to.
        /// </summary>
        private List<TaskMemoryRequest> taskMemoryRequests = new List<TaskMemoryRequest>();
        private object ___LOCKLogistics___ = new object();
        /// <summary>
        /// Maps a normal print's state to its logistics numbers, added once per state by Print, so
        /// the print callback can attach one result per number when the reply's taskID has no chunk
        /// suffix.
        /// </summary>
        private Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>();
        /// <summary>
        /// Folder for downloaded and merged PDFs; DownloadAndMerge creates a timestamped subfolder
        /// under it for each merge.
        /// </summary>
        private string pdfSaveFolder = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory + "\\App_Data\\Pdf\\" });

        /// <summary>
        /// 下载-菜鸟异步回调数据，,处理打印进度
        /// </summary>
        /// <param name="receivedMessage"></param>
        void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            // The whole handler runs inside DealMessageTryCatch, and every return below only
            // leaves this lambda; the message is first read as a BaseResponse just to get cmd,
            // then parsed again into the type that matches it.
            DealMessageTryCatch(this.PrintPlat.ToString() + "收到通知", receivedMessage, () =>
            {
                var basePrint = JsonUtils.DeJson<Data.CainiaoCommand.BaseResponse>(receivedMessage);

                // The two flags below can each suppress the shared send at the end:
                // isResponseReturn for notifications still rendering, isPrintResponseReturn for
                // successful print replies that carry no preview URL.
                BaseResponse response = null;
                bool isPrintResponseReturn = true;
                bool isResponseReturn = true;
                // notifyPrintResult messages carry per-document progress; NotifyPrint turns them
                // into one NotifyPrintResponse keyed by the job state, which the shared step at
                // the end forwards.
                if (basePrint.cmd == "notifyPrintResult")
                {

                    //菜鸟回传打印状态
                    response = this.NotifyPrint(new NotifyPrintRequest() { notifyData = receivedMessage, printPlat = PrintPlatEnums.菜鸟 });
                    if (response == null)
                        return;
                    response.PlatResponse = receivedMessage;
                    // A job still at 渲染中 is not forwarded, so the client only hears about the
                    // other states.
                    if ((response as NotifyPrintResponse).status == PrintResultStatus.渲染中) isResponseReturn = false;

                }
                else if (basePrint.cmd == "print")
                {
                    //菜鸟打印时回调打印状态
                    var printResponse = JsonUtils.DeJson<Data.CainiaoCommand.PrintResponse>(receivedMessage);
                    // Quick-print branch: a chunk id ending in #KJ was sent as a preview, and a
                    // successful reply with a preview URL means a rendered file exists that this
                    // class now prints itself. Every other print reply, including a failed #KJ
                    // one, takes the else branch.
                    if (printResponse.requestID.EndsWith("#KJ") && !string.IsNullOrEmpty(printResponse.previewURL) && printResponse.status == "success")//快捷打印后回调
                    {
                        // Without a remembered printer for this chunk the file cannot be printed;
                        // the failure reply keeps the reply's taskID as state and is left for the
                        // shared send step at the end.
                        if (this.DicPrinter == null || !this.DicPrinter.ContainsKey(printResponse.requestID.Replace("#KJ", "")))
                        {
                            response = new PrintResponse()
                            {
                                cmd = "print",
                                state = printResponse.taskID,
                                previewURL = printResponse.previewURL,
                                message = "打印失效，请重新打印",
                                isSuccess = false,
                                PlatResponse = receivedMessage
                            };
                        }
                        else
                        {
                            // The reply's state is the chunk id without #KJ, such as state$1; it
                            // carries the error replies sent below and, once this branch ends,
                            // also reaches the shared send step under that state.
                            response = new BaseResponse();
                            response.state = printResponse.requestID.Replace("#KJ", "");
                            WebSocketSession session;
                            // The session is looked up under the full id with #KJ, the key Print
                            // registered for this chunk; with no session there is nobody to report
                            // to and the message is dropped.
                            lock (___LOCK___) this.DicPrintSession.TryGetValue(printResponse.requestID, out session);
                            if (session == null) return;
                            var printerName = "";
                            // The printer entry is read and removed in one locked step, so a
                            // second reply for the same chunk finds no printer and gets the
                            // failure reply above.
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
                            // The status is read as a number for the check below and as text for
                            // the message sent when the check fails.
                            var printerStatus = PrinterUtils.GetPrinterStatusInt(printerName);
                            var printerStatusText = PrinterUtils.GetPrinterStatus(printerName);
                            // Printing goes ahead only for the status values listed here; any
                            // other value sends the printer's status text back through the session
                            // instead.
                            if (printerStatus == 0 || printerStatus == 8 || printerStatus == 16 || printerStatus == 32 || printerStatus == 256 || printerStatus == 1024 || printerStatus == 16384 || printerStatus == 65536)
                            {
                                // With no FilePath on the platform attribute there is no folder to
                                // find the rendered file in, so the message is dropped without a
                                // reply.
                                var attr = MyDescriptionAttribute.GetAttribute(PrintPlatEnums.菜鸟);
                                if (attr == null || string.IsNullOrEmpty(attr.FilePath)) return;
                                var print = MemoryPrintConfig.LoadPrintConfig();
                                // Default location is the attribute's FilePath under the base
                                // directory (trailing backslash trimmed), then output and the
                                // preview URL's file name; a saved platform config with its own
                                // FolderPath replaces the folder part.
                                var filePath = Path.Combine(new string[] { Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + attr.FilePath }) + "\\output\\" + Path.GetFileName(printResponse.previewURL) });
                                var index = print.FindIndex(z => z.PrintPlat == this.PrintPlat);
                                if (index >= 0) filePath = Path.Combine(print[index].FolderPath + "\\output\\" + Path.GetFileName(printResponse.previewURL));
                                // A missing rendered file ends this chunk with an error sent
                                // straight to the session.
                                if (!File.Exists(filePath))
                                {
                                    response = new PrintResponse()
                                    {
                                        cmd = "print",
                                        state = printResponse.taskID,
                                        previewURL = printResponse.previewURL,
                                        message = "打印失效, 菜鸟路径有误，请卸载菜鸟后重新启动",
                                        isSuccess = false,
                                        PlatResponse = receivedMessage
                                    };
                                    session.Send(JsonUtils.ToJson(response));
                                    return;
                                }
                                TaskMemoryRequest taskMemoryRequest = null;
                                // The last "$" segment of the chunk id is the chunk number, and
                                // the rest is the task state.
                                string[] taskArrs = response.state.Split('$');
                                if (taskArrs != null && taskArrs.Length > 0)
                                {
                                    // For state$1 the split gives state and 1: the joined prefix
                                    // finds the job in taskMemoryRequests and the last part
                                    // becomes the chunk number.
                                    string state = string.Join("$", taskArrs.Take(taskArrs.Length - 1));
                                    lock (___LOCKTask___)
                                    {
                                        int taskIndex = this.taskMemoryRequests.FindIndex(z => z.state == state);
                                        if (taskIndex >= 0)
                                            taskMemoryRequest = this.taskMemoryRequests[taskIndex];
                                    }
                                }
                                // taskN selects which window of TaskLogisticsCount documents the
                                // status updates below mark.
                                int taskN = taskArrs[taskArrs.Length - 1].ToInt32();
                                // The chunk's documents move to 打印中 and, after a 100 ms pause, to
                                // 渲染中; each step sends the job's overall status to the session
                                // before the file goes to the printer.
                                this.NotifyTaskMemoryStatus(taskMemoryRequest, taskN, PrintStatus.打印中, session);
                                Thread.Sleep(100);
                                this.NotifyTaskMemoryStatus(taskMemoryRequest, taskN, PrintStatus.渲染中, session);

                                try
                                {
                                    // The whole rendered file is read into memory as a single
                                    // image entry; ImageType is its extension without the dot in
                                    // upper case, so label.pdf gives PDF.
                                    var bytes = new List<byte[]>();
                                    bytes.Add(GetFileByte(filePath));
                                    var pData = new OutputImage()
                                    {
                                        ImageType = Path.GetExtension(filePath).Replace(".", "").ToUpper(),
                                        PageHeight = 0,
                                        PageWidth = 0,
                                        Images = bytes
                                    };
                                    // PrintHelper is disposed as soon as the job is submitted;
                                    // only when Print returns without an exception are the chunk's
                                    // documents marked 打印完成.
                                    using (var h = new PrintHelper())
                                    {
                                        h.Print(pData, printerName, true, true);
                                    }

                                    bytes = null;
                                    pData = null;
                                    this.NotifyTaskMemoryStatus(taskMemoryRequest, taskN, PrintStatus.打印完成, session);
                                }
                                catch (Exception ex)
                                {
                                    // A print error is reported on this chunk's reply with the
                                    // exception message; the chunk's documents keep the 渲染中 status
                                    // set above.
                                    response.cmd = "print";
                                    response.isSuccess = false;
                                    response.message = ex.Message.ToString();
                                    response.PlatResponse = receivedMessage;
                                    session.Send(JsonUtils.ToJson(response));
                                }

                            }
                            else
                            {
                                // Printer status outside the accepted list: the chunk is not
                                // printed, and its documents keep the 打印中 status Print gave them.
                                response.cmd = "print";
                                response.PlatResponse = receivedMessage;
                                response.isSuccess = false;
                                response.message = "打印异常，当前打印机状态：" + printerStatusText;
                                session.Send(JsonUtils.ToJson(response));
                            }

                        }
                    }
                    else
                    {
                        // Every print reply other than a successful #KJ render lands here,
                        // including normal prints and failed chunks.
                        var previewURL = printResponse.previewURL;
                        // More than one sub-response means the output is spread over several
                        // files; all their URLs are downloaded and merged into one PDF so the
                        // client gets a single preview URL. With one or none, the reply's own
                        // previewURL is kept.
                        if (printResponse.responses != null && printResponse.responses.Count > 1)
                        {
                            List<string> file = new List<string>();
                            printResponse.responses.ForEach(z =>
                            {
                                if (z.urls != null && z.urls.Count > 0)
                                {
                                    file.AddRange(z.urls);
                                }
                            });
                            previewURL = this.DownloadAndMerge(file);
                        }
                        // A chunked task id such as state$2 is answered under the state before the
                        // last $; that reply is sent here and the lambda returns, skipping the
                        // shared send.
                        string[] taskArrs = printResponse.taskID.Split('$');
                        if (taskArrs != null && taskArrs.Length > 1)
                        {
                            string key = string.Join("$", taskArrs.Take(taskArrs.Length - 1));
                            // code 205 is set when the service's message contains either of the
                            // two matched words; status is 打印中 on success and 打印失败 otherwise, with
                            // completion coming from the notifyPrintResult handling above.
                            response = new PrintResponse()
                            {
                                cmd = "print",
                                state = key,
                                previewURL = previewURL,
                                message = printResponse.msg,
                                code = !string.IsNullOrEmpty(printResponse.msg) && (printResponse.msg.Contains("重复") || printResponse.msg.Contains("redefined")) ? "205" : "",
                                isSuccess = printResponse.status == "success" ? true : false,
                                status = printResponse.status == "success" ? PrintResultStatus.打印中 : PrintResultStatus.打印失败,
                                PlatResponse = receivedMessage
                            };
                            // AddMemeryPrintResult is called before deciding whether to send, so
                            // it runs even when nothing goes to the client.
                            AddMemeryPrintResult(response as PrintResponse);

                            // A successful reply with no preview URL is withheld from the client;
                            // one carrying a preview URL, or any failure, is sent.
                            if (response.isSuccess && string.IsNullOrEmpty(previewURL))
                                isPrintResponseReturn = false;
                            WebSocketSession chunkSession;
                            // Looked up under the job state, which Print registered alongside the
                            // chunk ids.
                            lock (___LOCK___) this.DicPrintSession.TryGetValue(response.state, out chunkSession);
                            if (isPrintResponseReturn && chunkSession != null && chunkSession.Connected)
                            {
                                chunkSession.Send(JsonUtils.ToJson(response));
                            }
                            return;
                        }
                        else
                        {
                            // Unchunked print: the logistics numbers Print recorded under this
                            // task id give one result per number, all sharing the reply's status
                            // and message; an unknown id leaves the list empty.
                            List<string> lstLogistics = new List<string>();
                            lock (___LOCKLogistics___)
                            {
                                if (this.dicTaskLogistics.ContainsKey(printResponse.taskID))
                                {
                                    lstLogistics = this.dicTaskLogistics[printResponse.taskID];
                                }
                            }
                            response = new PrintResponse()
                            {
                                cmd = "print",
                                state = printResponse.taskID,
                                previewURL = previewURL,
                                message = printResponse.msg,
                                code = !string.IsNullOrEmpty(printResponse.msg) && (printResponse.msg.Contains("重复") || printResponse.msg.Contains("redefined")) ? "205" : "",
                                isSuccess = printResponse.status == "success" ? true : false,
                                status = printResponse.status == "success" ? PrintResultStatus.打印中 : PrintResultStatus.打印失败,
                                logisticsResults = lstLogistics == null ? null : lstLogistics.Select(z => new PrintResponse.LogiticsResult() { isSuccess = printResponse.status == "success", status = printResponse.status == "success" ? PrintStatus.打印中 : PrintStatus.打印失败, message = printResponse.msg, logisticsNo = z }).ToList(),
                                PlatResponse = receivedMessage
                            };
                            AddMemeryPrintResult(response as PrintResponse);
                            if (response.isSuccess && string.IsNullOrEmpty(previewURL))
                                isPrintResponseReturn = false;
                        }

                    }

                }
                else if (basePrint.cmd == "setPrinterConfig")
                {
                    // Reply to a setPrinterConfig command, keyed by its requestID, which
                    // SetPrinterConfig registered as a session key; the shared send forwards it
                    // and then drops that entry because its cmd is not print.
                    var setPrinterConfigResponse = JsonUtils.DeJson<Data.CainiaoCommand.SetPrinterConfigResponse>(receivedMessage);
                    response = new SetPrinterConfigResponse()
                    {
                        cmd = "setPrinterConfig",
                        state = setPrinterConfigResponse.requestID,
                        message = setPrinterConfigResponse.msg,
                        isSuccess = setPrinterConfigResponse.status == "success" ? true : false,
                        PlatResponse = receivedMessage
                    };

                }
                else if (basePrint.cmd == "getTaskStatus")
                {
                    // getTaskStatus replies go to no session; they are parked in dicGetPrintResult
                    // for GetPrintResult, which polls for them, and the cmd becomes
                    // getPrintResult.
                    var cainiaoResponse = JsonUtils.DeJson<Data.CainiaoCommand.GetTaskStatusResponse>(receivedMessage);
                    GetPrintResponse getResponse = new GetPrintResponse()
                    {
                        cmd = "getPrintResult",
                        state = cainiaoResponse.requestID,
                        message = cainiaoResponse.msg,
                        isSuccess = cainiaoResponse.status == "success" ? true : false,
                        PlatResponse = receivedMessage
                    };
                    // Only the first printStatus entry is read; its documents map success to 打印完成,
                    // failed to 打印失败 and any other value to 打印中, with isSuccess false only for
                    // failed.
                    if (cainiaoResponse.printStatus != null && cainiaoResponse.printStatus.Count > 0 && cainiaoResponse.printStatus[0].detailStatus != null)
                    {
                        var lstDetail = cainiaoResponse.printStatus[0].detailStatus;
                        var logisticsResults = lstDetail == null ? null : lstDetail.Select(z => new GetPrintResponse.LogiticsResult()
                        {
                            logisticsNo = z.documentID,
                            status = z.status == "success" ? PrintStatus.打印完成 : z.status == "failed" ? PrintStatus.打印失败 : PrintStatus.打印中,
                            isSuccess = z.status == "failed" ? false : true,
                            message = z.msg,
                            state = cainiaoResponse.printStatus[0].taskID
                        }).ToList();
                        getResponse.logisticsResults = logisticsResults;
                        getResponse.PlatResponse = receivedMessage;
                        // Job status is 打印完成 when every document finished, 打印失败 when every one
                        // failed and 打印中 otherwise; one finished and one failed document give 打印中.
                        // An empty detail list passes both All tests and yields 打印完成.
                        getResponse.status = logisticsResults.All(z => z.status == PrintStatus.打印完成) ? PrintResultStatus.打印完成 : logisticsResults.All(z => z.status == PrintStatus.打印失败) ? PrintResultStatus.打印失败 : PrintResultStatus.打印中;
                    }
                    else
                    {
                        // No status entries at all is reported as a task that was not found.
                        getResponse.status = PrintResultStatus.打印失败;
                        getResponse.isSuccess = false;
                        getResponse.PlatResponse = receivedMessage;
                        getResponse.message = "未找到该任务";
                    }
                    // A newer reply for the same state overwrites an older one not yet collected.
                    lock (___LockGetPrintResult___)
                    {
                        if (this.dicGetPrintResult == null)
                        {
                            this.dicGetPrintResult = new Dictionary<string, GetPrintResponse>();
                        }
                        if (this.dicGetPrintResult.ContainsKey(getResponse.state))
                        {
                            this.dicGetPrintResult[getResponse.state] = getResponse;
                        }
                        else
                        {
                            this.dicGetPrintResult.Add(getResponse.state, getResponse);
                        }
                    }
                    return;
                }
               

                // Shared send step for notify results, setPrinterConfig replies and print replies
                // that did not return earlier: the session is found by the response's state.
                WebSocketSession printSession = null;
                if (response != null)
                {
                    lock (___LOCK___) this.DicPrintSession.TryGetValue(response.state, out printSession);
                }
                if (printSession != null && isResponseReturn && isPrintResponseReturn)
                {
                    response.PlatResponse = receivedMessage;
                    LogHelper.WriteLog(LogLevel.Info, this.PrintPlat.ToString() + "-" + response.cmd + "回传: " + JsonUtils.ToJson(response));
                    // A session that has disconnected is not sent to, but its entry is still
                    // removed below under the same conditions.
                    if (printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(response));
                    }
                    // Only successful print replies keep their session entry; any other cmd, or
                    // any failed reply, removes the entry for this state once it has been handled.
                    if ((response.cmd != "print" && isPrintResponseReturn) || !response.isSuccess)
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
            });

        }
        /// <summary>
        /// Marks one chunk's documents with the given status in a job's progress list, then sends
        /// the job's overall status to the given session; with no job found it changes and sends
        /// nothing.
        /// </summary>
        private void NotifyTaskMemoryStatus(TaskMemoryRequest taskMemoryRequest, int taskIndex, PrintStatus status, WebSocketSession session)
        {
            if (taskMemoryRequest != null && taskIndex >= 0)
            {
                // Each chunk index owns a window of TaskLogisticsCount entries, as Print splits
                // them: with 20, chunk 2 marks entries 40 to 59. The loop stops early at the end of
                // the list, so a short last chunk touches only the entries it has.
                for (int i = taskIndex * Settings.Default.TaskLogisticsCount; i < (taskIndex + 1) * Settings.Default.TaskLogisticsCount; i++)
                {
                    if (taskMemoryRequest.logistics.Count <= i) break;
                    taskMemoryRequest.logistics[i].isComplete = true;
                    taskMemoryRequest.logistics[i].status = status;
                    taskMemoryRequest.logistics[i].isSuccess = true;
                }
            }
            if (taskMemoryRequest == null)
            {
                //内存中没有该任务，没有可回传的状态
                return;
            }
            var response = new NotifyPrintResponse()
            {
                cmd = "notifyPrintResult",
                message = "SUCCESS",
                isSuccess = true,
            };
            // Overall status is 打印完成 if all documents finished, 打印失败 if all failed, 部分完成 if only
            // some failed and 渲染中 otherwise; for example 20 finished and 5 still 渲染中 give 渲染中.
            if (taskMemoryRequest.logistics.All(z => z.status != PrintStatus.无))
            {
                var isCompleteSuccess = taskMemoryRequest.logistics.All(z => z.status == PrintStatus.打印完成);
                var isCompleteFailed = taskMemoryRequest.logistics.All(z => z.status == PrintStatus.打印失败);
                var isPartFailed = taskMemoryRequest.logistics.Any(z => z.status == PrintStatus.打印失败);
                response.state = taskMemoryRequest.state;
                response.status = isCompleteSuccess ? PrintResultStatus.打印完成 : isCompleteFailed ? PrintResultStatus.打印失败 : isPartFailed ? PrintResultStatus.部分完成 : PrintResultStatus.渲染中;
                response.logisticsResults = taskMemoryRequest.logistics.Select(p => new NotifyPrintResponse.LogiticsResult()
                {
                    status = p.status,
                    isSuccess = p.isSuccess,
                    logisticsNo = p.logisticsNo,
                    message = p.message
                }).ToList();
                // isSuccess turns false as soon as any document failed.
                response.isSuccess = isCompleteFailed || isPartFailed ? false : true;
                AddMemeryPrintResult(response);
                session.Send(JsonUtils.ToJson(response));
            }
            else
            {
                // While some document still has status 无 the job is reported as 打印中 with the
                // current per-document list.
                response.state = taskMemoryRequest.state;
                response.status = PrintResultStatus.打印中;
                response.logisticsResults = taskMemoryRequest.logistics.Select(p => new NotifyPrintResponse.LogiticsResult()
                {
                    status = p.status,
                    isSuccess = p.isSuccess,
                    logisticsNo = p.logisticsNo,
                    message = p.message
                }).ToList();
                response.isSuccess = true;
                session.Send(JsonUtils.ToJson(response));
                AddMemeryPrintResult(response);
            }


        }
        /// <summary>
        /// Downloads each URL in order to its own file and concatenates all their pages, in that
        /// order, into one new PDF, returning a URL that names the merged file by its timestamp;
        /// each download must be a PDF that PdfReader can open.
        /// </summary>
        private string DownloadAndMerge(List<string> downloadUrls)
        {
            // A millisecond timestamp names both the download folder and the merged file, which
            // keeps concurrent merges apart. Each download's name starts with its index, so two
            // with the same file name inside one merge do not share a path.
            string timgNow = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string savePath = Path.Combine(new string[] { this.pdfSaveFolder + timgNow + "\\" });
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            string localFilePath = Path.Combine(new string[] { this.pdfSaveFolder + timgNow + ".pdf" });
            List<string> listFile = new List<string>();
            foreach (string url in downloadUrls)
            {
                string fileName = listFile.Count + "_" + Path.GetFileName(url);
                string filePath = savePath + fileName;
                string newfile = Path.Combine(new string[] { filePath });

                using (var res = HttpUtils.GetResponse(url)) //远程下载
                {
                    using (var s = res.GetResponseStream())
                    {
                        // Copies the response in 10 KB blocks until Read returns 0.
                        byte[] bytes = new byte[1024 * 10];
                        using (FileStream fs = File.Open(newfile, FileMode.OpenOrCreate))
                        {
                            while (true)
                            {
                                int l = s.Read(bytes, 0, 1024 * 10);
                                if (l == 0)
                                {
                                    break;
                                }
                                fs.Write(bytes, 0, l);
                            }
                        }
                    }
                }


                listFile.Add(newfile);
            }

            // A static iTextSharp setting that lets PdfReader open owner-restricted PDFs so their
            // pages can be imported; it stays set for every later reader in the process.
            iTextSharp.text.pdf.PdfReader.AllowOpenWithFullPermissions = true;
            iTextSharp.text.Document document = new iTextSharp.text.Document();
            // PdfCopy imports pages unchanged from each reader and writes them into the merged
            // file created here.
            iTextSharp.text.pdf.PdfCopy writer = new iTextSharp.text.pdf.PdfCopy(document, new FileStream(localFilePath, FileMode.Create));
            document.Open();

            for (int i = 0; i < listFile.Count; ++i)
            {
                iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(listFile[i]);
                int n = reader.NumberOfPages;
                // PDF page numbers start at 1, so a file with 3 pages adds pages 1, 2 and 3.
                for (int j = 1; j <= n; j++)
                {
                    document.NewPage();
                    iTextSharp.text.pdf.PdfImportedPage page = writer.GetImportedPage(reader, j);
                    writer.AddPage(page);
                }
                // FreeReader writes out what was imported from this reader so it can be closed
                // before the next file is opened.
                writer.FreeReader(reader);
                reader.Close();
            }

            // Closing the document finishes the merged file.
            document.Close();
            return "http://127.0.0.1:8100/" + timgNow + ".pdf";
        }
        /// <summary>
        /// Resolves both paths to full form and accepts the path only if it starts with the folder
        /// plus a trailing separator, so C:\App\Printer2\x.json is not taken as inside
        /// C:\App\Printer; case is ignored, and any path the framework cannot resolve counts as
        /// outside.
        /// </summary>
        private static bool IsUnderFolder(string path, string folder)
        {
            try
            {
                var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a whole file into a byte array through StreamToBytes, closing the stream
        /// afterwards.
        /// </summary>
        public byte[] GetFileByte(string file)
        {
            Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read);

            byte[] bytes = StreamToBytes(stream);
            stream.Close();
            return bytes;
        }

        /// <summary>
        /// Copies the stream from its current position to the end in 1 KB reads and returns the
        /// bytes as a new array; an empty stream gives an empty array.
        /// </summary>
        public byte[] StreamToBytes(Stream stream)
        {
            MemoryStream memStream = new MemoryStream();
            byte[] bytes = new byte[1024];
            while (true)
            {
                int result = stream.Read(bytes, 0, 1024);
                if (result == 0) break;
                memStream.Write(bytes, 0, result);
            }

            memStream.Position = 0;
            byte[] objBuffer = memStream.ToArray();
            memStream.Close();
            return objBuffer;
        }

        /// <summary>
        /// 1-based number of the page being printed, advanced by PrintDocument_PrintPage and read
        /// by PrintDocument_QueryPageSettings to pick a size from PageSizes.
        /// </summary>
        int m_CurrentPage = 1;
        /// <summary>
        /// Advances the page counter after each page so the next QueryPageSettings call picks the
        /// next entry.
        /// </summary>
        private void PrintDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            m_CurrentPage++;
        }

        private void PrintDocument_QueryPageSettings(object sender, System.Drawing.Printing.QueryPageSettingsEventArgs e)
        {
            System.Drawing.Printing.PrintDocument doc = sender as System.Drawing.Printing.PrintDocument;
            // Past the last entry in PageSizes the page keeps its current settings.
            if (m_CurrentPage > this.PageSizes.Count) return;
            SizeF size = this.PageSizes[m_CurrentPage - 1];
            // A wider-than-tall size keeps the default paper width and scales the height by the
            // size's aspect ratio: default width 400 with a 150 by 100 size gives 400 × 100 / 150
            // ≈ 266.7, rounded to 267. Any other size uses the default paper size unchanged.
            if (size.Width > size.Height)
            {
                e.PageSettings.PaperSize = new System.Drawing.Printing.PaperSize("galvelin", doc.DefaultPageSettings.PaperSize.Width, Convert.ToInt32(doc.DefaultPageSettings.PaperSize.Width * size.Height / size.Width));
            }
            else
            {
                e.PageSettings.PaperSize = new System.Drawing.Printing.PaperSize("galvelin", doc.DefaultPageSettings.PaperSize.Width, doc.DefaultPageSettings.PaperSize.Height);
            }
        }

        /// <summary>
        /// 调用打印机打印请求
        /// </summary>
        /// <param name="session">SuperWebSocket Session</param>
        /// <param name="request">消息对象</param>
        /// <returns></returns>
        public PrintResponse Print(WebSocketSession session, Data.PrintRequest request)
        {
            // The response starts with the request's state and platform; the steps below fill in
            // message and isSuccess, and the error callback replaces them with the exception text.
            var response = new PrintResponse() { cmd = "print", state = request.state, printPlat = request.printPlat };
            DoTryCatch(request, "打印", () =>
            {
                // Quick print (any document of type KJ, preview not requested): if a size file
                // exists for the printer, the paper size is pushed to the service first and the
                // method waits 200 ms before sending the print commands.
                if (request.task.logistics.Any(z => z.type == "KJ") && !request.task.preview)
                {
                    // The file name is the printer name plus .json under saveFilePath, and it is
                    // read only after IsUnderFolder confirms the resolved path stays inside that
                    // folder.
                    var file = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory + this.saveFilePath + "/" + request.task.printer + ".json" });
                    if (IsUnderFolder(file, AppDomain.CurrentDomain.BaseDirectory + this.saveFilePath) && File.Exists(file))
                    {
                        // The size file is read as UTF-16 text; a zero or negative width or height
                        // leaves the printer settings alone.
                        var json = File.ReadAllText(file, Encoding.GetEncoding("utf-16"));
                        if (!string.IsNullOrEmpty(json))
                        {
                            var printer = JsonUtils.DeJson<PrintPropertyConfig>(json);
                            if (printer.Width > 0 && printer.Height > 0)
                            {
                                var jObj = new Data.CainiaoCommand.SetPrinterConfigRequest()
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
                                            width = printer.Width,
                                            height = printer.Height
                                        }
                                    }
                                };
                                socketClient.SendMessage(JsonUtils.ToJson(jObj), 5000);
                                Thread.Sleep(200);
                            }
                        }
                    }
                }
                // The caller's session is registered under the job state before any print command
                // is sent, so replies keyed by the state can find it; a repeated state replaces
                // the older session.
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
                // Chunked quick print: the job is recorded in taskMemoryRequests with every
                // document at 打印中, then sent in chunks of TaskLogisticsCount documents. A state
                // already recorded keeps its existing progress list.
                if (request.task.logistics.Any(z => z.type == "KJ") && !request.task.preview)
                {
                    lock (___LOCKTask___)
                    {
                        int index = this.taskMemoryRequests.FindIndex(z => z.state == request.state);
                        if (index < 0)
                        {
                            this.taskMemoryRequests.Add(new TaskMemoryRequest()
                            {
                                state = request.state,
                                createTime = DateTime.Now,
                                logistics = request.task.logistics.Select(z => new TaskMemoryRequest.LogisticsResult()
                                {
                                    isComplete = false,
                                    isSuccess = true,
                                    logisticsNo = z.logisticsNo,
                                    status = PrintStatus.打印中
                                }).ToList()
                            });
                        }
                    }
                    // Chunk count rounds up: 45 documents with a chunk size of 20 give (45 − 1) /
                    // 20 + 1 = 3 chunks, holding documents 1–20, 21–40 and 41–45.
                    int len = (request.task.logistics.Count - 1) / Settings.Default.TaskLogisticsCount + 1;
                    for (var i = 0; i < len; i++)
                    {
                        // Each chunk id is the state, a $ and the chunk number; the receive
                        // handler splits at the last $ to get both back.
                        string taskId = request.state + "$" + i;
                        #region 先打印预览
                        // With preview printing on, the chunk is sent as a preview and its id gets
                        // #KJ, so the reply is routed to the branch that prints the rendered file
                        // here; DicPrinter keeps the printer under the id without #KJ.
                        if (Properties.Settings.Default.IsRunPreviewPrint)
                        {
                            taskId = request.state + "$" + i + "#KJ"; //22网络打印时使用#KJ后续回传解析
                            lock (___LOCK___) this.DicPrinter[request.state + "$" + i] = request.task.printer;
                        }
                        // The session is also registered under the chunk id, the key the
                        // quick-print branch of the receive handler looks up.
                        lock (___LOCK___)
                        {
                            if (!this.DicPrintSession.ContainsKey(taskId))
                            {
                                this.DicPrintSession.Add(taskId, session);
                            }
                            else
                            {
                                this.DicPrintSession[taskId] = session;
                            }
                        }
                        // firstDocumentNumber and totalDocumentCount place the chunk within the
                        // whole job: the third chunk of 45 documents at 20 per chunk starts at 41
                        // of 45. Each printDataJson is parsed so it is embedded as JSON rather
                        // than as a string.
                        var message = JsonUtils.ToJson(new Dictionary<string, object>()
                                {
                                    { "cmd", "print" },
                                    { "requestID", taskId },
                                    { "version", "1.0" },
                                    { "task", new Dictionary<string, object>()
                                        {
                                            { "taskID", taskId },
                                            { "preview", Properties.Settings.Default.IsRunPreviewPrint ? true : false},
                                            { "printer", request.task.printer },
                                            { "previewType", "pdf" },
                                            { "firstDocumentNumber", i * Settings.Default.TaskLogisticsCount + 1 },
                                            { "totalDocumentCount", request.task.logistics.Count },
                                            {
                                                "documents", request.task.logistics.Skip(i*Settings.Default.TaskLogisticsCount)
                                                    .Take(Settings.Default.TaskLogisticsCount).Select(p =>
                                                        JsonUtils.DeJson<object>(p.printDataJson)  )}
                                        }
                                    }
                                });
                        socketClient.SendMessage(message, 5000);
                        #endregion

                    }
                    // The reply reports SUCCESS once every chunk has been passed to SendMessage;
                    // per-chunk outcomes reach the client later through its session.
                    response.message = "SUCCESS";
                    response.isSuccess = true;
                    AddMemeryPrintResult(response);
                }
                else
                {
                    #region 正常打印
                    // Normal print: the logistics numbers are remembered under the state, once per
                    // state, so the print callback can list results per number; the job goes out
                    // as one command whose requestID and taskID are the state itself.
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
                    // A zero firstDocumentNumber becomes 1 and a zero totalDocumentCount becomes
                    // the number of documents sent, so a request leaving both unset describes a
                    // complete job.
                    var message = JsonUtils.ToJson(new Dictionary<string, object>()
                                {
                                    { "cmd", "print" },
                                    { "requestID", request.state },
                                    { "version", "1.0" },
                                    { "task", new Dictionary<string, object>()
                                        {
                                            { "taskID", request.state },
                                            { "preview", request.task.preview },
                                            { "printer", request.task.printer },
                                            { "previewType", "pdf" }, // image-base64 ， url
                                            { "firstDocumentNumber", request.task.firstDocumentNumber == 0 ? 1 : request.task.firstDocumentNumber },
                                            { "totalDocumentCount", request.task.totalDocumentCount == 0 ? request.task.logistics.Count : request.task.totalDocumentCount },
                                            { "documents",request.task.logistics.Select(p => JsonUtils.DeJson<object>(p.printDataJson)  )}
                                        }
                                    }
                                });
                    LogHelper.WriteLog(LogLevel.Info, request.printPlat.ToString() + ": 请求: " + message);
                    // SendMessage's result decides the reply: the text SUCCESS gives isSuccess
                    // true with no code, any other text becomes the message with code
                    // connect_faild.
                    var result = socketClient.SendMessage(message, 5000);
                    response.message = result;
                    response.isSuccess = result == "SUCCESS" ? true : false;
                    response.code = result == "SUCCESS" ? "" : "connect_faild";
                    AddMemeryPrintResult(response);
                    #endregion
                }

            }, ex =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// Mailbox between the receive handler and GetPrintResult: getTaskStatus replies are stored
        /// under their requestID and removed by the call that collects them.
        /// </summary>
        private Dictionary<string, GetPrintResponse> dicGetPrintResult = new Dictionary<string, GetPrintResponse>();
        /// <summary>
        /// 定义线程锁对象
        /// </summary>
        private object ___LockGetPrintResult___ = new object();

        /// <summary>
        /// 获取打印结果请求
        /// </summary>
        /// <param name="session">SuperWebSocket Session</param>
        /// <param name="request">消息对象</param>
        /// <returns></returns>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // This default is what the caller gets if no status arrives in time.
            var response = new GetPrintResponse()
            {
                cmd = request.cmd,
                state = request.state,
                isSuccess = false,
                message = "任务不存在"
            };
            DoTryCatch(request, "获取打印结果", () =>
            {
                var param = new Dictionary<string, object>()
                {
                    { "cmd", "getTaskStatus" },
                    { "requestID", request.state },
                    { "version", "1.0" },
                    { "taskID",new List<string>() { request.state } }
                };
                // When the command cannot be sent, its result text is returned at once without
                // waiting.
                var result = socketClient.SendMessage(JsonUtils.ToJson(param), 5000);
                if (result != "SUCCESS")
                {
                    response.message = result;
                    response.isSuccess = result == "SUCCESS" ? true : false;
                    response.code = result == "SUCCESS" ? "" : "connect_faild";
                    return;
                }
                // Polls every 100 ms for up to 600 rounds, about a minute, while the receive
                // handler fills dicGetPrintResult; the request's cmd replaces the one the handler
                // set on the collected reply.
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
                    Thread.Sleep(100);
                }
            }, ex =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;

        }

        /// <summary>
        /// 异步打印结果处理
        /// </summary>
        /// <param name="request"></param>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            // Builds the client-facing status for one notifyPrintResult message: a chunked job is
            // merged into its tracked progress, any other task is mapped from the message alone.
            var response = new NotifyPrintResponse()
            {
                cmd = "notifyPrintResult"
            };
            ServiceUtils.DoTryCatch("打印结果异步回传", () =>
            {
                var notifyResponse = JsonUtils.DeJson<Data.CainiaoCommand.NotifyPrintResult>(request.notifyData);
                if (notifyResponse == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                }
                else
                {
                    TaskMemoryRequest taskMemoryRequest = null;
                    // For state$1 the chunk number is 1 and the job is looked up under state; an
                    // id without $ leaves taskN at 0 and skips the lookup.
                    string[] taskArrs = notifyResponse.taskID.Split('$');
                    int taskN = 0;
                    if (taskArrs != null && taskArrs.Length > 1)
                    {
                        taskN = taskArrs[taskArrs.Length - 1].ToInt32();
                        string state = string.Join("$", taskArrs.Take(taskArrs.Length - 1));
                        lock (___LOCKTask___)
                        {
                            int taskIndex = this.taskMemoryRequests.FindIndex(z => z.state == state);
                            if (taskIndex >= 0)
                                taskMemoryRequest = this.taskMemoryRequests[taskIndex];
                        }
                    }
                    if (taskMemoryRequest != null)
                    {
                        if (notifyResponse.printStatus != null && notifyResponse.printStatus.Count > 0)
                        {
                            var index = 0;
                            // The nth printStatus entry updates document taskN ×
                            // TaskLogisticsCount + n of the job, so with 20 per chunk the first
                            // status of chunk 1 lands on entry 20; entries past the end of the
                            // list are ignored.
                            foreach (var t in notifyResponse.printStatus)
                            {
                                PrintStatus printStatus = GetStatus(notifyResponse.taskStatus, t.status);
                                int i = taskN * Settings.Default.TaskLogisticsCount + index++;
                                if (i < taskMemoryRequest.logistics.Count)
                                {
                                    taskMemoryRequest.logistics[i].status = printStatus;
                                    taskMemoryRequest.logistics[i].isSuccess = printStatus == PrintStatus.打印失败 ? false : true;
                                    taskMemoryRequest.logistics[i].isComplete = true;
                                    taskMemoryRequest.logistics[i].message = t.msg;
                                }
                            }
                        }

                        // Same rule as NotifyTaskMemoryStatus: all finished gives 打印完成, all failed
                        // 打印失败, some failed 部分完成, anything else 渲染中.
                        if (taskMemoryRequest.logistics.All(z => z.status != PrintStatus.无))
                        {
                            var isCompleteSuccess = taskMemoryRequest.logistics.All(z => z.status == PrintStatus.打印完成);
                            var isCompleteFailed = taskMemoryRequest.logistics.All(z => z.status == PrintStatus.打印失败);
                            var isPartFailed = taskMemoryRequest.logistics.Any(z => z.status == PrintStatus.打印失败);
                            response.state = taskMemoryRequest.state;
                            response.status = isCompleteSuccess ? PrintResultStatus.打印完成 : isCompleteFailed ? PrintResultStatus.打印失败 : isPartFailed ? PrintResultStatus.部分完成 : PrintResultStatus.渲染中;
                            response.logisticsResults = taskMemoryRequest.logistics.Select(p => new NotifyPrintResponse.LogiticsResult()
                            {
                                status = p.status,
                                isSuccess = p.isSuccess,
                                logisticsNo = p.logisticsNo,
                                message = p.message
                            }).ToList();
                            response.isSuccess = isCompleteFailed || isPartFailed ? false : true;
                            AddMemeryPrintResult(response);
                        }
                        else
                        {
                            response.state = taskMemoryRequest.state;
                            response.status = PrintResultStatus.打印中;
                            response.logisticsResults = taskMemoryRequest.logistics.Select(p => new NotifyPrintResponse.LogiticsResult()
                            {
                                status = p.status,
                                isSuccess = p.isSuccess,
                                logisticsNo = p.logisticsNo,
                                message = p.message
                            }).ToList();
                            response.isSuccess = true;
                            AddMemeryPrintResult(response);
                        }
                    }
                    else
                    {
                        // Task not tracked in memory: the status follows taskStatus alone, failed
                        // to 打印失败, rendered to 渲染中 and anything else to 打印完成, and the message
                        // falls back to the first document's msg when the task has none.
                        response.state = notifyResponse.taskID;
                        response.status = notifyResponse.taskStatus == "failed" ? PrintResultStatus.打印失败 :
                                        notifyResponse.taskStatus == "rendered" ? PrintResultStatus.渲染中 : PrintResultStatus.打印完成;
                        response.message = string.IsNullOrEmpty(notifyResponse.msg) ? notifyResponse.printStatus?[0].msg : notifyResponse.msg;
                        // Each document's status comes from GetStatus; a null printStatus leaves
                        // logisticsResults null.
                        response.logisticsResults = notifyResponse.printStatus?.Select(p =>
                        {
                            PrintStatus status = GetStatus(notifyResponse.taskStatus, p.status);
                            return new NotifyPrintResponse.LogiticsResult()
                            {
                                status = status,
                                isSuccess = status == PrintStatus.打印失败 ? false : true,
                                logisticsNo = p.documentID,
                                message = p.msg
                            };
                        }).ToList();
                        response.isSuccess = notifyResponse.taskStatus == "failed" ? false : true;
                        AddMemeryPrintResult(response);
                    }

                }
            }, ex =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 获取状态
        /// </summary>
        /// <param name="taskStatus"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        private PrintStatus GetStatus(string taskStatus, string status)
        {
            // A task-level rendered or failed status overrides every document status; otherwise
            // the document's own status decides: success gives 打印完成, failed or canceled 打印失败,
            // anything else stays 打印中.
            PrintStatus printStatus = PrintStatus.打印中;
            if (taskStatus == "rendered")
                printStatus = PrintStatus.渲染中;
            else if (taskStatus == "failed")
                printStatus = PrintStatus.打印失败;
            else
                switch (status)
                {
                    case "success": printStatus = PrintStatus.打印完成; break;
                    case "failed":
                    case "canceled":
                        printStatus = PrintStatus.打印失败; break;
                    default:

                        break;
                }
            return printStatus;
        }
        /// <summary>
        /// 设置打印机配置请求
        /// </summary>
        /// <param name="session">SuperWebSocket Session</param>
        /// <param name="request">消息对象</param>
        /// <returns></returns>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // The client's printer settings are forwarded as given, with a missing paperSize sent
            // as 0 by 0; the session is registered under the state so the receive handler can
            // route the setPrinterConfig reply back.
            var response = new SetPrinterConfigResponse() { cmd = "setPrinterConfig", state = request.state, printPlat = request.printPlat };
            DoTryCatch(request, "设置打印机配置", () =>
            {
                var jObj = new Data.CainiaoCommand.SetPrinterConfigRequest()
                {
                    cmd = "setPrinterConfig",
                    requestID = request.state,
                    version = "1.0",
                    printer = new Data.CainiaoCommand.SetPrinterConfigRequest.PrinterConfig()
                    {
                        name = request.printer.name,
                        needTopLogo = request.printer.needTopLogo,
                        needBottomLogo = request.printer.needBottomLogo,
                        horizontalOffset = request.printer.horizontalOffset,
                        verticalOffset = request.printer.verticalOffset,
                        forceNoPageMargins = request.printer.forceNoPageMargins,
                        paperSize = new Data.CainiaoCommand.SetPrinterConfigRequest.PrinterConfig.PaperInfo()
                        {
                            width = request.printer.paperSize == null ? 0 : request.printer.paperSize.width,
                            height = request.printer.paperSize == null ? 0 : request.printer.paperSize.height
                        }
                    }
                };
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
                var message = JsonUtils.ToJson(jObj);
                // isSuccess here follows SendMessage's result text; the service's own reply
                // arrives separately as a setPrinterConfig message.
                var result = socketClient.SendMessage(message, 5000);
                response.message = result;
                response.isSuccess = result == "SUCCESS" ? true : false;
            }, ex =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 校验菜鸟打印机是否连接
        /// </summary>
        /// <returns></returns>
        public bool IsConnect(int timeOut)
        {
            // Delegates to the socket client's check with the given timeout.
            return this.socketClient.IsConnected(timeOut);
        }

        /// <summary>
        /// 释放链接
        /// </summary>
        public void Dispose()
        {
            // Disposes the shared socket client that every command and reply goes through.
            this.socketClient.Dispose();
        }
    }
}
