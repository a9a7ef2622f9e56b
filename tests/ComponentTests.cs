using EltaRia.Core;
using EltaRia.Data;
using EltaRia.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace EltaRia.Tests
{
    /// <summary>
    /// The platforms' print components, played by the stand-in in stubs/PrintComponents, one process each.
    /// </summary>
    public class ComponentFixture : IDisposable
    {
        internal static readonly string program = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/PrintComponents/bin/Debug/net48/PrintComponents.exe"));
        private readonly List<Process> components = new List<Process>();

        public ComponentFixture()
        {
            foreach (var plat in new[] { PrintPlatEnums.菜鸟, PrintPlatEnums.拼多多, PrintPlatEnums.抖音, PrintPlatEnums.快手, PrintPlatEnums.小红书, PrintPlatEnums.得物,
                PrintPlatEnums.京东, PrintPlatEnums.美团, PrintPlatEnums.唯品会, PrintPlatEnums.华为, PrintPlatEnums.视频号, PrintPlatEnums.爱库存 })
            {
                // The platform's enum name on the command line picks which component this process
                // plays.
                components.Add(Process.Start(new ProcessStartInfo("mono", "\"" + program + "\" --plat " + plat) { UseShellExecute = false, RedirectStandardOutput = true }));
                int port = MyDescriptionAttribute.GetAttribute(plat).WsPort;
                // Waits at most 100 × 100 ms = 10 s for the port to accept connections. A
                // component that never listens is not reported here; its tests fail on their own
                // later.
                for (int i = 0; i < 100 && !AssistantFixture.Listening(port); i++)
                {
                    Thread.Sleep(100);
                }
                // the assistant's first connection to a component compiles its client (and for wss the TLS code): done
                // here, not in a test's 3 s probe
                for (int i = 0; i < 6 && !new WebSocketClient(port, "").JudgeIsConnected(5000); i++)
                {
                }
            }
        }

        public void Dispose()
        {
            // Kills without waiting. As a class fixture this runs once, after every test in the
            // class.
            components.ForEach(p => p.Kill());
        }
    }

    /// <summary>
    /// Tests in the assistant collection share that collection's fixtures and run one after
    /// another, so they never drive the assistant at the same time.
    /// </summary>
    [Collection("assistant")]
    public class ComponentTests : IClassFixture<ComponentFixture>
    {
        /// <summary>
        /// A waybill's print data in the shape its platform's class sends on; empty gives one without any data.
        /// </summary>
        private static string Waybill(PrintPlatEnums plat, string no, bool empty = false)
        {
            // With empty the data object has no fields. Platforms that carry printData as text
            // then send an empty string instead of "{}".
            var data = empty ? new JObject() : new JObject { ["waybillCode"] = no, ["recipient"] = "张三" };
            // 京东 and 美团 send the data as a string in printData, and 视频号 as the printInfo string.
            // 唯品会, 华为 and 爱库存 send it as an object under their own keys. Every other platform uses
            // the default documentID/contents shape.
            switch (plat)
            {
                case PrintPlatEnums.京东:
                    return JsonConvert.SerializeObject(new { printName = "PDF", contents = new[] { new { tempUrl = "http://127.0.0.1/template.xml", printData = empty ? "" : data.ToString() } } });
                case PrintPlatEnums.美团:
                    return JsonConvert.SerializeObject(new { printName = "PDF", tempUrl = "http://127.0.0.1/template.xml", printData = empty ? "" : data.ToString() });
                case PrintPlatEnums.唯品会:
                    return JsonConvert.SerializeObject(new { printId = no, data });
                case PrintPlatEnums.华为:
                    return JsonConvert.SerializeObject(new { waybillNo = no, printData = data });
                case PrintPlatEnums.视频号:
                    return JsonConvert.SerializeObject(new { printInfo = empty ? "" : data.ToString(), customInfo = "", extendData = "" });
                case PrintPlatEnums.爱库存:
                    return JsonConvert.SerializeObject(new { logisticsNo = no, templateUrl = "http://127.0.0.1/template.xml", @params = data });
                default:
                    return JsonConvert.SerializeObject(new { documentID = no, contents = new[] { new { templateURL = "http://127.0.0.1/template.xml", data } } });
            }
        }

        /// <summary>
        /// The task's state lets a test pick the answers to this print out of everything the
        /// session receives.
        /// </summary>
        private static object Print(string state, PrintPlatEnums plat, bool preview, params object[] logistics) =>
            new { cmd = "print", state, printPlat = plat, task = new { printer = "PDF", preview, platAppId = "app-1", logistics } };

        /// <summary>
        /// plat only chooses the shape of printDataJson. Its default, 菜鸟, gives the default shape
        /// that every platform without its own case in Waybill shares.
        /// </summary>
        private static object Bill(string no, bool empty = false, string type = null, PrintPlatEnums plat = PrintPlatEnums.菜鸟) => new { logisticsNo = no, printDataJson = Waybill(plat, no, empty), type };

        /// <summary>
        /// The first message for the state that reports it done: neither waiting, printing nor rendering.
        /// </summary>
        private static JObject Done(ErpSession erp, string state, List<JObject> before = null) => erp.Next(m =>
        {
            // Skips messages for other states and messages without a status.
            if ((string)m["state"] != state || m["status"] == null) return false;
            // A message with one of the three in-progress statuses goes into before, so the caller
            // can inspect the progress it saw. The predicate accepts only the first status outside
            // these three, and Next waits at most 30 s.
            if (new[] { PrintResultStatus.打印中, PrintResultStatus.渲染中, PrintResultStatus.处理中 }.Contains((PrintResultStatus)(int)m["status"]))
            {
                before?.Add(m);
                return false;
            }
            return true;
        }, 30);

        /// <summary>
        /// Keys the results by waybill number, so two results with the same number would make
        /// ToDictionary throw.
        /// </summary>
        private static Dictionary<string, bool> Waybills(JObject message) => message["logisticsResults"].ToDictionary(r => (string)r["logisticsNo"], r => (bool)r["isSuccess"]);

        [Theory]
        [InlineData(PrintPlatEnums.菜鸟, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.菜鸟缓存打印, PrintResultStatus.打印成功)]
        [InlineData(PrintPlatEnums.拼多多, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.抖音, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.快手, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.小红书, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.得物, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.京东, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.唯品会, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.华为, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.视频号, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.爱库存, PrintResultStatus.打印完成)]
        public void TwoWaybillsPrintAndTheSessionHearsTheirCompletion(PrintPlatEnums plat, PrintResultStatus done)
        {
            // The enum number keeps each InlineData row's state distinct, so no row repeats
            // another's state and meets the 205 refusal.
            var state = "two-" + (int)plat;
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                // The waybill numbers derive from the state, so they are unique per row too.
                erp.Send(Print(state, plat, false, Bill(state + "-A", plat: plat), Bill(state + "-B", plat: plat)));
                var progress = new List<JObject>();
                var last = Done(erp, state, progress);

                // 菜鸟缓存打印 ends in 打印成功 rather than 打印完成, as its InlineData row says.
                Assert.Equal(done, (PrintResultStatus)(int)last["status"]);
                Assert.Equal(new Dictionary<string, bool> { [state + "-A"] = true, [state + "-B"] = true }, Waybills(last));
                // Every progress message seen before the end must report success, both overall and
                // for each waybill it lists.
                Assert.All(progress, m => Assert.True((bool)m["isSuccess"] && Waybills(m).Values.All(ok => ok), "progress before completion tells no failure: " + m));
            }
        }

        /// <summary>
        /// The text of the PDFs the printer wrote since the given time, once it names every waybill or after 10 s.
        /// </summary>
        private static string PrintedText(DateTime since, params string[] waybills)
        {
            // This is the PDF printer's output folder in the user's home directory.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            string text = "";
            // text starts empty, so at least one pass always runs. The loop stops early once every
            // name is found; otherwise it ends after 100 passes of 100 ms and returns the text it
            // last read.
            for (int i = 0; i < 100 && !waybills.All(text.Contains); i++)
            {
                Thread.Sleep(100);
                // Each pass rereads every PDF written at or after since, with pdftotext writing to
                // standard output, so files that appear late are still picked up.
                text = string.Join("\n", Directory.GetFiles(folder, "*.pdf").Where(f => File.GetLastWriteTime(f) >= since).Select(f =>
                {
                    var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "\"" + f + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
                    return pdftotext.StandardOutput.ReadToEnd();
                }));
            }
            return text;
        }

        [Fact]
        public void TheCainiaoComponentPrintsOnePagePerWaybillWithItsData()
        {
            // Going one second back means a PDF stamped within the second before the print still
            // passes the LastWriteTime filter.
            var since = DateTime.Now.AddSeconds(-1);
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                erp.Send(Print("pages", PrintPlatEnums.菜鸟, false, Bill("PAGES-A"), Bill("PAGES-B")));
                // Waits for completion inside the session, then reads the PDFs after it is closed.
                Done(erp, "pages");
            }
            string text = PrintedText(since, "PAGES-A", "PAGES-B");
            // Each waybill's data field must appear in the printed text, which shows the data
            // reached the page and not only the number.
            Assert.Contains("waybillCode: PAGES-A", text);
            Assert.Contains("waybillCode: PAGES-B", text);
        }

        [Fact]
        public void TwoPrintsSentTogetherArePrintedAndGetPrintResultsAnswersEachTask()
        {
            var since = DateTime.Now.AddSeconds(-1);
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                // A single prints command carries two print requests, each with its own state; the
                // outer state only labels the batch.
                erp.Send(new { cmd = "prints", state = "batch", printRequests = new[] { Print("batch-1", PrintPlatEnums.小红书, false, Bill("BATCH-1")), Print("batch-2", PrintPlatEnums.小红书, false, Bill("BATCH-2")) } });
                var finished = new List<JObject>();
                // Collects up to two completion messages whose state starts with batch-. The loop
                // also stops when Next gives null after 30 s, which leaves finished short and
                // fails the assertion below.
                for (JObject m; finished.Count < 2 && (m = erp.Next(x => ((string)x["state"])?.StartsWith("batch-") == true && x["status"] != null && (int)x["status"] == (int)PrintResultStatus.打印完成, 30)) != null;)
                {
                    finished.Add(m);
                }
                erp.Send(new { cmd = "getPrintResults", state = "batch", taskList = new[] { new { state = "batch-1", printPlat = PrintPlatEnums.小红书 }, new { state = "batch-2", printPlat = PrintPlatEnums.小红书 } } });
                var results = (JArray)erp.Next(m => (string)m["cmd"] == "getPrintResults", 15)["taskResults"];

                // Completions may arrive in either order, hence the sort. The getPrintResults
                // answer must keep the order of taskList.
                Assert.Equal(new[] { "batch-1", "batch-2" }, finished.Select(m => (string)m["state"]).OrderBy(x => x));
                Assert.Equal(new[] { "batch-1", "batch-2" }, results.Select(r => (string)r["state"]));
                Assert.All(results, r => Assert.Equal(PrintResultStatus.打印完成, (PrintResultStatus)(int)r["status"]));
            }
            string text = PrintedText(since, "BATCH-1", "BATCH-2");
            Assert.Contains("waybillCode: BATCH-1", text);
            Assert.Contains("waybillCode: BATCH-2", text);
        }

        [Fact]
        public void TestPrintPortSucceedsForARunningComponent()
        {
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                erp.Send(new { cmd = "testPrintPort", state = "port-xhs", printPlat = PrintPlatEnums.小红书 });
                // Waits up to 15 s for the answer carrying this state and expects SUCCESS for the
                // running 小红书 component.
                Assert.Equal("SUCCESS", (string)erp.Next("port-xhs", 15)["message"]);
            }
        }

        [Theory]
        [InlineData(PrintPlatEnums.菜鸟, PrintResultStatus.打印完成)]
        [InlineData(PrintPlatEnums.菜鸟缓存打印, PrintResultStatus.打印成功)]
        public void WithPreviewBeforePrintingAQuickPrintIsPrintedFromTheComponentsPreview(PrintPlatEnums plat, PrintResultStatus done)
        {
            // the component's folder, where it writes its previews, as 检索打印助手 saves it
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "PrintConfig.txt");
            // null records that the file was absent, so finally deletes it instead of writing
            // content back.
            var saved = File.Exists(file) ? File.ReadAllText(file) : null;
            MemoryPrintConfig.SavePrintConfig(new List<PrintConfig> { new PrintConfig { PrintPlat = plat, FolderPath = Path.GetDirectoryName(ComponentFixture.program) } });
            var previewFirst = Settings.Default.IsRunPreviewPrint;
            // This is a global setting, restored in finally so later tests in the collection print
            // as before.
            Settings.Default.IsRunPreviewPrint = true;
            var state = "first-preview-" + (int)plat;
            var since = DateTime.Now.AddSeconds(-1);
            try
            {
                using (var erp = new ErpSession(Settings.Default.WsPort))
                {
                    // The waybills carry type KJ, the quick-print kind that this test expects to
                    // be printed from the component's preview.
                    erp.Send(Print(state, plat, false, Bill(state + "-A", type: "KJ"), Bill(state + "-B", type: "KJ")));
                    var last = Done(erp, state);

                    Assert.Equal(done, (PrintResultStatus)(int)last["status"]);
                    Assert.Equal(new Dictionary<string, bool> { [state + "-A"] = true, [state + "-B"] = true }, Waybills(last));
                }
                // the assistant prints the component's preview as pictures: one page per waybill, not blank
                Assert.True(PrintHelperTests.Printed(PrintHelperTests.pdfOut, "*.pdf", since, pdf =>
                {
                    // Printed hands each PDF written since the start to this check, which passes
                    // only with exactly two pages, one per waybill.
                    using (var document = PdfiumViewer.PdfDocument.Load(new MemoryStream(File.ReadAllBytes(pdf))))
                    {
                        return document.PageCount == 2 && Enumerable.Range(0, 2).All(page =>
                        {
                            using (var image = (System.Drawing.Bitmap)document.Render(page, 200, 280, 72, 72, false))
                            {
                                // Each page is rendered to a 200×280 bitmap at 72 dpi and scanned
                                // row by row, with i % 200 as x and i / 200 as y, so i = 401 is
                                // pixel (1, 2). One pixel below 0.5 brightness is enough to count
                                // the page as not blank.
                                return Enumerable.Range(0, 200 * 280).Any(i => image.GetPixel(i % 200, i / 200).GetBrightness() < 0.5);
                            }
                        });
                    }
                }));
            }
            finally
            {
                Settings.Default.IsRunPreviewPrint = previewFirst;
                // Restores the print config as it was before the test, even after a failed
                // assertion.
                if (saved == null) File.Delete(file); else File.WriteAllText(file, saved);
            }
        }

        [Theory]
        [InlineData(PrintPlatEnums.菜鸟)]
        [InlineData(PrintPlatEnums.菜鸟缓存打印)]
        public void WithPreviewBeforePrintingAPausedPrinterAnswersItsStatusAndPrintsNothing(PrintPlatEnums plat)
        {
            // The enum number in the name keeps the two rows' queues apart.
            var printer = "PAUSED" + (int)plat;
            // Creates a raw CUPS queue writing to a file and then disables it, so the printer
            // reports itself paused and any job sent would stay listed.
            Process.Start("lpadmin", "-p " + printer + " -E -v rawfile:/var/spool/cups-raw -m raw").WaitForExit();
            Process.Start("cupsdisable", printer).WaitForExit();
            var previewFirst = Settings.Default.IsRunPreviewPrint;
            Settings.Default.IsRunPreviewPrint = true;
            var state = "paused-" + (int)plat;
            try
            {
                using (var erp = new ErpSession(Settings.Default.WsPort))
                {
                    erp.Send(new { cmd = "print", state, printPlat = plat, task = new { printer, preview = false, platAppId = "app-1", logistics = new[] { Bill(state + "-A", type: "KJ") } } });
                    // Takes the first failed answer whose state starts with this test's state,
                    // waiting up to 30 s.
                    var answer = erp.Next(m => ((string)m["state"] ?? "").StartsWith(state) && (bool?)m["isSuccess"] == false, 30);

                    // The answer must carry the paused-printer message exactly as written here.
                    Assert.Equal("打印异常，当前打印机状态：已暂停", (string)answer["message"]);
                }
                var jobs = Process.Start(new ProcessStartInfo("lpstat", "-o " + printer) { UseShellExecute = false, RedirectStandardOutput = true });
                // An empty job list shows that nothing was sent to the paused queue.
                Assert.Equal("", jobs.StandardOutput.ReadToEnd());
            }
            finally
            {
                Settings.Default.IsRunPreviewPrint = previewFirst;
                // Removes the queue even when an assertion failed.
                Process.Start("lpadmin", "-x " + printer).WaitForExit();
            }
        }

        [Theory]
        [InlineData(PrintPlatEnums.菜鸟)]
        [InlineData(PrintPlatEnums.菜鸟缓存打印)]
        [InlineData(PrintPlatEnums.拼多多)]
        [InlineData(PrintPlatEnums.快手)]
        [InlineData(PrintPlatEnums.小红书)]
        [InlineData(PrintPlatEnums.京东)]
        [InlineData(PrintPlatEnums.唯品会)]
        [InlineData(PrintPlatEnums.视频号)]
        [InlineData(PrintPlatEnums.爱库存)]
        public void AWaybillTheComponentRefusesReachesTheSessionAsFailed(PrintPlatEnums plat)
        {
            var state = "bad-" + (int)plat;
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                // B carries no data, which the component refuses, while A is a full waybill. 得物
                // and 华为 are not among these rows; they are covered by the whole-task test below.
                erp.Send(Print(state, plat, false, Bill(state + "-A", plat: plat), Bill(state + "-B", empty: true, plat: plat)));

                // The answer must list A as printed and B as failed rather than failing the whole
                // task.
                Assert.Equal(new Dictionary<string, bool> { [state + "-A"] = true, [state + "-B"] = false }, Waybills(Done(erp, state)));
            }
        }

        [Fact]
        public void AnAikucunWaybillWithoutItsNumberFailsTheTaskTheSessionWasToldIsSent()
        {
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                // A null number leaves both logisticsNo and the data's waybillCode null.
                erp.Send(Print("akc-no-number", PrintPlatEnums.爱库存, false, Bill(null, plat: PrintPlatEnums.爱库存)));

                // The session was told the task was sent, yet the final status must still be 打印失败.
                Assert.Equal(PrintResultStatus.打印失败, (PrintResultStatus)(int)Done(erp, "akc-no-number")["status"]);
            }
        }

        [Theory]
        [InlineData(PrintPlatEnums.得物)]
        [InlineData(PrintPlatEnums.华为)]
        public void AnAnswerWithoutWaybillResultsFailsTheWholeTask(PrintPlatEnums plat)
        {
            var state = "whole-" + (int)plat;
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                erp.Send(Print(state, plat, false, Bill(state + "-A", plat: plat), Bill(state + "-B", empty: true, plat: plat)));

                // For these two platforms one refused waybill makes the whole task 打印失败.
                Assert.Equal(PrintResultStatus.打印失败, (PrintResultStatus)(int)Done(erp, state)["status"]);
            }
        }

        [Fact]
        public void MeituanPrintsItsFirstWaybillOverWssAndCompletes()
        {
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                // In the fixture, 美团's component is reached over wss, whose TLS code was warmed up
                // there.
                erp.Send(Print("mt", PrintPlatEnums.美团, false, Bill("MT-A", plat: PrintPlatEnums.美团), Bill("MT-B", plat: PrintPlatEnums.美团)));
                var last = Done(erp, "mt");

                Assert.Equal(PrintResultStatus.打印完成, (PrintResultStatus)(int)last["status"]);
                Assert.True((bool)last["isSuccess"]);
            }
        }

        [Theory]
        [InlineData(PrintPlatEnums.菜鸟)]
        [InlineData(PrintPlatEnums.视频号)]
        public void ARepeatedRequestIsRefusedWithCode205(PrintPlatEnums plat)
        {
            var state = "twice-" + (int)plat;
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                erp.Send(Print(state, plat, false, Bill(state + "-A", plat: plat)));
                // The first request must finish before the repeat, so the refusal concerns the
                // reused state and not an overlapping task.
                Done(erp, state);
                erp.Send(Print(state, plat, false, Bill(state + "-A", plat: plat)));

                // Next itself filters for code 205, so the test fails if no such answer arrives
                // within 15 s.
                Assert.Equal("205", (string)erp.Next(m => (string)m["state"] == state && (string)m["code"] == "205", 15)["code"]);
            }
        }

        [Fact]
        public void AQuickPrintBatchLargerThanOneTaskIsSentInTasksAndCompletesAsOne()
        {
            // TaskLogisticsCount + 5 waybills is more than one task holds; with a count of 10 that
            // is 15 waybills.
            var bills = Enumerable.Range(1, Settings.Default.TaskLogisticsCount + 5).Select(i => Bill("KJ-" + i, type: "KJ")).ToArray();
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                erp.Send(Print("kj", PrintPlatEnums.菜鸟, false, bills));
                var last = Done(erp, "kj");

                Assert.Equal(PrintResultStatus.打印完成, (PrintResultStatus)(int)last["status"]);
                // The final message must count every waybill of the batch as printed, across all
                // the tasks it was sent in.
                Assert.Equal(bills.Length, Waybills(last).Count(w => w.Value));
            }
        }

        [Theory]
        [InlineData(PrintPlatEnums.菜鸟)]
        [InlineData(PrintPlatEnums.京东)]
        public void APreviewIsServed(PrintPlatEnums plat)
        {
            var state = "preview-" + (int)plat;
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                // preview true asks for a preview instead of printing.
                erp.Send(Print(state, plat, true, Bill("PV-A", plat: plat), Bill("PV-B", plat: plat)));
                // Skips messages without a previewURL and waits up to 15 s for one that has it.
                var url = (string)erp.Next(m => (string)m["state"] == state && !string.IsNullOrEmpty((string)m["previewURL"]), 15)["previewURL"];

                // Downloads the served PDF and expects one page per waybill.
                Assert.Equal(2, new iTextSharp.text.pdf.PdfReader(new WebClient().DownloadData(url)).NumberOfPages);
            }
        }

        [Theory]
        [InlineData(PrintPlatEnums.小红书)]
        [InlineData(PrintPlatEnums.得物)]
        public void GetPrintAsksTheComponentForTheTasksItTook(PrintPlatEnums plat)
        {
            string asked = "asked-" + (int)plat, never = "never-" + (int)plat;
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                // Both rows use the default waybill shape, which 小红书 and 得物 share.
                erp.Send(Print(asked, plat, false, Bill("ASK-A"), Bill("ASK-B")));
                Done(erp, asked);
                erp.Send(new { cmd = "getPrint", state = asked, printPlat = plat });
                // Any cmd starting with getPrint matches, provided the state is the one asked
                // about.
                var known = erp.Next(m => ((string)m["cmd"]).StartsWith("getPrint") && (string)m["state"] == asked, 15);
                erp.Send(new { cmd = "getPrint", state = never, printPlat = plat });
                var unknown = erp.Next(m => ((string)m["cmd"]).StartsWith("getPrint") && (string)m["state"] == never, 15);

                Assert.Equal(PrintResultStatus.打印完成, (PrintResultStatus)(int)known["status"]);
                // The keys must come in the order the waybills were sent.
                Assert.Equal(new[] { "ASK-A", "ASK-B" }, Waybills(known).Keys);
                // A state the component never took gives a failed answer.
                Assert.False((bool)unknown["isSuccess"]);
            }
        }

        [Fact]
        public void APrinterConfigurationReachesTheCainiaoComponentAlsoForVipshop()
        {
            using (var erp = new ErpSession(Settings.Default.WsPort))
            {
                foreach (var plat in new[] { PrintPlatEnums.菜鸟, PrintPlatEnums.唯品会 })
                {
                    // The same printer config is sent for 菜鸟 and 唯品会, and both must be accepted.
                    erp.Send(new { cmd = "setPrinterConfig", state = "cfg-" + (int)plat, printPlat = plat, printer = new { name = "PDF", paperSize = new { width = 100, height = 150 } } });
                    Assert.True((bool)erp.Next(m => (string)m["cmd"] == "setPrinterConfig" && (string)m["state"] == "cfg-" + (int)plat, 15)["isSuccess"]);
                }
                // A printer that does not exist must be refused.
                erp.Send(new { cmd = "setPrinterConfig", state = "cfg-none", printPlat = PrintPlatEnums.菜鸟, printer = new { name = "NoSuchPrinter" } });
                Assert.False((bool)erp.Next(m => (string)m["cmd"] == "setPrinterConfig" && (string)m["state"] == "cfg-none", 15)["isSuccess"]);
            }
        }
    }
}
