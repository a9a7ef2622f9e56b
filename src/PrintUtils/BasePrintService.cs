/*
 * Prints or previews a batch of PDF labels for one WebSocket print request. StartPrint drives a
 * PrintDocument whose PrintPage handler takes one logistics entry per printed sheet. For each
 * entry it downloads the PDF into App_Data\Pdf, renders its pages at the printer's resolution and
 * draws them onto that sheet. PreView instead downloads every entry's PDF, merges them into one
 * timestamp-named file and sends back a URL to it. Progress goes to the client as JSON
 * PrintResponse messages. m_CurrentPage is the shared cursor: StartPrint resets it, PrintPage
 * advances it and EndPrint reads it to judge the outcome.
 */
using EltaRia.Core;
using EltaRia.Data;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Timers;
using System.Windows.Forms;

namespace EltaRia.PrintUtils
{
    /// <summary>
    /// 在线渲染方式的打印方式
    /// </summary>
    class BasePrintService
    {
        /// <summary>
        /// PDF文件保存路径
        /// </summary>
        private string pdfSaveFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data\\Pdf\\");
        /// <summary>
        /// 要打印的文档
        /// </summary>
        protected PrintDocument docToPrint = null;
        /// <summary>
        /// 当前打印页
        /// </summary>
        private int m_CurrentPage = 1;
        /// <summary>
        /// 打印状态
        /// </summary>
        public PrintResultStatus Status = PrintResultStatus.等待;
        /// <summary>
        /// 打印任务请求实体
        /// </summary>
        private PrintRequest Request { get; set; }
        /// <summary>
        /// WebSocket会话
        /// </summary>
        private WebSocketSession Session { get; set; }


        /// <summary>
        /// Hooks the three print events, so that docToPrint.Print runs BeginPrint once, then
        /// PrintPage while HasMorePages stays true, then EndPrint.
        /// </summary>
        public BasePrintService(WebSocketSession _session, PrintRequest _request)
        {
            Session = _session;
            Request = _request;
            docToPrint = new System.Drawing.Printing.PrintDocument();
            docToPrint.BeginPrint += new System.Drawing.Printing.PrintEventHandler(printDocument1_beginPrint);
            docToPrint.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.docToPrint_PrintPage);
            docToPrint.EndPrint += new PrintEventHandler(printDocument1_endPrint);
        }

