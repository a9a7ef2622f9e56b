/*
 * Prints each label of a request on a local printer. It downloads every entry's file from its URL,
 * hands the bytes to PrintHelper for the chosen printer, and reports progress back over the
 * caller's WebSocket session. Print validates the request and hands a preview request to
 * BasePrintService. Otherwise it sends a series of notifyPrintResult messages, all built from one
 * shared response object. SetPrinterConfig stores the session under the request's state key behind
 * a lock. The two PrintDocument handlers share a page counter between the query event and the
 * print event.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.PrintHelp;
using EltaRia.PrintUtils;
using EltaRia.Properties;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace EltaRia.Interface
{
    public class HpCustomPrint : BasePrint, IPrint, IDisposable
    {
        public override PrintPlatEnums PrintPlat
        {
            get
            {
                return PrintPlatEnums.万里牛自定义打印;
            }
        }

        /// <summary>
        /// The port comes from the WsPort on the MyDescriptionAttribute of the PrintPlat enum
        /// value; 30001 is used only when that attribute is absent.
        /// </summary>
        public override int PlatPort
        {
            get
            {
                int port = 30001;
                var attr = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (attr != null)
                    return attr.WsPort;
                return port;
            }
        }

        /// <summary>
        /// 缓存当前任务的连接
        /// </summary>
        private Dictionary<string, WebSocketSession> DicPrintSession = new Dictionary<string, WebSocketSession>();
        /// <summary>
        /// Every access to DicPrintSession in SetPrinterConfig goes through this lock.
        /// </summary>
        private readonly object ___LOCK___ = new object();

        public readonly string saveFolderPath = "/App_Data/Pdf/";
        private IList<SizeF> PageSizes;
        private Dictionary<string, PrintResultStatus> dicPrintResultStatus = new Dictionary<string, PrintResultStatus>();
        public HpCustomPrint()
        {
        }
        /// <summary>
        /// Reports connected unconditionally, since this class holds no platform socket whose state
        /// could be checked.
        /// </summary>
        public override bool IsConnected => true;
        public PrintResponse Print(WebSocketSession session, PrintRequest request)
        {
            PrintResponse response = new PrintResponse
            {
                cmd = PrintCmd.print.ToString(),
                state = request.state,
                printPlat = PrintPlat,
            };
            // DoTryCatch runs the body; if it throws, the handler below sends the exception text
            // and records the response.
            DoTryCatch(request, "打印", () =>
            {
                // A missing task or an empty logistics list is rejected before any download; the
                // failure is sent directly and the response is still returned.
                if (request.task == null || request.task.logistics == null || request.task.logistics.Count == 0)
                {
                    response.isSuccess = false;
                    response.message = "打印单内容不能为空";
                    session.Send(JsonUtils.ToJson(response));
                    return;
                }
                List<string> printers = PrinterHelper.GetPrintList();
                // An empty printer name skips this check and goes on to PrintHelper as is; a named
                // printer must match an installed printer exactly, because List.Contains compares
                // case-sensitively.
                if (!string.IsNullOrEmpty(request.task.printer) && !printers.Contains(request.task.printer))
                {
                    response.isSuccess = false;
                    response.message = "无效的打印机！";
                    session.Send(JsonUtils.ToJson(response));
                    return;
                }
                // Builds BaseDirectory + "/App_Data/Pdf/" + the current day in yyyyMMdd form;
                // Path.Combine with a single argument returns it unchanged, so the mixed
                // separators stay as written.
                var currentSaveFolderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory + saveFolderPath + DateTime.Now.ToString("yyyyMMdd"));
                if (!Directory.Exists(currentSaveFolderPath))
                {
                    Directory.CreateDirectory(currentSaveFolderPath);
                }
                // For a preview, BasePrintService does all the work; this method sends nothing
                // itself and only marks the returned response as successful.
                if (request.task.preview)
                {
                    var preview = new BasePrintService(session, request);
                    preview.PreView();
                    response.isSuccess = true;
                }
                else
                {
                    // The first message goes out before any download and reports every entry as
                    // PrintStatus.打印中 under the notifyPrintResult command.
                    response.isSuccess = true;
                    response.cmd = "notifyPrintResult";
                    response.status = PrintResultStatus.打印中;
                    response.logisticsResults = request.task.logistics.Select(t => new PrintResponse.LogiticsResult
                    {
                        isSuccess = true,
                        logisticsNo = t.logisticsNo,
                        status = PrintStatus.打印中,
                    }).ToList();
                    session.Send(JsonUtils.ToJson(response));
                    // The list is cleared so it collects only real outcomes, one per entry, in
                    // logistics order; the earlier list has already been serialized and sent.
                    response.logisticsResults = new List<PrintResponse.LogiticsResult>();
                    foreach (var t in request.task.logistics)
                    {
                        try
                        {
                            List<byte[]> images = new List<byte[]>();
                            // Each entry's pdfUrl is fetched with a plain GET, and the raw
                            // response body becomes the only image in the list handed to
                            // PrintHelper.
                            using (var httpClient = new RestSharp.RestClient(t.pdfUrl))
                            {
                                RestSharp.RestRequest httpReq = new RestSharp.RestRequest();
                                //发送请求类型
                                httpReq.Method = RestSharp.Method.Get;

                                var httpResp = httpClient.Execute(httpReq);

                                images.Add(httpResp.RawBytes);
                                OutputImage output = new PrintHelp.OutputImage
                                {
                                    ImageType = GetUrlExtension(t.pdfUrl).Split('?')[0].Replace(".", "").ToUpper(),
                                    PageHeight = 0,
                                    PageWidth = 0,
                                    Images = images,
                                    use_metadata = Settings.Default.IsUsePDFPrint,
                                };
                                using (PrintHelper p = new PrintHelper())
                                {
                                    p.Print(output, request.task.printer, request.task.isScale, request.task.isRotate);
                                }
                                // Drops the references to the downloaded bytes before the next
                                // entry is fetched.
                                images = null;
                                output.Images = null;
                                output = null;
                                httpResp.RawBytes = null;
                                httpResp = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure stops only this entry. The response switches to cmd print
                            // with isSuccess false and this message, gains a failure entry, and is
                            // sent at once with every result gathered so far. These field changes
                            // remain in the later messages built from this response.
                            response.cmd = PrintCmd.print.ToString();
                            response.isSuccess = false;
                            response.message = ex.Message.ToString();
                            response.logisticsResults.Add(new PrintResponse.LogiticsResult
                            {
                                isSuccess = false,
                                logisticsNo = t.logisticsNo,
                                status = PrintStatus.打印失败,
                                message = ex.Message.ToString()
                            });
                            session.Send(JsonUtils.ToJson(response));
                            continue;
                        }
                        // An entry counts as printed once PrintHelper.Print returns without
                        // throwing.
                        response.logisticsResults.Add(new PrintResponse.LogiticsResult
                        {
                            isSuccess = true,
                            logisticsNo = t.logisticsNo,
                            status = PrintStatus.打印完成,
                            message = "SUCCESS"
                        });
                    }
                    // The real outcomes are set aside while a 渲染中 message reports every entry as
                    // rendering, including entries that failed.
                    var printResults = response.logisticsResults;
                    response.status = PrintResultStatus.渲染中;
                    response.logisticsResults = request.task.logistics.Select(t => new PrintResponse.LogiticsResult
                    {
                        isSuccess = true,
                        logisticsNo = t.logisticsNo,
                        status = PrintStatus.渲染中,
                    }).ToList();
                    session.Send(JsonUtils.ToJson(response));
                    // The overall status is 打印完成 if at least one entry printed. For example, three
                    // entries with one failure give 打印完成, with that one entry listed as 打印失败. The
                    // status is 打印失败 only when every entry failed.
                    if (printResults.Any(z => z.isSuccess))
                        response.status = PrintResultStatus.打印完成;
                    else response.status = PrintResultStatus.打印失败;
                    response.logisticsResults = printResults;
                    session.Send(JsonUtils.ToJson(response));
                    // Only the state and the overall status are recorded, not the per-entry list.
                    AddMemeryPrintResult(new NotifyPrintResponse
                    {
                        state = request.state,
                        status = response.status
                    });

                }
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
                session.Send(JsonUtils.ToJson(response));
                AddMemeryPrintResult(response);
            });
            // The caller receives the same object that was sent last, so its fields hold the final
            // values.
            return response;
        }
        public string GetUrlExtension(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && !uri.Segments.Last().EndsWith("/"))
                return Path.GetExtension(uri.AbsolutePath);
            return Path.GetExtension(url);
        }
        /// <summary>
        /// Opens the file read-only, reads all of it into memory through StreamToBytes, and then
        /// closes the stream.
        /// </summary>
        public byte[] GetFileByte(string file)
        {
            Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read);
            byte[] b = this.StreamToBytes(stream);
            stream.Close();
            return b;
        }

        /// <summary>
        /// Copies the stream from its current position to the end in 1024-byte chunks. For example,
        /// a 2500-byte stream is read as 1024, 1024 and 452 bytes, and the next read of 0 ends the
        /// loop.
        /// </summary>
        public byte[] StreamToBytes(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            byte[] bytes = new byte[1024];

            while (true)
            {
                int length = stream.Read(bytes, 0, bytes.Length);
                if (length == 0)
                    break;
                ms.Write(bytes, 0, length);
            }
            ms.Position = 0;

            byte[] result = ms.ToArray();
            ms.Close();
            return result;
        }
        /// <summary>
        /// 打印指定页码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Advancing after each printed page makes the next QueryPageSettings call look up the
            // following entry of PageSizes.
            m_CurrentPage++;
        }
        /// <summary>
        /// One-based page index shared by both PrintDocument handlers; it starts at 1 so the first
        /// query reads PageSizes[0].
        /// </summary>
        private int m_CurrentPage = 1;

        private void PrintDocument_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            var doc = sender as PrintDocument;
            // Pages past the end of PageSizes keep the page settings the event already carries.
            if (m_CurrentPage > PageSizes.Count)
            {
                return;
            }
            var requiredSize = PageSizes[m_CurrentPage - 1];
            // A page wider than it is tall keeps the default paper width and scales the height to
            // the page's proportions. For example, a default width of 827 and a required size of
            // 600x400 give 827*400/600 = 551.33, which Convert.ToInt32 turns into 551.
            if (requiredSize.Width > requiredSize.Height)
            {
                e.PageSettings.PaperSize = new PaperSize("galvelin", doc.DefaultPageSettings.PaperSize.Width,
                    Convert.ToInt32((doc.DefaultPageSettings.PaperSize.Width * requiredSize.Height) / requiredSize.Width));
            }
            else
            {
                // A page that is tall or square takes the default paper width and height
                // unchanged.
                e.PageSettings.PaperSize = new PaperSize("galvelin", doc.DefaultPageSettings.PaperSize.Width, doc.DefaultPageSettings.PaperSize.Height);
            }
        }
        public class SendRequest
        {
            public WebSocketSession Session { get; set; }
            public PrintRequest Request { get; set; }
        }

        public GetPrintResponse GetPrintResult(WebSocketSession session, GetPrintRequest request)
        {
            // Always throws; result queries are not handled for this platform, and the message
            // names the platform.
            throw new Exception($"平台{request.printPlat.ToString()}暂不支持设置打印结果查询");
        }

        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, SetPrinterConfigRequest request)
        {
            SetPrinterConfigResponse response = new SetPrinterConfigResponse
            {
                cmd = PrintCmd.setPrinterConfig.ToString(),
                state = request.state,
                printPlat = request.printPlat,
            };
            // Only stores the calling session under the request's state, replacing any earlier
            // session for that state; no printer setting is changed. isSuccess is set here only
            // when the update throws.
            DoTryCatch(request, "拼多多设置打印机配置", () =>
            {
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
            }, (ex) =>
            {
                response.isSuccess = false;
                response.message = ex.ToString();
            });
            return response;
        }
        public bool IsConnect(int timeOut)
        {
            // Returns true whatever timeOut is given.
            return true;
        }
        public void Dispose()
        {

        }

        public NotifyPrintResponse NotifyPrint(NotifyPrintRequest request)
        {
            // Always returns null; this class handles no pushed notifications.
            return null;
        }

        private void DealPrintQueue()
        {
        }
    }
}
