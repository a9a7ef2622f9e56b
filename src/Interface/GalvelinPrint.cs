/*
 * Prints waybill files for the 万里牛 platform by downloading each logistics entry's file over HTTP
 * and handing the bytes to PrintHelper for a local printer. Print checks the task and the printer,
 * then either passes the request to a preview service or runs the download-and-print loop. During
 * that loop it pushes progress messages to the caller's WebSocketSession (打印中, per-item results,
 * 渲染中, then the final status) and records the final state with AddMemeryPrintResult.
 * SetPrinterConfig maps a request state to its session under ___LOCK___. The page-size handlers
 * share m_CurrentPage and PageSizes across PrintDocument events.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.PrintHelp;
using RestSharp;
using SuperSocket.SocketBase;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace EltaRia.Interface
{
    /// <summary>
    /// 下载面单文件并直接打印
    /// </summary>
    public class GalvelinPrint : BasePrint, IPrint
    {
        /// <summary>
        /// Per-page sizes read by PrintDocument_QueryPageSettings at index m_CurrentPage - 1; it
        /// must be non-null whenever that handler runs.
        /// </summary>
        private IList<SizeF> PageSizes;

        public override PrintPlatEnums PrintPlat => PrintPlatEnums.万里牛;

        /// <summary>
        /// Uses the WebSocket port from the attribute on the PrintPlat enum value, and falls back
        /// to 30001 when GetAttribute returns null.
        /// </summary>
        public override int PlatPort
        {
            get
            {
                int port = 30001;
                var att = MyDescriptionAttribute.GetAttribute(this.PrintPlat);
                if (att != null)
                {
                    return att.WsPort;
                }
                return port;
            }
        }

        /// <summary>
        /// Maps a request's state key to the session that sent it; writes to it happen only inside
        /// lock (___LOCK___), and a repeated key replaces the stored session.
        /// </summary>
        Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();
        public class SendRequest
        {
            public WebSocketSession Session { get; set; }
            public PrintRequest Request { get; set; }
        }
        object ___LOCK___ = new object();

        /// <summary>
        /// Appended directly to BaseDirectory by string interpolation, so its leading and trailing
        /// slashes supply the separators around the date folder.
        /// </summary>
        public readonly string saveFolderPath = "/App_Data/Pdf/";

        Dictionary<string, PrintResultStatus> dicPrintResultStatus = new Dictionary<string, PrintResultStatus>();

        public GalvelinPrint()
        {

        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public override bool IsConnected => true;

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            // Starts as a "print" reply; the normal path switches cmd to "notifyPrintResult"
            // before the first progress message.
            PrintResponse response = new PrintResponse()
            {
                cmd = "print",
                state = request.state,
                printPlat = this.PrintPlat
            };

            // The first lambda does the work; the second receives any exception it throws, so
            // every failure in it ends in the error reply below.
            DoTryCatch(request, "打印", () =>
            {

                // A null task or an empty logistics list only sets the returned response; nothing
                // is sent to the session on this path.
                if (request.task == null || request.task.logistics == null || request.task.logistics.Count == 0)
                {
                    response.isSuccess = false;
                    response.message = "打印单内容不能为空";
                    return;
                }

                //查询打印机
                var printerList = PrinterHelper.GetPrintList();
                // A null or empty printer name passes this check; only a named printer missing
                // from the installed list is rejected.
                if (!string.IsNullOrEmpty(request.task.printer) && !printerList.Contains(request.task.printer))
                {
                    response.isSuccess = false;
                    response.message = "无效的打印机！";
                    return;
                }
                // Path.Combine with a single element returns it unchanged, so the folder is
                // BaseDirectory + saveFolderPath + today's date in yyyyMMdd form; it is created if
                // missing.
                string saveFolderParth = Path.Combine(new String[] { $@"{AppDomain.CurrentDomain.BaseDirectory}{this.saveFolderPath}{DateTime.Now.ToString("yyyyMMdd")}" });
                if (!Directory.Exists(saveFolderParth))
                {
                    Directory.CreateDirectory(saveFolderParth);
                }

                // Preview is handed entirely to BasePrintService with the same session and
                // request, and success is reported once PreView returns, without any of the
                // progress messages below.
                if (request.task.preview)
                {
                    PrintUtils.BasePrintService bp = new PrintUtils.BasePrintService(session, request);
                    bp.PreView();
                    response.isSuccess = true;
                    return;
                }

                #region 正常打印
                // Sent before any download, so the client first sees every logistics entry in the
                // 打印中 state.
                response.isSuccess = true;
                response.cmd = "notifyPrintResult";
                response.status = PrintResultStatus.打印中;
                response.logisticsResults = request.task.logistics.Select(t => new PrintResponse.LogiticsResult()
                {
                    isSuccess = true,
                    logisticsNo = t.logisticsNo,
                    status = PrintStatus.打印中
                }).ToList();
                session.Send(JsonUtils.ToJson(response));

                // The list just sent has already been serialized, so a fresh list is safe to fill
                // with the real per-item outcomes.
                response.logisticsResults = new List<PrintResponse.LogiticsResult>();
                //遍历下载文件并打印
                foreach (var task in request.task.logistics)
                {
                    // Each entry has its own try, so one failed download or print is reported and
                    // the loop goes on with the next entry.
                    try
                    {
                        List<byte[]> imageList = new List<byte[]>();
                        // One GET per entry; the whole body is the single element of imageList.
                        using (RestClient client = new RestClient(task.pdfUrl))
                        {
                            RestRequest restRequest = new RestRequest();
                            restRequest.Method = Method.Get;
                            RestResponse restResponse = client.Execute(restRequest);
                            imageList.Add(restResponse.RawBytes);

                            // ImageType comes from the URL path only, so a URL ending in
                            // /a/label.pdf?x=1 gives AbsolutePath "/a/label.pdf", extension
                            // ".pdf", and then "PDF"; a path without an extension gives an empty
                            // string.
                            OutputImage outputImage = new OutputImage()
                            {
                                ImageType = Path.GetExtension(new Uri(task.pdfUrl).AbsolutePath).Replace(".", "").ToUpper(),
                                PageHeight = 0,
                                PageWidth = 0,
                                Images = imageList,
                                use_metadata = Properties.Settings.Default.IsUsePDFPrint
                            };
                            using (PrintHelper printHelper = new PrintHelper())
                            {
                                printHelper.Print(outputImage, request.task.printer, true, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // These fields stay on the shared response after the loop. If the second
                        // of three entries fails, later messages still carry cmd "print",
                        // isSuccess false and that error text, even when the final status becomes
                        // 打印完成.
                        response.cmd = "print";
                        response.isSuccess = false;
                        response.message = ex.Message.ToString();
                        response.logisticsResults.Add(new PrintResponse.LogiticsResult()
                        {
                            isSuccess = false,
                            logisticsNo = task.logisticsNo,
                            status = PrintStatus.打印失败,
                            message = ex.Message.ToString()
                        });
                        // The message carries every result collected so far, including this
                        // failure, and continue skips the success entry below.
                        session.Send(JsonUtils.ToJson(response));
                        continue;
                    }

                    response.logisticsResults.Add(new PrintResponse.LogiticsResult()
                    {
                        isSuccess = true,
                        logisticsNo = task.logisticsNo,
                        status = PrintStatus.打印完成,
                        message = "SUCCESS"
                    });

                }

                // printResults keeps the real outcomes while a 渲染中 message marks every entry as
                // rendering, whether it failed or not.
                var printResults = response.logisticsResults;
                response.status = PrintResultStatus.渲染中;
                response.logisticsResults = request.task.logistics.Select(t => new PrintResponse.LogiticsResult()
                {
                    isSuccess = true,
                    logisticsNo = t.logisticsNo,
                    status = PrintStatus.渲染中
                }).ToList();
                session.Send(JsonUtils.ToJson(response));

                // A single success is enough for 打印完成. For example, 1 of 3 succeeded gives 打印完成,
                // and 0 of 3 gives 打印失败; each item's own result still shows its outcome.
                if (printResults.Any(z => z.isSuccess))
                {
                    response.status = PrintResultStatus.打印完成;
                }
                else
                {
                    response.status = PrintResultStatus.打印失败;
                }
                response.logisticsResults = printResults;
                session.Send(JsonUtils.ToJson(response));
                // Only state and overall status are recorded, not the per-item results.
                this.AddMemeryPrintResult(new NotifyPrintResponse()
                {
                    state = request.state,
                    status = response.status
                });
                #endregion
            }, ex =>
            {
                // The message is the full ex.ToString() text, and the whole response is both sent
                // and recorded.
                response.isSuccess = false;
                response.message = ex.ToString();
                session.Send(JsonUtils.ToJson(response));
                this.AddMemeryPrintResult(response);
            });
            return response;
        }

        /// <summary>
        /// Opens the file read-only and returns its entire content through StreamToBytes.
        /// </summary>
        public byte[] GetFileByte(string file)
        {
            Stream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            byte[] bt = StreamToBytes(fs);
            fs.Close();
            return bt;
        }


        /// <summary>
        /// Copies in 1024-byte chunks until Read returns 0, so it works for streams whose length is
        /// not known in advance.
        /// </summary>
        public byte[] StreamToBytes(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                var buffer = new byte[1024];
                while (true)
                {
                    var length = stream.Read(buffer, 0, 1024);
                    if (length == 0) break;
                    memoryStream.Write(buffer, 0, length);
                }
                memoryStream.Position = 0;
                var bytes = memoryStream.ToArray();
                memoryStream.Close();
                return bytes;
            }
        }

        #region 第二种打印方案（未使用）
        /// <summary>
        /// Starts at 1 and is raised after each printed page, so QueryPageSettings (raised before
        /// each page) reads the size for the page about to print.
        /// </summary>
        int m_CurrentPage = 1;
        /// <summary>
        /// 打印页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            m_CurrentPage++;
        }

        /// <summary>
        /// 动态设置纸张大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintDocument_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            PrintDocument printDocument = sender as PrintDocument;
            // Pages past the end of PageSizes keep their current page settings.
            if (m_CurrentPage > PageSizes.Count)
            {
                return;
            }

            var pageSize = PageSizes[m_CurrentPage - 1];
            // A wide page keeps the default paper width and scales the height by the page's aspect
            // ratio. For example, a default width of 400 and a 100x50 page give a height of
            // 400*50/100 = 200. A tall page gets the default paper size unchanged.
            if (pageSize.Width > pageSize.Height)
            {
                e.PageSettings.PaperSize = new PaperSize("galvelin", printDocument.DefaultPageSettings.PaperSize.Width, Convert.ToInt32(printDocument.DefaultPageSettings.PaperSize.Width * pageSize.Height / pageSize.Width));
            }
            else
            {
                e.PageSettings.PaperSize = new PaperSize("galvelin", printDocument.DefaultPageSettings.PaperSize.Width, printDocument.DefaultPageSettings.PaperSize.Height);
            }
        }
        #endregion

        /// <summary>
        /// 获取打印结果
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // Always throws, with the platform name in the message.
            throw new Exception(string.Format("平台{0}暂不支持设置打印结果查询", request.printPlat.ToString()));
        }

        /// <summary>
        /// 设置打印机配置
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            SetPrinterConfigResponse response = new SetPrinterConfigResponse()
            {
                cmd = "setPrinterConfig",
                state = request.state,
                printPlat = request.printPlat,
            };

            // The same state sent from a new session overwrites the stored session; response
            // fields change only if an exception occurs.
            DoTryCatch(request, "拼多多设置打印机配置", () =>
            {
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
            }, ex =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });

            return response;
        }


        #region 未使用的
        /// <summary>
        /// Returns true whatever timeOut is, matching IsConnected.
        /// </summary>
        public bool IsConnect(int timeOut)
        {
            return true;
        }

        public void Dispose()
        {

        }
        #endregion

        #region  获取打印结果
        /// <summary>
        /// Returns null, so callers must handle a null notification result.
        /// </summary>
        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            return null;
        }


        private void DealPrintQueue()
        {

        }

        #endregion
    }
}
