/*
 * Drives PrintHelper directly and through the assistant's WebSocket print command, then checks
 * what the two test printer queues produced. Labels are built in memory with a black upper half
 * and a white lower half. Printed PDFs are reopened with PdfiumViewer and judged by how dark each
 * half of each page is, so a page that came out turned or blank does not match. Output folders are
 * polled for up to 15 s, and only files written since a second before the job was sent are
 * considered.
 */
using EltaRia.Core;
using EltaRia.PrintHelp;
using EltaRia.Properties;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace EltaRia.Tests
{
    /// <summary>
    /// What the printers received: the cups-pdf queue "PDF" (the default) writes each job as a PDF in ~/PDF, and the
    /// raw queue "RAW" keeps each job's bytes in /var/spool/cups-raw (README, .ci/run).
    /// </summary>
    public class PrintHelperTests
    {
        /// <summary>
        /// Where the default queue leaves its PDFs: the PDF folder in the home folder of the user
        /// running the tests.
        /// </summary>
        internal static readonly string pdfOut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        internal const string rawOut = "/var/spool/cups-raw";

        /// <summary>
        /// A label PDF whose upper half is black and lower half white, one such page per count.
        /// </summary>
        internal static byte[] Label(int pages)
        {
            var stream = new MemoryStream();
            // A 288 by 432 point page (4 by 6 inches) with zero margins, so the filled rectangle
            // reaches the page edges.
            var document = new Document(new iTextSharp.text.Rectangle(288, 432), 0, 0, 0, 0);
            var writer = PdfWriter.GetInstance(document, stream);
            document.Open();
            for (int i = 0; i < pages; i++)
            {
                document.NewPage();
                // Rectangle takes x, y, width and height in PDF coordinates, whose origin is at
                // the bottom left. Here y = 216 and height 216 cover the top half of the 432-point
                // page, and Fill paints it in the default black.
                writer.DirectContent.Rectangle(0, 216, 288, 216);
                writer.DirectContent.Fill();
                document.Add(new Paragraph(" "));
            }
            document.Close();
            // ToArray is read after Close, once the document is complete. A MemoryStream still
            // returns its bytes after it has been closed.
            return stream.ToArray();
        }

        /// <summary>
        /// A 200 by 300 pixel image laid out like Label: rows 0 to 149 are black and the rest
        /// white, so Labels can judge the printed result the same way.
        /// </summary>
        private static byte[] Png()
        {
            using (var image = new Bitmap(200, 300))
            using (var g = Graphics.FromImage(image))
            using (var stream = new MemoryStream())
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 0, 0, 200, 150);
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Whether a file that the printer wrote since the given time matches, waiting up to 15 s for it.
        /// </summary>
        internal static bool Printed(string folder, string pattern, DateTime since, Func<string, bool> match)
        {
            // 150 tries 100 ms apart give the 15 s wait.
            for (int i = 0; i < 150; i++)
            {
                // Only files written at or after since count, so older output in the same folder
                // is ignored. A file still being written can throw IOException while it is read;
                // that counts as no match for this round, and the file is tried again on the next.
                if (Directory.Exists(folder) && Directory.GetFiles(folder, pattern).Where(f => File.GetLastWriteTime(f) >= since).Any(f => { try { return match(f); } catch (IOException) { return false; } }))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Whether a printed PDF has the given number of pages, each with a dark upper and a white lower half, as
        /// the labels are drawn: turned or blank pages do not match.
        /// </summary>
        internal static bool Labels(string pdf, int pages)
        {
            var halves = Halves(pdf);
            // Each page needs more than half of its upper half dark and under a tenth of its lower
            // half dark. A page turned upside down has its dark half below, and a page turned a
            // quarter has dark pixels in both halves, so neither passes.
            return halves.Count == pages && halves.All(page => page.Item1 > 0.5 && page.Item2 < 0.1);
        }

        /// <summary>
        /// Pages of a printed PDF, each as (dark share of the upper half, dark share of the lower half).
        /// </summary>
        private static List<Tuple<double, double>> Halves(string pdf)
        {
            var halves = new List<Tuple<double, double>>();
            using (var document = PdfiumViewer.PdfDocument.Load(new MemoryStream(File.ReadAllBytes(pdf))))
            {
                for (int page = 0; page < document.PageCount; page++)
                {
                    // Every page is rendered into a 60 by 80 pixel image whatever its size, so
                    // rows 0 to 39 are always the upper half and rows 40 to 79 the lower.
                    using (var image = (Bitmap)document.Render(page, 60, 80, 72, 72, false))
                    {
                        // dark(from, to) counts the pixels with brightness under 0.5 in rows from
                        // to to - 1 across all 60 columns, then divides by how many pixels that
                        // is. For rows 0 to 40 that is 2400 pixels, so 1800 dark pixels give 0.75.
                        Func<int, int, double> dark = (from, to) => Enumerable.Range(from, to - from).SelectMany(y => Enumerable.Range(0, 60).Select(x => image.GetPixel(x, y).GetBrightness())).Count(b => b < 0.5) / (60.0 * (to - from));
                        halves.Add(Tuple.Create(dark(0, 40), dark(40, 80)));
                    }
                }
            }
            return halves;
        }

        /// <summary>
        /// Both of Print's trailing flags are true here, and no page size is given; vector is
        /// passed on as use_metadata. The unscaled test further down passes both flags false
        /// instead.
        /// </summary>
        private static void Print(string type, byte[] bytes, string printer, bool vector = false)
        {
            using (var helper = new PrintHelper())
            {
                helper.Print(new OutputImage { ImageType = type, PageWidth = 0, PageHeight = 0, Images = new List<byte[]> { bytes }, use_metadata = vector }, printer, true, true);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APdfWaybillPrintsEveryPageUprightOnThePrinter(bool vector)
        {
            // A one-second margin before the job, so output stamped within the same second still
            // counts as new.
            var since = DateTime.Now.AddSeconds(-1);
            // The first PDF is the waybill type and the last is the name of the printer queue.
            Print("PDF", Label(2), "PDF", vector);

            Assert.True(Printed(pdfOut, "*.pdf", since, pdf => Labels(pdf, 2)));
        }

        [Fact]
        public void APngWaybillPrintsOnThePrinter()
        {
            var since = DateTime.Now.AddSeconds(-1);
            Print("PNG", Png(), "PDF");

            Assert.True(Printed(pdfOut, "*.pdf", since, pdf => Labels(pdf, 1)));
        }

        [Fact]
        public void AnEplWaybillReachesARawPrinterUnchanged()
        {
            var since = DateTime.Now.AddSeconds(-1);
            // EPL printer commands as ASCII bytes. The raw queue must store exactly these bytes,
            // so any conversion or rendering along the way fails the byte comparison.
            var epl = System.Text.Encoding.ASCII.GetBytes("\r\nN\r\nq400\r\nA50,50,0,3,1,1,N,\"EPL 123\"\r\nP1\r\n");
            Print("EPL", epl, "RAW");

            Assert.True(Printed(rawOut, "*.raw", since, raw => File.ReadAllBytes(raw).SequenceEqual(epl)));
        }

        [Fact]
        public void AnUnscaledVectorPdfPrintsAtItsOwnSize()
        {
            var since = DateTime.Now.AddSeconds(-1);
            using (var helper = new PrintHelper())
            {
                // Both flags are false and no page size is set, with use_metadata on; the printed
                // page must keep the label's own size.
                helper.Print(new OutputImage { ImageType = "PDF", Images = new List<byte[]> { Label(1) }, use_metadata = true }, "PDF", false, false);
            }

            // rendered at 72 dpi, one pixel a point: the label's black upper half is 288 points (4 in) wide
            Assert.True(Printed(pdfOut, "*.pdf", since, pdf =>
            {
                using (var document = PdfiumViewer.PdfDocument.Load(new MemoryStream(File.ReadAllBytes(pdf))))
                using (var image = (Bitmap)document.Render(0, (int)document.PageSizes[0].Width, (int)document.PageSizes[0].Height, 72, 72, false))
                {
                    // Row 100 lies within the black band only while the page keeps its own height,
                    // because the band covers the top 216 rows. A tolerance of 15 pixels allows
                    // for small differences in the printed width.
                    var black = Enumerable.Range(0, image.Width).Count(x => image.GetPixel(x, 100).GetBrightness() < 0.5);
                    return Math.Abs(black - 288) < 15;
                }
            }));
        }
    }

    /// <summary>
    /// Joins the "assistant" collection, so these tests run with the fixture's WebSocket service
    /// and file server already started, and not in parallel with the other tests in that
    /// collection.
    /// </summary>
    [Collection("assistant")]
    public class LocalPrintTests
    {
        [Fact]
        public void APreviewMergesTheWaybillsIntoOneServedPdf()
        {
            var one = TestFiles.ServedPdf("preview-one.pdf", "ONE");
            // One page plus two pages: the preview must hold all three in one file.
            var two = TestFiles.ServedPdf("preview-two.pdf", "TWO", 2);
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                erp.Send(new { cmd = "print", state = "pv1", printPlat = PrintPlatEnums.万里牛自定义打印, task = new { printer = "PDF", preview = true, logistics = new[] { new { logisticsNo = "P1", pdfUrl = one }, new { logisticsNo = "P2", pdfUrl = two } } } });
                // Takes the first message that carries a previewURL, whatever its state. If none
                // comes within 10 s, Next returns null and indexing it throws, which fails the
                // test.
                var url = (string)erp.Next(m => (string)m["previewURL"] != null)["previewURL"];

                Assert.Equal(3, new PdfReader(new WebClient().DownloadData(url)).NumberOfPages);
            }
        }

        [Fact]
        public void AnUnknownPrinterIsRefusedAndAWaybillThatCannotBeFetchedFailsTheJob()
        {
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                erp.Send(new { cmd = "print", state = "np1", printPlat = PrintPlatEnums.万里牛自定义打印, task = new { printer = "NoSuchPrinter", logistics = new[] { new { logisticsNo = "N1", pdfUrl = "http://127.0.0.1:8100/x.pdf" } } } });
                Assert.Equal("无效的打印机！", (string)erp.Next("np1")["message"]);

                erp.Send(new { cmd = "print", state = "nf1", printPlat = PrintPlatEnums.renrinix, task = new { printer = "PDF", logistics = new[] { new { logisticsNo = "N2", pdfUrl = "http://127.0.0.1:8100/missing.pdf" } } } });
                // Progress messages for 打印中 and 渲染中 are skipped. The first nf1 message with any
                // other status is the job's final one, waited for up to 20 s.
                var last = erp.Next(m => (string)m["state"] == "nf1" && (int)m["status"] != (int)PrintResultStatus.打印中 && (int)m["status"] != (int)PrintResultStatus.渲染中, 20);
                Assert.Equal((int)PrintResultStatus.打印失败, (int)last["status"]);
            }
        }

        [Fact]
        public void AWaybillWhosePdfUrlHasAQueryPrintsAndTheOneThatCannotBeFetchedEndsFailed()
        {
            var since = DateTime.Now.AddSeconds(-1);
            // The query string is not part of the served file's name, so V1 prints only if the URL
            // with its query still reaches versioned.pdf.
            var pdf = TestFiles.Served("versioned.pdf", PrintHelperTests.Label(1)) + "?v=1.2";
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                erp.Send(new { cmd = "print", state = "vq1", printPlat = PrintPlatEnums.renrinix, task = new { printer = "PDF", logistics = new[] { new { logisticsNo = "V1", pdfUrl = pdf }, new { logisticsNo = "V2", pdfUrl = "http://127.0.0.1:8100/missing.pdf" } } } });
                var last = erp.Next(m => (string)m["state"] == "vq1" && (int)m["status"] != (int)PrintResultStatus.打印中 && (int)m["status"] != (int)PrintResultStatus.渲染中, 20);

                // One waybill that cannot be fetched does not fail the whole job. The final status
                // is 打印完成, while logisticsResults records V1 as printed and V2 as not.
                Assert.Equal((int)PrintResultStatus.打印完成, (int)last["status"]);
                Assert.Equal(new Dictionary<string, bool> { ["V1"] = true, ["V2"] = false }, last["logisticsResults"].ToDictionary(r => (string)r["logisticsNo"], r => (bool)r["isSuccess"]));
            }
            // Checked after the session is closed. Printed still looks back to since, so it finds
            // the one-page label sent for V1.
            Assert.True(PrintHelperTests.Printed(PrintHelperTests.pdfOut, "*.pdf", since, f => PrintHelperTests.Labels(f, 1)));
        }

        [Fact]
        public void TwoLocalJobsQueuedAtOnceOnTwoPrintersBothReachTheirPrinter()
        {
            var since = DateTime.Now.AddSeconds(-1);
            var pdf = TestFiles.Served("at-once.pdf", PrintHelperTests.Label(2));
            var epl = System.Text.Encoding.ASCII.GetBytes("\r\nN\r\nq400\r\nA50,50,0,3,1,1,N,\"AT ONCE\"\r\nP1\r\n");
            var eplUrl = TestFiles.Served("at-once.epl", epl);
            // Holds the final status for each state. A later final message for the same state
            // would overwrite the earlier one.
            var final = new Dictionary<string, PrintResultStatus>();
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                // The two jobs are sent back to back to different printers: a PDF label with scale
                // and rotate set, and an EPL file for the raw queue. Each printer's queue has to
                // make progress without waiting for the other to finish.
                erp.Send(new { cmd = "print", state = "once-pdf", printPlat = PrintPlatEnums.万里牛自定义打印, task = new { printer = "PDF", isScale = true, isRotate = true, logistics = new[] { new { logisticsNo = "O1", pdfUrl = pdf } } } });
                erp.Send(new { cmd = "print", state = "once-raw", printPlat = PrintPlatEnums.renrinix, task = new { printer = "RAW", logistics = new[] { new { logisticsNo = "O2", pdfUrl = eplUrl } } } });
                JObject last;
                // Collects final statuses until one has arrived for each state, or until no
                // further one comes within 30 s. The status null check skips messages that carry
                // no status.
                while (final.Count < 2 && (last = erp.Next(m => ((string)m["state"]).StartsWith("once-") && m["status"] != null && (int)m["status"] != (int)PrintResultStatus.打印中 && (int)m["status"] != (int)PrintResultStatus.渲染中, 30)) != null)
                {
                    final[(string)last["state"]] = (PrintResultStatus)(int)last["status"];
                }
            }

            // If a job never reported a final status, its entry is missing and the comparison
            // fails, just as it would for any status other than 打印完成.
            Assert.Equal(new Dictionary<string, PrintResultStatus> { ["once-pdf"] = PrintResultStatus.打印完成, ["once-raw"] = PrintResultStatus.打印完成 }, final);
            Assert.True(PrintHelperTests.Printed(PrintHelperTests.pdfOut, "*.pdf", since, f => PrintHelperTests.Labels(f, 2)));
            // The raw queue must hold the EPL file exactly as it was served.
            Assert.True(PrintHelperTests.Printed(PrintHelperTests.rawOut, "*.raw", since, raw => File.ReadAllBytes(raw).SequenceEqual(epl)));
        }
    }
}
