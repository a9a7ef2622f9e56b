/*
 * Starts the assistant's services once for every class in the "assistant" collection. Each test
 * talks to them over WebSocket as the ERP does, through its own ErpSession. Every request carries
 * a state, and tests pick their reply by that state, skipping status messages and other replies.
 * Beyond the simple commands, the tests cover refused requests, PDF merging served through the
 * file server, and the order in which one printer's queued jobs run and hand out their results.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.Interface;
using EltaRia.Properties;
using EltaRia.TaskManager;
using EltaRia.View;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace EltaRia.Tests
{
    /// <summary>
    /// The assistant's services as the program starts them: the task manager with the print plug-in,
    /// which runs the ERP's WebSocket service, and the file server on 8100.
    /// </summary>
    public class AssistantFixture : IDisposable
    {
        /// <summary>
        /// Public so tests can reach the running manager. It is stopped only when the whole
        /// collection has finished.
        /// </summary>
        public readonly TaskManager.TaskManager TaskManager = new TaskManager.TaskManager();
        private readonly MyHttpServer httpServer = new MyHttpServer();

        public AssistantFixture()
        {
            // The WebSocket service comes up in the background, so the constructor polls its port
            // below rather than assuming it is ready.
            TaskManager.Start(new List<TaskManagerPlugInsEnum> { TaskManagerPlugInsEnum.PrintTaskManager });
            httpServer.Start(8100);
            // Up to 50 tries 100 ms apart, about 5 s. If the port never opens, the fixture still
            // finishes, and it is the tests' sessions that fail.
            for (int i = 0; i < 50 && !Listening(Settings.Default.WsPort); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// A plain TCP connect tells whether anything is listening on the loopback port. A refused
        /// connection raises SocketException, which reads as not listening.
        /// </summary>
        public static bool Listening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            TaskManager.Stop();
            // The file server is closed after the task manager is stopped.
            httpServer.close();
        }
    }

    /// <summary>
    /// Ties the fixture to the collection name. xUnit creates one AssistantFixture for all classes
    /// marked [Collection("assistant")] and disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("assistant")]
    public class AssistantCollection : ICollectionFixture<AssistantFixture>
    {
    }

    [Collection("assistant")]
    public class WebSocketManagerTests
    {
        /// <summary>
        /// A new session per test, so replies to one test never wait in another test's queue.
        /// </summary>
        private static ErpSession Session() => new ErpSession(Settings.Default.WsPort);

        [Fact]
        public void GetVersionAnswersTheSettingsVersion()
        {
            using (var erp = Session())
            {
                erp.Send(new { cmd = "getVersion", state = "v1" });
                Assert.Equal(Settings.Default.Version, (string)erp.Next("v1")["version"]);
            }
        }

        [Fact]
        public void ACommandIsHandledAfterTheOneBeforeItIsAnswered()
        {
            using (var erp = Session())
            {
                // 得物 is not running: its port test waits about 3 s for a connection
                erp.Send(new { cmd = "testPrintPort", state = "slow", printPlat = PrintPlatEnums.得物 });
                // The pause lets the slow command arrive first; the quick one is sent while the
                // slow one is still being handled.
                Thread.Sleep(500);
                erp.Send(new { cmd = "getVersion", state = "quick" });

                // The first reply for either state must be the slow one. The later getVersion is
                // answered only after it, even though on its own it would take no time.
                Assert.Equal("slow", (string)erp.Next(m => (string)m["state"] == "slow" || (string)m["state"] == "quick", 15)["state"]);
            }
        }

        [Fact]
        public void GetMacAddressAnswersAMacOfThisMachine()
        {
            using (var erp = Session())
            {
                erp.Send(new { cmd = "getMacAddress", state = "m1" });
                // Six pairs of upper-case hex digits joined by hyphens.
                Assert.Matches("^([0-9A-F]{2}-){5}[0-9A-F]{2}$", (string)erp.Next("m1")["macAddress"]);
            }
        }

        [Fact]
        public void GetPrintersListsTheQueuesAndTheDefault()
        {
            using (var erp = Session())
            {
                erp.Send(new { cmd = "getPrinters", state = "p1" });
                var reply = erp.Next("p1");
                var names = reply["printers"].Select(p => (string)p["name"]).ToList();
                // The names must match the installed printers, in the same order.
                Assert.Equal(PrinterSettings.InstalledPrinters.Cast<string>(), names);
                Assert.Contains((string)reply["defaultPrinter"], names);
            }
        }

        [Fact]
        public void AnUnknownCommandIsRefusedByName()
        {
            using (var erp = Session())
            {
                erp.Send(new { cmd = "hello", state = "u1" });
                var reply = erp.Next("u1");
                Assert.False((bool)reply["isSuccess"]);
                Assert.Equal("未知“hello”的命令", (string)reply["message"]);
            }
        }

        [Fact]
        public void AClientSendsItsFirstMessageOnceItsConnectionOpens()
        {
            // Uses the assistant's own WebSocketClient instead of an ErpSession. SendMessage must
            // report SUCCESS for a message sent right after the client is created, before its
            // connection has had time to open.
            var client = new WebSocketClient(Settings.Default.WsPort, "");
            try
            {
                Assert.Equal("SUCCESS", client.SendMessage("{\"cmd\":\"getVersion\",\"state\":\"first\"}"));
            }
            finally
            {
                // Disposed in finally, so a failed assertion does not leave the connection open.
                client.Dispose();
            }
        }

        [Fact]
        public void TestPrintPortFailsForAComponentThatIsNotRunning()
        {
            using (var erp = Session())
            {
                erp.Send(new { cmd = "testPrintPort", state = "t1", printPlat = PrintPlatEnums.得物 });
                Assert.Equal("FAILED", (string)erp.Next("t1")["message"]);
            }
        }

        [Fact]
        public void StartPrintAppChecksItsListAndAddsThePlatformsToTheAutoStartList()
        {
            using (var erp = Session())
            {
                // An empty platform list is refused before anything is started.
                erp.Send(new { cmd = "startPrintApp", state = "s0", PrintPlats = new int[0] });
                Assert.Equal("请输入需要启动的平台值！", (string)erp.Next("s0")["message"]);

                // 得物 is not installed beside the program
                erp.Send(new { cmd = "startPrintApp", state = "s1", PrintPlats = new[] { PrintPlatEnums.得物 } });
                Assert.Equal("【得物】打印组件启动异常，请手动启动控件", (string)erp.Next("s1")["message"]);
                // PowerOnPrintApps is a comma-separated list of numeric enum values. The platform
                // is added to it even though its start failed.
                Assert.Contains(((int)PrintPlatEnums.得物).ToString(), Settings.Default.PowerOnPrintApps.Split(','));
            }
        }

        [Fact]
        public void PdfMergeJoinsTheFilesAndServesTheResult()
        {
            // two files of the same name, the second from another host
            var one = TestFiles.ServedPdf("merge.pdf", "ONE");
            TestFiles.ServedPdf("merge-two.pdf", "TWO", 2);
            // The second file's bytes are served by a separate listener on 18651 under the same
            // name, merge.pdf, as the first. The merge must keep both files even though their
            // names collide.
            var two = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Pdf", "merge-two.pdf"));
            var other = new HttpListener();
            other.Prefixes.Add("http://127.0.0.1:18651/");
            other.Start();
            // BeginGetContext is called once, so this listener answers a single request.
            other.BeginGetContext(result =>
            {
                var context = other.EndGetContext(result);
                context.Response.OutputStream.Write(two, 0, two.Length);
                context.Response.Close();
            }, null);
            try
            {
                using (var erp = Session())
                {
                    erp.Send(new { cmd = "pdfMerge", state = "pm1", pdfs = new[] { one, "http://127.0.0.1:18651/other/merge.pdf" } });
                    var location = (string)erp.Next("pm1")["pdfLocation"];

                    Assert.StartsWith("http://127.0.0.1:8100/", location);
                    var merged = new PdfReader(new WebClient().DownloadData(location));
                    // One page from the first file plus two from the second. The files must stay
                    // in the order they were given, so page 1 comes from the first file and page 3
                    // from the second.
                    Assert.Equal(3, merged.NumberOfPages);
                    // Page content is read as raw PDF operators, where text sits inside
                    // parentheses, so those are removed before searching.
                    Assert.Contains("ONE page 1", Encoding.UTF8.GetString(merged.GetPageContent(1)).Replace("(", "").Replace(")", ""));
                    Assert.Contains("TWO page 2", Encoding.UTF8.GetString(merged.GetPageContent(3)).Replace("(", "").Replace(")", ""));
                }
            }
            finally
            {
                // Close stops the extra listener even when an assertion has failed.
                other.Close();
            }
        }

        [Fact]
        public void APrintWithoutLogisticsIsRefused()
        {
            using (var erp = Session())
            {
                erp.Send(new { cmd = "print", state = "e1", printPlat = PrintPlatEnums.菜鸟, task = new { printer = "x", logistics = new object[0] } });
                // Matched by its message rather than its state, so the refusal is found whatever
                // state it carries.
                Assert.Equal("打印项不能为空", (string)erp.Next(m => (string)m["message"] == "打印项不能为空")["message"]);
            }
        }

        [Fact]
        public void GetPrintAnswersThroughThePlatformClass()
        {
            using (var erp = Session())
            {
                erp.Send(new { cmd = "getPrint", state = "g1", printPlat = PrintPlatEnums.万里牛自定义打印 });
                // Matched by cmd rather than state, so the reply is found whatever state it
                // carries.
                var reply = erp.Next(m => (string)m["cmd"] == "getPrint");
                Assert.False((bool)reply["isSuccess"]);
                Assert.Contains("平台万里牛自定义打印暂不支持设置打印结果查询", (string)reply["message"]);
            }
        }

        [Fact]
        public void AQueuedPrintForAMissingComponentReachesTheSessionAsItsConnectionFailure()
        {
            using (var erp = Session())
            {
                // 视频号 is not installed beside the program (it is left for the download job), so no restart can reach it
                erp.Send(new { cmd = "print", state = "sph1", printPlat = PrintPlatEnums.视频号, task = new { printer = "x", logistics = new[] { new { logisticsNo = "SPH1", printDataJson = "{}" } } } });
                // Waits up to 30 s instead of the default 10, since the failure reply comes only
                // after the component cannot be reached.
                var reply = erp.Next("sph1", 30);
                Assert.False((bool)reply["isSuccess"]);
                // 平台视频号打印组件连接异常…, or 客户端连接已断开 when a client made while a component ran is kept
                Assert.Contains("连接", (string)reply["message"]);
            }
        }

        [Fact]
        public void APrintersJobsRunInOrderAndAJobThatWaitsTakesItsResultBeforeTheNext()
        {
            // A waybill of a type the assistant does not print is taken and reported as printed.
            var waybill = TestFiles.Served("waybill.txt", Encoding.ASCII.GetBytes("nothing"));
            // The machine's default printer. Per the comment above, the waybill's type means
            // nothing is actually printed.
            string printer = new PrinterSettings().PrinterName;
            using (var erp = Session())
            {
                // w1 asks to wait for its result and is sent first. w0 does not wait and is sent
                // right after it to the same printer.
                erp.Send(new { cmd = "print", state = "w1", printPlat = PrintPlatEnums.万里牛自定义打印, isWaitTaskComplete = 1, task = new { printer, logistics = new[] { new { logisticsNo = "W1", pdfUrl = waybill } } } });
                erp.Send(new { cmd = "print", state = "w0", printPlat = PrintPlatEnums.万里牛自定义打印, isWaitTaskComplete = 0, task = new { printer, logistics = new[] { new { logisticsNo = "W0", pdfUrl = waybill } } } });

                // The first completion of any state must be w1's, because w0 waits behind it in
                // the printer's queue.
                var done = erp.Next(m => (int)m["status"] == (int)PrintResultStatus.打印完成, 20);
                Assert.Equal("w1", (string)done["state"]);
                Assert.NotNull(erp.Next(m => (string)m["state"] == "w0" && (int)m["status"] == (int)PrintResultStatus.打印完成, 20));
            }
            // A new PrintManage reads the stored results after the session has closed. w0's result
            // was left unread. w1's was already taken by its waiting job, so reading it again
            // finds nothing and counts as 打印失败, as with the read-once rule in PrintRulesTests.
            var printManage = new PrintManage();
            Assert.Equal(PrintResultStatus.打印完成, printManage.JudgePrintComplete(PrintPlatEnums.万里牛自定义打印, new PrintRequest { state = "w0" }));
            Assert.Equal(PrintResultStatus.打印失败, printManage.JudgePrintComplete(PrintPlatEnums.万里牛自定义打印, new PrintRequest { state = "w1" }));
        }
    }
}