        /// <summary>
        /// Handles one logistics entry per call, with m_CurrentPage (1-based) as the index into
        /// Request.task.logistics. With 3 entries, the calls handle entries 1, 2 and 3, and the
        /// third call sees 4 &gt; 3 and clears HasMorePages. A failing entry is logged and sets
        /// Status to failed, but later entries are still attempted.
        /// </summary>
        public void docToPrint_PrintPage(object sender, PrintPageEventArgs e)
        {
            //到达页打印页结束后自动退出
            e.HasMorePages = true;
            try
            {
                // Notices are sent only while the first entry is handled, so the client hears 渲染中
                // and 打印完成 once per job, each listing every logistics number.
                if (Session.Connected && m_CurrentPage == 1)
                {
                    PrintResponse resp = new PrintResponse();
                    resp.cmd = "notifyPrintResult";
                    resp.message = "SUCCESS";
                    resp.isSuccess = true;
                    resp.state = this.Request.state;
                    resp.printPlat = this.Request.printPlat;
                    resp.status = PrintResultStatus.渲染中;
                    resp.logisticsResults = this.Request.task.logistics.Select(t => new PrintResponse.LogiticsResult
                    {
                        isSuccess = true,
                        logisticsNo = t.logisticsNo,
                        status = PrintStatus.渲染中
                    }).ToList();
                    Session.Send(JsonUtils.ToJson(resp));
                }

                if (!Directory.Exists(pdfSaveFolder))
                {
                    Directory.CreateDirectory(pdfSaveFolder);
                }

                // Throws on an empty logistics list; the catch logs it, and the counter then
                // exceeds the count of 0, which ends the job.
                var curNxChild = Request.task.logistics[m_CurrentPage - 1];
                string fileName = GetUrlFileName(curNxChild.pdfUrl);
                // Plain concatenation, which relies on pdfSaveFolder ending in a backslash;
                // entries whose URLs end in the same file name overwrite one local file.
                string pdfPath = Path.Combine(pdfSaveFolder + fileName);

                using (System.Net.HttpWebResponse myResp = EltaRia.Core.HttpUtils.GetResponse(curNxChild.pdfUrl))
                {
                    using (System.IO.Stream responseStream = myResp.GetResponseStream())
                    {
                        // 创建本地文件写入流
                        byte[] bArr = new byte[1024 * 10];
                        // Copies the body in 10,240-byte chunks until Read returns 0;
                        // FileMode.Create truncates any older file of that name.
                        int size = responseStream.Read(bArr, 0, bArr.Length);
                        using (var stream = System.IO.File.Open(pdfPath, FileMode.Create))
                        {
                            while (size > 0)
                            {
                                stream.Write(bArr, 0, size);
                                size = responseStream.Read(bArr, 0, bArr.Length);
                            }
                        }
                    }
                }

                //加载 PDF 文件
                using (Spire.Pdf.PdfDocument doc = new Spire.Pdf.PdfDocument())
                {
                    //加载 PDF 文件
                    doc.LoadFromFile(pdfPath);
                    // Every page of this PDF is drawn into the same full-paper rectangle of the
                    // current sheet, so a multi-page PDF adds no sheets.
                    for (int i = 0; i < doc.Pages.Count; i++)
                    {
                        //使用 SaveAsImage 方法将指定页转换为位图
                        using (Image bitmap = doc.SaveAsImage(i, Spire.Pdf.Graphics.PdfImageType.Bitmap, Convert.ToInt32(e.Graphics.DpiX), Convert.ToInt32(e.Graphics.DpiY)))
                        {
                            // PaperSize is in hundredths of an inch, the default unit of a print
                            // page's Graphics, so the bitmap fills the whole paper.
                            Rectangle resultRect = new Rectangle(0, 0, e.PageSettings.PaperSize.Width, e.PageSettings.PaperSize.Height);
                            e.Graphics.DrawImage(bitmap, resultRect);
                        }
                    }
                }

                // Reports 打印完成 for every entry once the first one is drawn, before the later
                // entries are processed.
                if (Session.Connected && m_CurrentPage == 1)
                {
                    PrintResponse resp = new PrintResponse();
                    resp.cmd = "notifyPrintResult";
                    resp.message = "SUCCESS";
                    resp.isSuccess = true;
                    resp.status = PrintResultStatus.打印完成;
                    resp.state = this.Request.state;
                    resp.printPlat = this.Request.printPlat;
                    resp.logisticsResults = this.Request.task.logistics.Select(t => new PrintResponse.LogiticsResult
                    {
                        isSuccess = true,
                        logisticsNo = t.logisticsNo,
                        status = PrintStatus.打印完成
                    }).ToList();
                    Session.Send(JsonUtils.ToJson(resp));
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, ex.ToString());
                this.Status = PrintResultStatus.打印失败;

                // A failure on the first entry sends cmd "print" with FAILED for all entries;
                // failures on later entries only set Status and write the log.
                if (Session.Connected && m_CurrentPage == 1)
                {
                    PrintResponse resp = new PrintResponse();
                    resp.cmd = "print";
                    resp.message = "FAILED";
                    resp.isSuccess = false;
                    resp.state = this.Request.state;
                    resp.printPlat = this.Request.printPlat;
                    resp.status = PrintResultStatus.打印失败;
                    resp.logisticsResults = this.Request.task.logistics.Select(t => new PrintResponse.LogiticsResult
                    {
                        isSuccess = false,
                        logisticsNo = t.logisticsNo,
                        status = PrintStatus.打印失败
                    }).ToList();
                    Session.Send(JsonUtils.ToJson(resp));
                }
            }

            // Advances even after a failure, so one bad entry cannot make the job repeat the same
            // index.
            m_CurrentPage++;
            if (m_CurrentPage > Request.task.logistics.Count)
            {
                e.HasMorePages = false;
            }
        }

        /// <summary>
        /// m_CurrentPage is 1 here because StartPrint resets it, so the 打印中 notice is sent whenever
        /// the session is connected.
        /// </summary>
        protected void printDocument1_beginPrint(object sender, PrintEventArgs e)
        {
            if (Session.Connected && m_CurrentPage == 1)
            {
                PrintResponse resp = new PrintResponse();
                resp.cmd = "notifyPrintResult";
                resp.message = "SUCCESS";
                resp.isSuccess = true;
                resp.state = this.Request.state;
                resp.printPlat = this.Request.printPlat;
                resp.status = PrintResultStatus.打印中;
                resp.logisticsResults = this.Request.task.logistics.Select(t => new PrintResponse.LogiticsResult
                {
                    isSuccess = true,
                    logisticsNo = t.logisticsNo,
                    status = PrintStatus.打印中
                }).ToList();
                Session.Send(JsonUtils.ToJson(resp));
            }
        }
         
        /// <summary>
        /// Status becomes 打印完成 only when the counter passed every entry and no entry failed. The
        /// else-branch notice needs m_CurrentPage still at 1, meaning no PrintPage call ran; a
        /// failed later entry leaves Status as 打印失败 with no message here.
        /// </summary>
        protected void printDocument1_endPrint(object sender, PrintEventArgs e)
        {
            if (m_CurrentPage > Request.task.logistics.Count && this.Status != PrintResultStatus.打印失败)
            {
                this.Status = PrintResultStatus.打印完成;
            }
            else
            {
                if (Session.Connected && m_CurrentPage == 1)
                {
                    PrintResponse resp = new PrintResponse();
                    resp.cmd = "print";
                    resp.message = "打印异常";
                    resp.isSuccess = false;
                    resp.state = this.Request.state;
                    resp.printPlat = this.Request.printPlat;
                    resp.status = PrintResultStatus.打印失败;
                    resp.logisticsResults = this.Request.task.logistics.Select(t => new PrintResponse.LogiticsResult
                    {
                        isSuccess = false,
                        logisticsNo = t.logisticsNo,
                        status = PrintStatus.打印失败
                    }).ToList();
                    Session.Send(JsonUtils.ToJson(resp));
                }
            }
        }


