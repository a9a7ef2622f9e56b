/*
 * Runs a local WebSocket service that takes JSON commands for printing, print-result queries,
 * printer listing and settings, starting and probing print apps, PDF merging, and MAC address and
 * version lookups. Start opens the server on the configured port. Its receive handler only queues
 * each session and message under a lock. A 10 ms timer then drains that queue one callback at a
 * time and hands each entry to DealReceivedMessage, which reads the cmd field and sends the
 * message to a helper. Most helpers fill a response inside ServiceUtils.DoTryCatch, so an
 * exception becomes isSuccess false with the exception text, and the reply goes back when the
 * session is still connected. Start must run before Stop, because Start creates the queue and the
 * timer that the drain loop uses and Stop disposes.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.Interface;
using EltaRia.Properties;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Spire.Pdf;
using SuperSocket.SocketBase;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Printing;
using System.Collections;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace EltaRia.TaskManager
{
    public class WebSocketManager
    {
        /// <summary>
        /// Queue entry that pairs the sending session with its raw JSON text, so the reply can go
        /// back to the same client when the message is handled later on a timer thread.
        /// </summary>
        public class ReveiverArgs
        {
            public WebSocketSession session { get; set; }
            public string receivedMessage { get; set; }
        }

        /// <summary>
        /// Plain WebSocket server that Start opens on Settings.Default.WsPort; its
        /// OnReceivedMessage event feeds MessageQueue.
        /// </summary>
        EltaRia.WebSocket.WebSocketServer socketServer;
        EltaRia.WebSocket.WebSocketServer wssSocketServer;
        readonly string wssCertificateFilePath = AppDomain.CurrentDomain.BaseDirectory + @"App_Data\galvelin.crt";
        /// <summary>
        /// Shared by the handlers for preview printing, result queries, printer settings and
        /// starting print apps; Stop disposes it.
        /// </summary>
        PrintManage printManage = new PrintManage();
        /// <summary>
        /// Guards MessageQueue, which the receive handler and the timer callback use from different
        /// threads.
        /// </summary>
        readonly object __LOCK__ = new object();
        /// <summary>
        /// Root folder for merged PDFs: DownloadAndMerge puts each batch's downloads in a
        /// timestamped subfolder here and writes the merged file next to that subfolder.
        /// </summary>
        string pdfSaveFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + @"App_Data\Pdf\");

        /// <summary>
        /// Command names compared with the request's cmd field. DealReceivedMessage lower-cases
        /// both sides, so "getPrint", "GETPRINT" and "getprint" all match the same branch.
        /// </summary>
        const string PrintCmdString = "print";
        const string PrintsCmdString = "prints";
        const string GetPrintCmdString = "getPrint";
        const string GetPrintResultsCmdString = "getPrintResults";
        const string GetPrintResultCmdString = "getPrintResult";
        const string NotifyPrintResultCmdString = "notifyPrintResult";
        const string GetPrintersCmdString = "getPrinters";
        const string SetPrinterConfigCmdString = "setPrinterConfig";
        const string StartPrintAppCmdString = "startPrintApp";
        const string testPrintPortCmdString = "testPrintPort";
        const string pdfMergeCmdString = "pdfMerge";
        const string getMacAddressCmdString = "getMacAddress";
        const string getVersionCmdString = "getVersion";

        /// <summary>
        /// Opens the listener first, then creates the queue and the timer, which fires first after
        /// 1000 ms and then every 10 ms. Any failure is logged and rethrown, so the caller learns
        /// that the service did not start.
        /// </summary>
        public void Start()
        {
            try
            {
                socketServer = new EltaRia.WebSocket.WebSocketServer();
                socketServer.OnReceivedMessage += tcpServer_OnReceivedMessage;
                socketServer.Start(Settings.Default.WsPort);

                MessageQueue = new Queue<ReveiverArgs>();
                timerBase = new System.Threading.Timer(timerBaseCallback, null, 1000, 10);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Sets beAbort first so a running drain loop stops before it takes the next message. Then
        /// it disposes the timer so no new callback starts, and last it releases printManage and
        /// stops whichever servers exist. Start must have run, because the timer is disposed
        /// without a null check.
        /// </summary>
        public void Stop()
        {
            beAbort = true;
            timerBase.Dispose();
            timerBase = null;
            if (printManage != null)
            {
                printManage.Dispose();
            }
            if (socketServer != null) { socketServer.Stop(); }
            if (wssSocketServer != null) { wssSocketServer.Stop(); }
        }

        /// <summary>
        /// Taken with Monitor.TryEnter in timerBaseCallback, so a timer tick that overlaps a
        /// running drain returns at once instead of waiting for it.
        /// </summary>
        readonly object __Timer__LOCK__ = new object();
        System.Threading.Timer timerBase;

        #region ------------定时器处理---
        /// <summary>
        /// Holds the thread that runs the current DoWork body; it is cleared when that body ends.
        /// </summary>
        protected Thread thdWorker = null;      //工作线程
        /// <summary>
        /// True while a DoWork body runs; a DoWork call that sees it true returns without doing
        /// anything.
        /// </summary>
        protected bool isInProgress = false;
        /// <summary>
        /// 工作队列
        /// </summary>
        protected Queue<ReveiverArgs> MessageQueue { get; set; }

        /// <summary>
        /// Set by Stop; the drain loop checks it before each dequeue.
        /// </summary>
        protected bool beAbort;
        /// <summary>
        /// 定时器调用的实际方法
        /// </summary>
        protected void DoWork(string caption, Action funWork, Action<Exception> funError = null,
            Action funFinaly = null, bool isSendSMSOnException = false)
        {
            // This is a plain flag check, not a lock; the timer lock in timerBaseCallback is what
            // keeps two drains apart.
            if (isInProgress) return;
            try
            {
                isInProgress = true;
                thdWorker = Thread.CurrentThread;
                funWork();
            }
            catch (System.Threading.ThreadAbortException)
            {
                //不管
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Warning, ex.ToString());
                if (funError != null)
                    funError(ex);
            }
            finally
            {
                isInProgress = false;
                thdWorker = null;
                if (funFinaly != null) funFinaly();
            }
        }
        #endregion

        /// <summary>
        /// Timer callback. It takes the timer lock without waiting, drains the whole queue through
        /// DoWork, then sleeps 10 ms while it still holds the lock. Errors are logged, and the lock
        /// is always released.
        /// </summary>
        private void timerBaseCallback(object state)
        {
            // The timer does not wait for a callback to end: one callback at a time drains the
            // queue, so messages are handled one by one in arrival order.
            if (!Monitor.TryEnter(__Timer__LOCK__))
            {
                return;
            }
            try
            {
                DoWork("收到指令消费", () =>
                {
                    // The count is read outside __LOCK__. Only this loop dequeues, and only one
                    // callback runs it at a time, so a count above zero cannot drop to zero before
                    // the Dequeue below.
                    while (!beAbort && MessageQueue.Count > 0)
                    {
                        if (beAbort) break;
                        ReveiverArgs reveiverArgs = null;
                        lock (__LOCK__)
                        {
                            reveiverArgs = MessageQueue.Dequeue();
                        }
                        if (reveiverArgs != null)
                        {
                            DealReceivedMessage(reveiverArgs.session, reveiverArgs.receivedMessage);
                        }
                    }
                });
                Thread.Sleep(10);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, ex.ToString());
            }
            finally
            {
                // Cleared here as well, so the flag is false every time the timer lock is
                // released.
                isInProgress = false;
                Monitor.Exit(__Timer__LOCK__);
            }
        }

        /// <summary>
        /// Runs on the server's receive path and only queues the message under __LOCK__. Parsing,
        /// printing, downloading and replying all happen later on the timer thread.
        /// </summary>
        private void tcpServer_OnReceivedMessage(WebSocketSession session, string receivedMessage)
        {
            lock (__LOCK__)
            {
                MessageQueue.Enqueue(new ReveiverArgs()
                {
                    session = session,
                    receivedMessage = receivedMessage
                });
            }
        }

        /// <summary>
        /// Parses the text once as BaseRequest to read cmd and state, then parses it again as the
        /// request type for that command. An unknown command gets an error reply that names it. Any
        /// exception, including bad JSON or a missing cmd, is answered with the exception message
        /// and logged as an error.
        /// </summary>
        private void DealReceivedMessage(WebSocketSession session, string receivedMessage)
        {
            try
            {

                BaseRequest request = JsonUtils.DeJson<BaseRequest>(receivedMessage);
                // A print that succeeds gets no reply from this branch; only a failure is sent. A
                // failure whose message contains the marker word checked below gets code 205.
                if (request.cmd.ToLower() == PrintCmdString.ToLower())
                {
                    PrintRequest printRequest = JsonUtils.DeJson<PrintRequest>(receivedMessage);
                    var response = Print(session, printRequest);
                    if (response != null && session != null && session.Connected&&!response.isSuccess)
                    {
                        if (response.message.Contains("重复"))
                        {
                            response.code = "205";
                        }
                        session.Send(JsonUtils.ToJson(response));
                    }
                }
                else if (request.cmd.ToLower() == PrintsCmdString.ToLower())
                {
                    PrintsRequest printRequest = JsonUtils.DeJson<PrintsRequest>(receivedMessage);
                    // Each item takes the batch's isWaitTaskComplete and is printed in list order.
                    // Null items are skipped, and each failing item gets its own reply, so one
                    // batch can send several messages.
                    foreach (var item in printRequest.printRequests)
                    {
                        if (item != null)
                        {
                            item.isWaitTaskComplete = printRequest.isWaitTaskComplete;
                            var response = Print(session, item);
                            if (response != null && session != null && session.Connected && !response.isSuccess)
                            {
                                if (response.message.Contains("重复"))
                                {
                                    response.code = "205";
                                }
                                session.Send(JsonUtils.ToJson(response));
                            }
                        }
                    }
                }
                else if (request.cmd.ToLower() == GetPrintCmdString.ToLower() || request.cmd.ToLower() == GetPrintResultCmdString.ToLower())
                {
                    GetPrintRequest printRequest = JsonUtils.DeJson<GetPrintRequest>(receivedMessage);
                    GetPrintResponse response = GetPrintResult(session, printRequest);
                    if (session != null && session.Connected)
                    {
                        session.Send(JsonUtils.ToJson(response));
                    }
                }
                else if (request.cmd.ToLower() == GetPrintResultsCmdString.ToLower())
                {
                    // Runs one Task per entry in taskList, all on the same session, and waits for
                    // all of them. Results are added in taskList order, so tasks A, B and C come
                    // back as [A, B, C] even if C finishes first. The batch is marked successful
                    // even when single queries failed; those failures show only inside
                    // taskResults.
                    GetPrintsRequest printsRequest = JsonUtils.DeJson<GetPrintsRequest>(receivedMessage);
                    List<Task<GetPrintResponse>> tasks = new List<Task<GetPrintResponse>>();
                    foreach (GetPrintRequest printRequest in printsRequest.taskList)
                    {
                        // The request goes in as the task's state object, so each task works on
                        // its own item.
                        Task<GetPrintResponse> responseTask = new Task<GetPrintResponse>((object info) =>
                        {
                            GetPrintRequest _printRequest = (GetPrintRequest)info;
                            return GetPrintResult(session, _printRequest);
                        }, printRequest);
                        tasks.Add(responseTask);
                        responseTask.Start();
                    }
                    // GetPrintResult catches its own exceptions, so waiting here does not throw
                    // for a failed query.
                    Task.WaitAll(tasks.ToArray());

                    GetPrintsResponse response = new GetPrintsResponse()
                    {
                        cmd = request.cmd,
                        isSuccess = true,
                        state = request.state,
                        taskResults = new List<GetPrintResponse>()
                    };
                    foreach (Task<GetPrintResponse> responseTask in tasks)
                    {
                        response.taskResults.Add(responseTask.Result);
                    }
                    if (session != null && session.Connected)
                    {
                        session.Send(JsonUtils.ToJson(response));
                    }
                }
                else if (request.cmd.ToLower() == GetPrintersCmdString.ToLower())
                {
                    // The printer list starts empty, so a machine with no printers still returns
                    // an empty list and not null. defaultPrinter, success and state are set only
                    // when the lookup does not throw.
                    GetPrintersResponse getPrintersResponse = new GetPrintersResponse()
                    {
                        cmd = GetPrintersCmdString,
                        printers = new List<GetPrintersResponse.Printer>()
                    };
                    ServiceUtils.DoTryCatch("获取打印机列表", () =>
                    {
                        List<string> printerList = PrinterHelper.GetPrintList();
                        if (printerList.Count > 0)
                        {
                            getPrintersResponse.printers = printerList.Select(p => new GetPrintersResponse.Printer()
                            {
                                name = p
                            }).ToList();
                        }
                        getPrintersResponse.defaultPrinter = PrinterHelper.GetDefaultPrinter();

                        getPrintersResponse.isSuccess = true;
                        getPrintersResponse.message = "SUCCESS";
                        getPrintersResponse.state = request.state;
                    }, (Exception ex) =>
                    {
                        getPrintersResponse.isSuccess = false;
                        getPrintersResponse.message = ex.ToString();
                    });

                    if (session != null && session.Connected)
                    {
                        session.Send(JsonUtils.ToJson(getPrintersResponse));
                    }

                }
                else if (request.cmd.ToLower() == SetPrinterConfigCmdString.ToLower())
                {
                    SetPrinterConfigRequest setPrinterConfigRequest = JsonUtils.DeJson<SetPrinterConfigRequest>(receivedMessage);
                    SetPrinterConfigResponse setPrinterConfigResponse = SetPrinterConfig(session, setPrinterConfigRequest);
                    // Like print, this command replies only on failure.
                    if (session != null && session.Connected && !setPrinterConfigResponse.isSuccess)
                    {
                        session.Send(JsonUtils.ToJson(setPrinterConfigResponse));
                    }
                }
                else if (request.cmd.ToLower() == StartPrintAppCmdString.ToLower())
                {
                    // Starts the requested print apps and saves the requested platforms in the
                    // setting handled below. The reply always echoes state and always carries
                    // isSuccess.
                    var startPrintAppResponse = new BaseResponse()
                    {
                        cmd = StartPrintAppCmdString,
                        state = request.state,
                    };
                    ServiceUtils.DoTryCatch("启动打印机", () =>
                    {
                        StartPrintAppRequest startPrintAppRequest = JsonUtils.DeJson<StartPrintAppRequest>(receivedMessage);
                        if (startPrintAppRequest.PrintPlats == null || startPrintAppRequest.PrintPlats.Count == 0)
                        {
                            startPrintAppResponse.isSuccess = false;
                            startPrintAppResponse.message = "请输入需要启动的平台值！";
                            return;
                        }
                        // Adds the numeric value of each requested platform to the comma-separated
                        // PowerOnPrintApps setting when it is missing, and saves only if something
                        // was added. For example, the setting "1,3" and the request [3,5] give
                        // "1,3,5", while the request [1] saves nothing.
                        var oldApps = Settings.Default.PowerOnPrintApps?.Split(',')?.ToList();
                        if (oldApps == null)
                        {
                            oldApps = new List<string>();
                        }
                        var needSave = false;
                        foreach (var v in startPrintAppRequest.PrintPlats)
                        {
                            if (!oldApps.Contains(((int)v).ToString()))
                            {
                                oldApps.Add(((int)v).ToString());
                                needSave = true;
                            }
                        }
                        if (needSave)
                        {
                            Settings.Default.PowerOnPrintApps = string.Join(",", oldApps);
                            Settings.Default.Save();
                        }
                        // StartPrintApp returns a null or empty string on success; any other text
                        // counts as failure and becomes the reply message.
                        var res = printManage.StartPrintApp(startPrintAppRequest.PrintPlats);
                        startPrintAppResponse.isSuccess = string.IsNullOrEmpty(res) ? true : false;
                        startPrintAppResponse.message = res;
                    }, (Exception ex) =>
                    {
                        startPrintAppResponse.isSuccess = false;
                        startPrintAppResponse.message = ex.ToString();
                    });

                    if (session != null && session.Connected)
                    {
                        session.Send(JsonUtils.ToJson(startPrintAppResponse));
                    }
                }
                else if (request.cmd.ToLower() == testPrintPortCmdString.ToLower())
                {
                    // Reports success at once if a process with the platform's first listed name
                    // is running. Otherwise it tries a WebSocket connection to the platform's port
                    // with a 3000 ms limit. Two platforms use their own paths, and all others use
                    // an empty path.
                    var testResponse = new BaseResponse()
                    {
                        cmd = testPrintPortCmdString,
                        state = request.state,
                        printPlat = request.printPlat,

                    };
                    ServiceUtils.DoTryCatch("启动打印机", () =>
                    {
                        BaseRequest testPort = JsonUtils.DeJson<BaseRequest>(receivedMessage);
                        var enu = MyDescriptionAttribute.GetAttribute(testPort.printPlat);
                        // AppProcessesNames can hold several names separated by '|', and only the
                        // first is checked; for "a|b" only "a" is looked up.
                        var processName = enu.AppProcessesNames.Split('|')[0];
                        if (!string.IsNullOrEmpty(processName) && Process.GetProcessesByName(processName).Length > 0)
                        {
                            testResponse.isSuccess = true;
                            testResponse.message = "SUCCESS";
                            return;
                        }
                        bool isConnedted = false;
                        if (testPort.printPlat == PrintPlatEnums.快手)
                        {
                            WebSocketClient client = new WebSocketClient(enu.WsPort, "/ks/printer");
                            isConnedted = client.JudgeIsConnected(3000);
                        }
                        else if (testPort.printPlat == PrintPlatEnums.美团)
                        {
                            WebSocketClient client = new WebSocketClient(enu.WsPort, "/websocket");
                            isConnedted = client.JudgeIsConnected(3000);
                        }
                        else
                        {
                            WebSocketClient client = new WebSocketClient(enu.WsPort, "");
                            isConnedted = client.JudgeIsConnected(3000);
                        }
                        testResponse.isSuccess = isConnedted ? true : false;
                        testResponse.message = isConnedted ? "SUCCESS" : "FAILED";
                    }, (Exception ex) =>
                    {
                        testResponse.isSuccess = false;
                        testResponse.message = ex.ToString();
                    });

                    if (session != null && session.Connected)
                    {
                        session.Send(JsonUtils.ToJson(testResponse));
                    }
                }
                else if (request.cmd.ToLower() == pdfMergeCmdString.ToLower())
                {
                    // PdfMerge reports its own errors in the response, so this command always
                    // replies when the session is connected.
                    var pdfMergeResponse = PdfMerge(session, receivedMessage);
                    if (session != null && session.Connected)
                    {
                        session.Send(JsonUtils.ToJson(pdfMergeResponse));
                    }
                }
                else if (request.cmd.ToLower() == getMacAddressCmdString.ToLower())
                {
                    var macResponse = GetMacAddress(session, receivedMessage);
                    if (session != null && session.Connected)
                    {
                        session.Send(JsonUtils.ToJson(macResponse));
                    }
                }
                else if (request.cmd.ToLower() == getVersionCmdString.ToLower())
                {
                    // Answers from settings alone, with no printing work, and echoes cmd and
                    // state.
                    var response = new GetVersionResponse()
                    {
                        isSuccess = true,
                        message = "",
                        state = request.state,
                        cmd = request.cmd,
                        version = Settings.Default.Version
                    };
                    if (session != null && session.Connected)
                    {
                        session.Send(JsonUtils.ToJson(response));
                    }
                }
                else
                {
                    // Unknown commands get an error that names the cmd and echoes state.
                    session.Send(JsonUtils.ToJson(new BaseResponse()
                    {
                        isSuccess = false,
                        message = string.Format("未知“{0}”的命令", request.cmd),
                        state = request.state,
                    }));
                }
                // Logged only after a branch finishes without throwing; a failed message logs the
                // exception in the catch block instead.
                LogHelper.WriteLog(LogLevel.Info, receivedMessage);
            }
            catch (Exception ex)
            {
                session.Send(JsonUtils.ToJson(new BaseResponse()
                {
                    isSuccess = false,
                    message = ex.Message.ToString()
                }));
                LogHelper.WriteLog(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Wraps printManage.GetPrint, whose response fully replaces the default one. The cmd and
        /// empty logisticsResults set here remain only when that call throws.
        /// </summary>
        private GetPrintResponse GetPrintResult(WebSocketSession session, EltaRia.Data.GetPrintRequest getPrintRequest)
        {
            var response = new GetPrintResponse()
            {
                cmd = WebSocketManager.GetPrintCmdString,
                logisticsResults = new List<GetPrintResponse.LogiticsResult>(),
            };
            ServiceUtils.DoTryCatch("查询打印结果", () =>
            {
                response = printManage.GetPrint(session, getPrintRequest.printPlat, getPrintRequest);
            }, (Exception ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// Rejects a request that has no task or no logistics entries, and fills an empty printer
        /// name with the system default printer. A preview request goes straight to
        /// printManage.Print, except for the five platform values listed below, which get an error
        /// saying preview is not supported. Any other request is queued in PrintCache with its
        /// session and answered at once.
        /// </summary>
        private PrintResponse Print(WebSocketSession session, PrintRequest printRequest)
        {
            var response = new PrintResponse()
            {
                cmd = WebSocketManager.PrintCmdString,
                logisticsResults = new List<PrintResponse.LogiticsResult>(),
            };
            ServiceUtils.DoTryCatch("打印", () =>
            {
                if (printRequest.task == null || printRequest.task.logistics == null || printRequest.task.logistics.Count == 0)
                {
                    response.isSuccess = false;
                    response.message = "打印项不能为空";
                    return;
                }
                response.state = printRequest.state;
                response.printPlat = printRequest.printPlat;
                if (string.IsNullOrEmpty(printRequest.task.printer))
                {
                    printRequest.task.printer = PrinterHelper.GetDefaultPrinter();
                }
                if (printRequest.task.preview)
                {
                    if (printRequest.printPlat == PrintPlatEnums.唯品会
                        || printRequest.printPlat == PrintPlatEnums.快手
                        || printRequest.printPlat == PrintPlatEnums.抖音
                        || printRequest.printPlat == PrintPlatEnums.视频号
                        || printRequest.printPlat == PrintPlatEnums.爱库存)
                    {
                        response.cmd = WebSocketManager.PrintCmdString;
                        response.state = printRequest.state;
                        response.isSuccess = false;
                        response.printPlat = printRequest.printPlat;
                        response.message = "平台“" + printRequest.printPlat.ToString() + "”暂不支持预览！！！";
                        return;
                    }

                    response = printManage.Print(session, printRequest.printPlat, printRequest);
                }
                else
                {
                    // The answer sent here only means the job was queued. It marks every logistics
                    // number as successful, one result for each entry, before any printing
                    // happens.
                    PrintCache.Enqueue(session, printRequest);
                    response.logisticsResults = printRequest.task.logistics.Select<PrintRequest.TaskRequest.LogisticsInfo, PrintResponse.LogiticsResult>(p => new PrintResponse.LogiticsResult()
                    {
                        isSuccess = true,
                        logisticsNo = p.logisticsNo
                    }).ToList();
                    response.cmd = WebSocketManager.PrintCmdString;
                    response.state = printRequest.state;
                    response.isSuccess = true;
                    response.message = "SUCCESS";
                }
            }, (Exception ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// Needs a printer object. A blank printer name becomes the system default, and a blank
        /// state gets a new GUID before the request goes to printManage. Its response replaces this
        /// one, so the state and printPlat copied here remain only if that call throws.
        /// </summary>
        private SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            var response = new SetPrinterConfigResponse()
            {
                cmd = WebSocketManager.SetPrinterConfigCmdString
            };
            ServiceUtils.DoTryCatch("设置打印机配置", () =>
            {
                if (request.printer == null)
                {
                    response.isSuccess = false;
                    response.message = "打印机配置不能为空";
                    return;
                }
                if (string.IsNullOrEmpty(request.printer.name))
                {
                    request.printer.name = PrinterHelper.GetDefaultPrinter();
                }

                response.state = request.state;
                response.printPlat = request.printPlat;
                if (string.IsNullOrEmpty(request.state))
                {
                    request.state = CoreUtils.GetGuid();
                }
                response = printManage.SetPrinterConfig(session, request.printPlat, request);
            }, (Exception ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// Fails with a message when no URLs are given. Otherwise a blank state gets a new GUID,
        /// the files are downloaded and merged, and pdfLocation holds the returned URL. Download
        /// and merge errors reach message through DoTryCatch.
        /// </summary>
        private PdfMergeResponse PdfMerge(WebSocketSession session, string receivedMessage)
        {
            var response = new PdfMergeResponse()
            {
                cmd = WebSocketManager.pdfMergeCmdString
            };
            ServiceUtils.DoTryCatch("设置打印机配置", () =>
            {
                PdfMergeRequest request = JsonUtils.DeJson<PdfMergeRequest>(receivedMessage);
                if (request.pdfs == null || request.pdfs.Count == 0)
                {
                    response.isSuccess = false;
                    response.message = "合并文件url不能为空";
                    return;
                }
                if (string.IsNullOrEmpty(request.state))
                {
                    request.state = CoreUtils.GetGuid();
                }
                response.state = request.state;
                response.printPlat = request.printPlat;

                response.pdfLocation = DownloadAndMerge(request.pdfs);
                response.isSuccess = true;
            }, (Exception ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// Echoes state and printPlat and returns ComputerIDHelper.MacId() as macAddress; an
        /// exception becomes isSuccess false with its text.
        /// </summary>
        private GetMacAddressResponse GetMacAddress(WebSocketSession session, string receivedMessage)
        {
            var response = new GetMacAddressResponse()
            {
                cmd = WebSocketManager.getMacAddressCmdString
            };
            ServiceUtils.DoTryCatch("MAC", () =>
            {
                var request = JsonUtils.DeJson<BaseRequest>(receivedMessage);
                response.state = request.state;
                response.printPlat = request.printPlat;
                response.macAddress = ComputerIDHelper.MacId();
                response.isSuccess = true;
            }, (Exception ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }

        /// <summary>
        /// Names the batch after the current time, down to milliseconds, in the yyyyMMddHHmmssfff
        /// format. It downloads each URL, in list order, into a folder named after the batch. Then
        /// it copies every page of every file, in the same order, into one PDF next to that folder
        /// and returns a URL built from the batch name.
        /// </summary>
        private string DownloadAndMerge(List<string> downloadUrls)
        {
            var folder = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var filefolder = Path.Combine(pdfSaveFolder + folder + "\\");
            if (!Directory.Exists(filefolder)) Directory.CreateDirectory(filefolder);
            string mergeFile = Path.Combine(pdfSaveFolder + folder + ".pdf");
            var fileList = new List<string>();
            foreach (var url in downloadUrls)
            {
                // The index keeps apart two URLs whose file names are the same.
                string file = fileList.Count + "_" + Path.GetFileName(url);
                // For example, the second download of a URL ending in a.pdf is saved as 1_a.pdf
                // inside the batch folder.
                string tmpfile = filefolder + file;
                var fp = Path.Combine(tmpfile);
                using (var response = HttpUtils.GetResponse(url))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        //创建本地文件写入流
                        byte[] bytes = new byte[1024 * 10];
                        using (FileStream fileStream = System.IO.File.Open(fp, FileMode.Create))
                        {
                            int dsize = 0;
                            // Copies in 10240-byte chunks until Read returns 0 at the end of the
                            // stream; only dsize bytes of each chunk are written.
                            while ((dsize = stream.Read(bytes, 0, 1024 * 10)) != 0)
                            {
                                fileStream.Write(bytes, 0, dsize);
                            }
                        }
                    }
                }
                fileList.Add(fp);
            }
            // Lets iTextSharp open PDFs that carry owner-password restrictions. This is a static
            // setting, so it stays on for every later PdfReader in the process.
            iTextSharp.text.pdf.PdfReader.AllowOpenWithFullPermissions = true;
            iTextSharp.text.Document doc = new iTextSharp.text.Document();
            // PdfCopy takes pages over as imported pages without rendering them again; the merged
            // file is created, or overwritten, at mergeFile.
            PdfCopy writer = new PdfCopy(doc, new System.IO.FileStream(mergeFile, System.IO.FileMode.Create));
            doc.Open();
            for (int i = 0; i < fileList.Count; i++)
            {
                PdfReader reader = new PdfReader(fileList[i]);
                int n = reader.NumberOfPages;
                // PDF page numbers start at 1, so j runs from 1 to NumberOfPages inclusive.
                for (int j = 1; j <= n; j++)
                {
                    doc.NewPage();
                    PdfImportedPage page = writer.GetImportedPage(reader, j);
                    writer.AddPage(page);
                }
                // Writes out what is still pending from this reader before it is closed, so the
                // source file is no longer needed for the merge.
                writer.FreeReader(reader);
                reader.Close();
            }
            doc.Close();

            // The URL uses only the batch name under a web root on port 8100 of the local machine,
            // while the file itself is stored in pdfSaveFolder.
            return "http://127.0.0.1:8100/" + folder + ".pdf";
        }
    }
}
