/*
 * Connects client sessions to the platform's local print service through a WebSocket client.
 * Print, SetPrinterConfig and GetPrintResult turn client requests into JSON commands and send
 * them. Print and SetPrinterConfig first register the client session under the request state.
 * SocketClient_dealReceivedMessage receives the service's replies and notifications, builds
 * response objects and forwards them to the session registered under the same state. Task-status
 * replies go into a cache that GetPrintResult polls instead. Three dictionaries are shared between
 * callers and the receive handler, each behind its own lock, and print replies that carry several
 * documents are merged into one local PDF.
 */
using EltaRia.Core;
using EltaRia.Data;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace EltaRia.Interface
{
    public class XhsPrint : BasePrint, IPrint, IDisposable
    {
        /// <summary>
        /// Link to the platform's local print service. It is created and connected in the
        /// constructor, used by every send and released by Dispose.
        /// </summary>
        private WebSocketClient socketClient;

        public override PrintPlatEnums PrintPlat => PrintPlatEnums.小红书;

        /// <summary>
        /// Port 14528 is used unless the description attribute on the PrintPlat value supplies a
        /// WsPort, in which case that value wins.
        /// </summary>
        public override int PlatPort
        {
            get
            {
                int port = 14528;
                var attr = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (attr != null)
                {
                    port = attr.WsPort;
                }
                return port;
            }
        }

        public XhsPrint()
        {
            // The handler is attached before ConnectServer is called, so the receive path is in
            // place when the connection opens.
            socketClient = new WebSocketClient(PlatPort, "");
            socketClient.dealReceivedMessage += SocketClient_dealReceivedMessage;
            socketClient.ConnectServer();
        }

        public override bool IsConnected => socketClient.IsConnect;

        /// <summary>
        /// Maps a request state, which is sent to the platform as requestID or taskID, to the
        /// client session waiting for replies. It is guarded by ___LOCK___. Print and
        /// SetPrinterConfig add entries, and the receive handler looks them up and removes them.
        /// </summary>
        Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>() { };

        /// <summary>
        /// 用于锁定线程
        /// </summary>
        private object ___LOCK___ = new object();

        /// <summary>
        /// 线程锁，用于访问物流映射
        /// </summary>
        private object ___LOCKLogistics___ = new object();

        /// <summary>
        /// 打印任务与物流任务的映射关系
        /// </summary>
        private Dictionary<string, List<string>> dicTaskLogistics = new Dictionary<string, List<string>>() { };

        /// <summary>
        /// 线程锁，用于访问打印结果
        /// </summary>
        private object ___LockGetPrintResult___ = new object();

        /// <summary>
        /// 获取打印结果缓存
        /// </summary>
        private Dictionary<string, GetPrintResponse> dicGetPrintResult = new Dictionary<string, GetPrintResponse>() { };


        /// <summary>
        /// The cmd field picks a branch that builds toRet. isSendSocket decides whether toRet is
        /// forwarded to the client at all. isKeepSocket decides whether the session stays
        /// registered after a successful non-print reply.
        /// </summary>
        private void SocketClient_dealReceivedMessage(string receivedMessage)
        {
            BasePrint.DealMessageTryCatch(this.PrintPlat + "收到通知", receivedMessage, () =>
            {
                // Only cmd is read from this parse; each branch deserializes the message again
                // into its own shape.
                var response = JsonUtils.DeJson<Data.XHSCommand.BaseResponse>(receivedMessage);

                Data.BaseResponse toRet = null;
                bool isSendSocket = true;
                bool isKeepSocket = true;
                if (response.cmd == "notifyPrintResult")
                {
                    toRet = this.NotifyPrint(new NotifyPrintRequest() { notifyData = receivedMessage, printPlat = PrintPlatEnums.菜鸟 });
                    toRet.PlatResponse = receivedMessage;
                    // A rendered-stage notice is intermediate, so the session is kept for the
                    // later final notice. Any other status lets the session be removed after
                    // forwarding.
                    if (((NotifyPrintResponse)toRet).status == PrintResultStatus.渲染中)
                    {
                        isKeepSocket = false;
                    }
                }
                else if (response.cmd == "print")
                {
                    var retPrint = JsonUtils.DeJson<Data.CainiaoCommand.PrintResponse>(receivedMessage);
                    string previewUrl = retPrint.previewURL;
                    // A single response keeps the platform's own previewURL. Only two or more
                    // responses are downloaded and merged; for example, three responses with two
                    // URLs each give one merged PDF built from six files.
                    if (retPrint.responses != null && retPrint.responses.Count > 1)
                    {
                        var list = new List<string>();
                        retPrint.responses.ForEach(z =>
                        {
                            if (z.urls != null && z.urls.Count > 0)
                            {
                                list.AddRange(z.urls);
                            }
                        });
                        previewUrl = DownloadAndMerge(list);
                    }
                    var logistics = new List<string>();
                    // dicTaskLogistics, guarded by ___LOCKLogistics___, holds the logistics
                    // numbers Print recorded for this taskID, so each number gets its own result
                    // line. An unknown taskID gives an empty list.
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics.ContainsKey(retPrint.taskID))
                        {
                            logistics = dicTaskLogistics[retPrint.taskID];
                        }
                    }

                    // state carries the taskID, so the session lookup below finds the client that
                    // called Print with that state.
                    toRet = new Data.PrintResponse()
                    {
                        cmd = "print",
                        state = retPrint.taskID,
                        previewURL = previewUrl,
                        message = retPrint.msg,
                        isSuccess = retPrint.status == "success",
                        status = retPrint.status == "success" ? Core.PrintResultStatus.打印中 : Core.PrintResultStatus.打印失败,
                        logisticsResults = logistics?.Select(z => new Data.PrintResponse.LogiticsResult()
                        {
                            isSuccess = retPrint.status == "success",
                            message = string.IsNullOrEmpty(retPrint.msg) ? retPrint.status : retPrint.msg,
                            logisticsNo = z,
                            status = retPrint.status == "success" ?  Core.PrintStatus.打印中:Core.PrintStatus.打印失败
                        }).ToList(),
                        PlatResponse = receivedMessage
                    };

                    AddMemeryPrintResult((Data.PrintResponse)toRet);

                    // A successful print with no preview has nothing new for the client, so
                    // nothing is sent and the session stays registered for the later
                    // notifyPrintResult.
                    if(toRet.isSuccess && string.IsNullOrEmpty(previewUrl))
                    {
                        isSendSocket = false;
                    }
                }
                else if (response.cmd == "setPrinterConfig")
                {
                    //设置打印机配置结果
                    var retSetPrinterConfig = JsonUtils.DeJson<Data.CainiaoCommand.SetPrinterConfigResponse>(receivedMessage);
                    // state is the requestID that SetPrinterConfig registered. Because this is a
                    // non-print reply, the session is dropped once it is sent.
                    toRet = new Data.SetPrinterConfigResponse()
                    {
                        cmd = "setPrinterConfig",
                        state = retSetPrinterConfig.requestID,
                        message = retSetPrinterConfig.msg,
                        isSuccess = retSetPrinterConfig.status == "success",
                        PlatResponse = receivedMessage
                    };
                }
                else if (response.cmd == "getTaskStatus")
                {
                    var retTask = JsonUtils.DeJson<Data.CainiaoCommand.GetTaskStatusResponse>(receivedMessage);
                    var getPrintResponse = new GetPrintResponse()
                    {
                        cmd = "getPrintResult",
                        state = retTask.requestID,
                        message = retTask.msg,
                        isSuccess = retTask.status == "success",
                        PlatResponse = receivedMessage
                    };

                    // Only the first printStatus entry is read. When that entry or its
                    // detailStatus is missing, the task is reported as not found and failed.
                    if (retTask.printStatus != null && retTask.printStatus.Count > 0 && retTask.printStatus[0].detailStatus != null)
                    {
                        var logiticsResults = retTask.printStatus[0].detailStatus?.Select(z => new GetPrintResponse.LogiticsResult()
                        {
                            logisticsNo = z.documentID,
                            status = z.status == "success" ? PrintStatus.打印完成 : (z.status == "failed" ? PrintStatus.打印失败 : PrintStatus.打印中),
                            isSuccess = z.status != "failed",
                            message = z.msg,
                            state = retTask.printStatus[0].taskID
                        }).ToList();
                        getPrintResponse.logisticsResults = logiticsResults;
                        // All documents complete gives complete, all failed gives failed, and
                        // anything else is printing. For example, one success and one failed
                        // document give 打印中. An empty detail list counts as complete because All
                        // is true on no items.
                        getPrintResponse.status = logiticsResults.All(z => z.status == PrintStatus.打印完成) ? PrintResultStatus.打印完成 : (logiticsResults.All(z => z.status == PrintStatus.打印失败) ? PrintResultStatus.打印失败 : PrintResultStatus.打印中);
                    }
                    else
                    {
                        getPrintResponse.status = PrintResultStatus.打印失败;
                        getPrintResponse.isSuccess = false;
                        getPrintResponse.message = "未找到该任务";
                    }

                    // The result is cached under its requestID, guarded by
                    // ___LockGetPrintResult___ and replacing any earlier entry, so that the
                    // polling loop in GetPrintResult can pick it up.
                    lock (___LockGetPrintResult___)
                    {
                        if (dicGetPrintResult == null)
                        {
                            dicGetPrintResult = new Dictionary<string, GetPrintResponse>() { };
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
                }

                WebSocketSession printSession = null;
                // The getTaskStatus branch leaves toRet null, so its result reaches the client
                // only through the cache read by GetPrintResult, never through this session send.
                if (toRet != null)
                {
                    lock (___LOCK___)
                    {
                        DicPrintSession.TryGetValue(toRet.state, out printSession);
                    }
                }
                if (printSession != null && isSendSocket)
                {
                    LogHelper.WriteLog(LogLevel.Info, this.PrintPlat.ToString() + "-" + toRet.cmd + "回传: " + JsonUtils.ToJson(toRet));
                    // The reply is logged even when the session has dropped; a closed session
                    // simply misses the send.
                    if (printSession.Connected)
                    {
                        printSession.Send(JsonUtils.ToJson(toRet));
                    }
                    // Successful print replies keep the session so later notifications for the
                    // same state can reach it. Any failure drops the session. Other successful
                    // replies drop it unless they were rendered-stage notices.
                    if ((toRet.cmd != "print" && isKeepSocket) || !toRet.isSuccess)
                    {
                        lock (___LOCK___)
                        {
                            if (DicPrintSession.ContainsKey(toRet.state))
                            {
                                DicPrintSession.Remove(toRet.state);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="request"></param>
        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            // The returned response only says whether the command was sent. The print outcome
            // arrives later through the receive handler on the same session.
            PrintResponse response = new PrintResponse() { cmd = "print", state = request.state, printPlat = this.PrintPlat };
            BasePrint.DoTryCatch(request, "打印", () =>
            {
                // requestID and taskID both take request.state, which is how replies are matched
                // back. A zero value means unset: firstDocumentNumber becomes 1 and
                // totalDocumentCount becomes the number of logistics entries, so three entries
                // with a total of 0 send 1 and 3. The documents Select is deferred, so each
                // printDataJson is parsed when the request is serialized, still inside the try.
                Dictionary<string, object> printInfo = new Dictionary<string, object>()
                {
                    {"cmd","print" },
                    {"requestID",request.state},
                    {"version","1.0" },
                    {
                        "task",new Dictionary<string,object>()
                        {
                            {"taskID",request.state },
                            {"preview",request.task.preview },
                            {"printer",request.task.printer },
                            {"previewType","pdf" },
                            {"firstDocumentNumber",request.task.firstDocumentNumber == 0 ? 1:request.task.firstDocumentNumber },
                            {"totalDocumentCount",request.task.totalDocumentCount == 0 ? request.task.logistics.Count:request.task.totalDocumentCount },
                            {"documents",request.task.logistics.Select(p=> JsonUtils.DeJson<object>(p.printDataJson)) }
                        }
                    }
                };

                // Records which logistics numbers belong to this task so the print reply can
                // report each one. A repeated state keeps the first list.
                if (request.task.logistics.Count > 0)
                {
                    lock (___LOCKLogistics___)
                    {
                        if (dicTaskLogistics == null)
                        {
                            dicTaskLogistics = new Dictionary<string, List<string>>() { };
                        }
                        if (!dicTaskLogistics.ContainsKey(request.state))
                        {
                            dicTaskLogistics.Add(request.state, request.task.logistics.Select(z => z.logisticsNo).ToList());
                        }
                    }
                }

                //加入回传集合
                lock (___LOCK___)
                {
                    // The session is registered before the command is sent, so a fast reply still
                    // finds it. A repeated state replaces the older session.
                    if (DicPrintSession.ContainsKey(request.state))
                    {
                        DicPrintSession[request.state] = session;
                    }
                    else
                    {
                        DicPrintSession.Add(request.state, session);
                    }
                }

                //发送打印命令
                string requestJson = JsonUtils.ToJson(printInfo);
                LogHelper.WriteLog(LogLevel.Info, request.printPlat.ToString() + ": 请求: " + requestJson);
                // Only the exact string "SUCCESS" counts as sent. Any other return value becomes
                // the message and sets code to connect_faild.
                string sendResult = socketClient.SendMessage(requestJson, 5 * 1000, false);

                response.message = sendResult;
                response.isSuccess = sendResult == "SUCCESS" ? true : false;
                response.code = sendResult == "SUCCESS" ? "" : "connect_faild";
                AddMemeryPrintResult(response);

            }, (ex) =>
            {
                // An exception inside the action marks the response failed and carries the
                // exception text.
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 获取打印结果
        /// </summary>
        /// <param name="request"></param>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // These defaults are what the caller receives when no task status arrives in time.
            GetPrintResponse response = new GetPrintResponse() { cmd = request.cmd, state = request.state, isSuccess = false, message = "任务不存在" };
            BasePrint.DoTryCatch(request, "获取打印结果", () =>
            {
                Dictionary<string, object> getTaskInfo = new Dictionary<string, object>()
                 {
                     {"cmd","getTaskStatus" },
                     {"requestID",request.state},
                     {"version","1.0" },
                     {"taskID",new List<string>{request.state} }
                 };

                //发送查询任务状态命令
                string sendResult = socketClient.SendMessage(JsonUtils.ToJson(getTaskInfo), 5 * 1000, false);
                // If the query could not be sent there is nothing to wait for. The send result is
                // returned at once with isSuccess false and code connect_faild.
                if (sendResult != "SUCCESS")
                {
                    response.message = sendResult;
                    response.isSuccess = sendResult == "SUCCESS" ? true : false;
                    response.code = sendResult == "SUCCESS" ? "" : "connect_faild";
                    return;
                }

                // Polls the cache filled by the receive handler 600 times with a 100 ms sleep
                // between checks. The wait therefore lasts about 60 seconds at most before the
                // default response built above is returned.
                for (int i = 0; i < 10 * 60; i++)
                {
                    lock (___LockGetPrintResult___)
                    {
                        if (dicGetPrintResult.ContainsKey(request.state))
                        {
                            // The cached entry is taken and removed, so a later query waits for a
                            // fresh status. Its cmd is reset to the caller's command because the
                            // handler stored it as getPrintResult.
                            response = dicGetPrintResult[request.state];
                            dicGetPrintResult.Remove(request.state);
                            response.cmd = request.cmd;
                            break;
                        }
                    }
                    Thread.Sleep(100);
                }

            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 解析打印结果通知
        /// </summary>
        /// <param name="request"></param>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            // logisticsResults starts as an empty list, so a notice that fails to parse still
            // carries a non-null list.
            NotifyPrintResponse response = new NotifyPrintResponse() { cmd = "notifyPrintResult", printPlat = this.PrintPlat, logisticsResults = new List<NotifyPrintResponse.LogiticsResult>() };
            ServiceUtils.DoTryCatch(this.PrintPlat.ToString() + "获取打印结果", () =>
            {
                //获取通知的打印结果
                var notifyResponse = JsonUtils.DeJson<Data.XHSCommand.NotifyPrintResult>(request.notifyData);
                if (notifyResponse == null)
                {
                    response.isSuccess = false;
                    response.message = "数据异常！";
                    response.status = PrintResultStatus.打印失败;
                    return;
                }
                response.state = notifyResponse.taskID;
                // A task status of "failed" maps to 打印失败 and "rendered" to 渲染中. Any other value,
                // including a missing one, maps to 打印完成.
                response.status = notifyResponse.taskStatus == "failed" ? PrintResultStatus.打印失败 : (notifyResponse.taskStatus == "rendered" ? PrintResultStatus.渲染中 : PrintResultStatus.打印完成);

                // A missing printStatus leaves logisticsResults null.
                response.logisticsResults = notifyResponse.printStatus?.Select(p =>
                {
                    var status = GetStatus(notifyResponse.taskStatus, p.status);
                    return new NotifyPrintResponse.LogiticsResult()
                    {
                        status = status,
                        isSuccess = status != PrintStatus.打印失败,
                        logisticsNo = p.documentID,
                        message = p.msg
                    };
                }).ToList();

                // isSuccess reflects only the task level, so a rendered task counts as successful
                // here even though printing has not finished.
                response.isSuccess = notifyResponse.taskStatus != "failed";

                AddMemeryPrintResult(response);

            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// 获取打印状态
        /// </summary>
        /// <param name="taskStatus">任务状态</param>
        /// <param name="status">单子状态</param>
        /// <returns></returns>
        private PrintStatus GetStatus(string taskStatus,string status)
        {
            // Task-level states win over document states: rendered or failed applies to every
            // document. Otherwise a document's success means complete, failed or canceled means
            // failed, and any other value means still printing.
            var toRet = PrintStatus.打印中;
            if(taskStatus == "rendered")
            {
                toRet = PrintStatus.渲染中;
            }
            else if(taskStatus == "failed")
            {
                toRet = PrintStatus.打印失败;
            }
            else
            {
                toRet = status == "success" ? PrintStatus.打印完成 : ((status == "failed" || status == "canceled") ? PrintStatus.打印失败 : PrintStatus.打印中);

            }
            return toRet;
        }


        /// <summary>
        /// Root folder for downloaded and merged PDFs. Each merge downloads into a timestamp
        /// subfolder and writes the merged file beside that subfolder.
        /// </summary>
        private string pdfSaveFolder =Path.Combine( AppDomain.CurrentDomain.BaseDirectory + "\\App_Data\\Pdf\\");

        /// <summary>
        /// 下载并合并
        /// </summary>
        /// <param name="downloadUrls"></param>
        private string DownloadAndMerge(List<string> downloadUrls)
        {
            //按时间生成合并名称
            string timeKey = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            // The millisecond timestamp names both the download subfolder and the merged file, so
            // the two stay paired on disk.
            var downSavePath = Path.Combine(pdfSaveFolder + timeKey + "\\");

            if (!Directory.Exists(downSavePath))
            {
                Directory.CreateDirectory(downSavePath);
            }

            //预览地址
            var filejoinPath = Path.Combine(pdfSaveFolder + timeKey + ".pdf");

            //存储待合并的文件路径
            var lstPath = new List<string>();
            // Files are downloaded one after another in URL order, and that order becomes the page
            // order of the merged PDF.
            foreach (var iUrl in downloadUrls)
            {
                // The local file name is taken from the URL path, after the URL's index, so two
                // URLs ending in the same name write to files of their own.
                var fileName = lstPath.Count + "_" + Path.GetFileName(iUrl);
                var fileCurPath = downSavePath + fileName;

                using (HttpWebResponse r = Core.HttpUtils.GetResponse(iUrl))
                {
                    using (Stream so = r.GetResponseStream())
                    {
                        //存储文件
                        //创建本地文件写入流
                        byte[] nbytes = new byte[10 * 1024];
                        //创建文件写入流
                        using (FileStream fs = System.IO.File.Open(fileCurPath, FileMode.OpenOrCreate))
                        {
                            int nReadSize = 0;

                            // Copies the response body in 10 KB chunks until Read returns 0 at the
                            // end of the stream.
                            while ((nReadSize = so.Read(nbytes, 0, 10 * 1024)) != 0)
                            {
                                fs.Write(nbytes, 0, nReadSize);
                            }
                        }
                    }
                }

                lstPath.Add(fileCurPath);
            }

            using (Document document = new Document())
            {
                // This static iText flag lets PdfReader open PDFs that carry owner-password
                // restrictions, and it applies to the whole process.
                PdfReader.AllowOpenWithFullPermissions = true;
                using (PdfCopy copy = new PdfCopy(document, new System.IO.FileStream(filejoinPath, FileMode.Create)))
                {
                    document.Open();
                    for (int i = 0; i < lstPath.Count; i++)
                    {
                        PdfReader reader = new PdfReader(lstPath[i]);
                        int n = reader.NumberOfPages;
                        // iText pages are numbered from 1, so j runs from 1 to NumberOfPages
                        // inclusive and every page of every file is appended.
                        for (int j = 1; j <= n; j++)
                        {
                            document.NewPage();
                            PdfImportedPage importPage = copy.GetImportedPage(reader, j);
                            copy.AddPage(importPage);
                        }
                        // FreeReader lets the copy release the data it holds for this reader
                        // before the reader is closed, so memory does not build up file after
                        // file.
                        copy.FreeReader(reader);
                        reader.Close();
                    }
                    document.Close();
                }
            }

            // The returned URL names the merged file on loopback port 8100 rather than giving its
            // disk path, and it replaces the platform's previewURL.
            return "http://127.0.0.1:" + "8100" + "/" + timeKey + ".pdf";
        }


        /// <summary>
        /// 设置打印机配置
        /// </summary>
        /// <param name="request"></param>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            // printPlat echoes the request's value rather than this class's PrintPlat.
            SetPrinterConfigResponse response = new SetPrinterConfigResponse() { cmd = "setPrinterConfig", state = request.state, printPlat = request.printPlat };
            BasePrint.DoTryCatch(request, "设置打印机配置", () =>
            {
                var vRequest = new Data.CainiaoCommand.SetPrinterConfigRequest()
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
                            width = request.printer.paperSize.width,
                            height = request.printer.paperSize.height
                        }
                    }
                };

                //加入回传集合
                lock (___LOCK___)
                {
                    // As in Print, the session is registered before sending so the
                    // setPrinterConfig reply can be routed to it.
                    if (DicPrintSession.ContainsKey(request.state))
                    {
                        DicPrintSession[request.state] = session;
                    }
                    else
                    {
                        DicPrintSession.Add(request.state, session);
                    }
                }

                //发送设置命令
                string sendResult = socketClient.SendMessage(JsonUtils.ToJson(vRequest), 5 * 1000, false);
                response.message = sendResult;
                // Unlike Print, no code is set when the send fails.
                response.isSuccess = sendResult == "SUCCESS" ? true : false;

            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }


        /// <summary>
        /// Takes a timeout and asks the socket client, while IsConnected reads its current flag.
        /// </summary>
        public bool IsConnect(int timeOut)
        {
            return socketClient.IsConnected(timeOut);
        }

        /// <summary>
        /// Releases only the socket client; the session and cache dictionaries are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            this.socketClient.Dispose();
        }
    }
}