        //开启打印设置(实际打印)
        public void StartPrint()
        {
            // Prints without the progress dialog that PrintDocument's default controller shows.
            this.docToPrint.PrintController = new StandardPrintController();

            if (!string.IsNullOrEmpty(Request.task.printer))
            {
                docToPrint.PrinterSettings.PrinterName = Request.task.printer;
            }

            // Replaces the default paper with a "Custom" size of the same width and height.
            PaperSize size = new PaperSize("Custom", docToPrint.DefaultPageSettings.PaperSize.Width, docToPrint.DefaultPageSettings.PaperSize.Height);
            docToPrint.DefaultPageSettings.PaperSize = size;

            // Reset so the logistics index and the first-entry notices start again at entry 1.
            this.m_CurrentPage = 1;
            this.docToPrint.Print();
            this.docToPrint.Dispose();
        }

        //预览（拼接成PDF返回）
        public void PreView()
        {
            // A 17-digit timestamp down to milliseconds names the merged file, so previews started
            // in different milliseconds get different files.
            string pdfNo = DateTime.Now.ToString("yyyyMMddHHmmssfff"); //生成的pdf文件名

            string pdfFolder = Path.Combine(this.pdfSaveFolder); //合并后pdf所在的文件夹

            if (!Directory.Exists(pdfFolder))
            {
                Directory.CreateDirectory(pdfFolder);
            }

            string mergePdfPath = Path.Combine(this.pdfSaveFolder + pdfNo + ".pdf"); //合并后的pdf文件路径

            List<string> pdfPathList = new List<string>();

            //1.下载所有PDF文件
            foreach (PrintRequest.TaskRequest.LogisticsInfo nxChild in Request.task.logistics)
            {
                //GET方式下载普通文件
                using (var client = new RestSharp.RestClient(nxChild.pdfUrl))
                {
                    var request = new RestSharp.RestRequest { Method = RestSharp.Method.Get };
                    var resp = client.Execute(request);

                    //获取文件名
                    string fileName = GetUrlFileName(nxChild.pdfUrl);

                    string pdfPath = Path.Combine(pdfFolder + fileName);

                    // Written whole from RawBytes; entries whose URLs share a file name overwrite
                    // one file and appear twice in pdfPathList.
                    System.IO.File.WriteAllBytes(pdfPath, resp.RawBytes);

                    resp.RawBytes = null;
                    resp = null;

                    pdfPathList.Add(pdfPath);
                }
            }

            //2.拼接多个PDF文件
            iTextSharp.text.Document document = new iTextSharp.text.Document();
            iTextSharp.text.pdf.PdfCopy copy = new iTextSharp.text.pdf.PdfCopy(document, new FileStream(mergePdfPath, FileMode.Create));
            document.Open();
            // Pages are appended in request order, then in page order within each source, e.g.
            // sources of 2 and 3 pages give a 5-page file.
            for (int j = 0; j < pdfPathList.Count; j++)
            {
                iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdfPathList[j]);
                int n = reader.NumberOfPages;
                for (int page = 1; page <= n; page++)
                {
                    document.NewPage();

                    //获取每个pdf文档的每页页面，并加到document中
                    iTextSharp.text.pdf.PdfImportedPage page1 = copy.GetImportedPage(reader, page);
                    copy.AddPage(page1);
                }
            }
            document.Close();

            //3.预览地址返回到前端
            string PreViewURL = "http://127.0.0.1:8100/" + pdfNo + ".pdf";

            // Unlike the print path, this reply carries previewURL and no per-entry
            // logisticsResults.
            if (Session.Connected)
            {
                PrintResponse resp = new PrintResponse();
                resp.cmd = "print";
                resp.message = "SUCCESS";
                resp.isSuccess = true;
                resp.state = this.Request.state;
                resp.printPlat = this.Request.printPlat;
                resp.status = PrintResultStatus.打印完成;
                resp.previewURL = PreViewURL;
                Session.Send(JsonUtils.ToJson(resp));
            }


        }

        /// <summary>
        /// Returns the last path segment of an absolute URL without its query, e.g. path /a/b.pdf
        /// with query ?x=1 gives b.pdf. A relative string, or a URL whose last segment ends in "/",
        /// falls back to Path.GetFileName on the raw text, which gives an empty string for a
        /// trailing slash.
        /// </summary>
        private string GetUrlFileName(string url)
        {
            Uri uri;

            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && !uri.Segments.Last().EndsWith("/"))
            {
                return Path.GetFileName(uri.AbsolutePath);
            }

            return Path.GetFileName(url);
        }

    }
}
