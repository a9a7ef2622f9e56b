/*
 * Tests the program's windows by showing FrmMain or a settings form, pumping its message loop with
 * Application.DoEvents, and raising private handlers and designer-wired Click events through
 * reflection. A dialog opened by a click is answered by a WinForms timer that Answer starts before
 * the click, because the modal loop blocks the test thread. Results are checked outside the
 * window: new lines in explorer.log, saved config and settings files, registry Run values, CUPS
 * printers, child processes and listening ports. The tests share the program's Settings, files and
 * process table, so several of them undo their changes in a finally block.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.Properties;
using EltaRia.View;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace EltaRia.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Searches the whole control tree, because searchAllChildren is true. Single throws unless
        /// exactly one control has the name, so a missing or repeated name fails the test at once.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        /// <summary>
        /// Sits next to the test binaries and may already hold lines from earlier runs, so the tile
        /// menu test reads only the lines added after its own count.
        /// </summary>
        private static readonly string explorerLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "explorer.log");

        /// <summary>
        /// The main window, shown, once its platform tiles are there. The program shows one per run: here each
        /// starts the task manager with new plug-ins, as a new run does, so the probe reports to this window alone.
        /// </summary>
        private static FrmMain ShownMain()
        {
            TaskManager.TaskManager.Ins.PrintTaskManager = new TaskManager.PrintTaskManager();
            TaskManager.TaskManager.Ins.TestPrintAppIsStartTaskManager = new TaskManager.PlugIns.TestPrintAppIsStartTaskManager();
            var form = new FrmMain();
            form.Show();
            // Counts pump passes rather than time, since it never sleeps; after 200 passes the
            // form is returned whether or not the tile has appeared.
            for (int i = 0; i < 200 && form.Controls.Find("pic_得物", true).Length == 0; i++)
            {
                Application.DoEvents();
            }
            return form;
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a renamed field surfaces as a
        /// NullReferenceException rather than as a failed assertion.
        /// </summary>
        private static object Field(FrmMain form, string name) => typeof(FrmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Clicks a control or a menu item: raises its Click event, as the designer wired it.
        /// </summary>
        private static void Click(object item) => item.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null).Invoke(item, new object[] { EventArgs.Empty });

        /// <summary>
        /// Does the action, and answers the first dialog it opens that read recognizes; returns what read saw in it.
        /// </summary>
        private static string Answer(Action action, Func<Form, string> read, DialogResult answer)
        {
            // A Windows Forms timer raises Tick on the UI thread, so it runs inside the modal loop
            // that action enters; this is how a reply reaches a dialog while action is still
            // blocked.
            string seen = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (var dialog in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // The assignment keeps seen null for forms that read rejects; once it is
                        // set, the seen == null check stops later forms in the same tick from
                        // replacing it. Setting DialogResult on a modal form closes it, so action
                        // returns. If action opens no dialog, null is returned.
                        if (seen == null && (seen = read(dialog)) != null)
                        {
                            timer.Stop();
                            dialog.DialogResult = answer;
                        }
                    }
                };
                // Started before action, because action may not return until its dialog is
                // answered.
                timer.Start();
                action();
            }
            return seen;
        }

        /// <summary>
        /// Recognizes only a form whose type is named MessageBoxForm and reads its private
        /// msgbox_text. It returns null for every other form, so Answer passes over them.
        /// </summary>
        private static string MessageText(Form dialog) => dialog.GetType().Name == "MessageBoxForm" ? (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog) : null;

        /// <summary>
        /// Polls about every 100 ms, pumping messages between checks, and evaluates the condition
        /// once more at the end. For example, seconds = 10 allows up to 100 polls, so a condition
        /// that turns true during the last sleep still passes.
        /// </summary>
        private static bool Until(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            return condition();
        }

        private static Process StartAkc()
        {
            // Runs the exe directly rather than through the shell, with its own folder as the
            // working directory, and requires a process of that name to appear within 10 seconds.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AkcPrintClient");
            var process = Process.Start(new ProcessStartInfo(Path.Combine(folder, "AkcPrintClient.exe")) { UseShellExecute = false, WorkingDirectory = folder });
            Assert.True(Until(() => Process.GetProcessesByName("AkcPrintClient").Length > 0, 10));
            return process;
        }

        [Fact]
        public void TheTileMenuOpensAComponentsLogFolderAndStopsItAndMoreOpensTheAssistantsLog()
        {
            var component = StartAkc();
            var form = ShownMain();
            try
            {
                var menu = (Control)Field(form, "ucContextMenu1");
                // Raises the tile's private right-click handler at (5,5), which prepares the
                // context menu for that tile before the menu items are clicked.
                typeof(FrmMain).GetMethod("PictureBox_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { Find<PictureBox>(form, "pic_爱库存"), new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0) });
                // Lines already in the log are skipped later, so only openings caused by this test
                // count.
                var logged = File.Exists(explorerLog) ? File.ReadAllLines(explorerLog).Length : 0;

                Click(menu.Controls.Cast<Control>().Single(c => c.Text == "查看日志"));
                Click(Field(form, "btnLog"));
                Click(menu.Controls.Cast<Control>().Single(c => c.Text == "退出"));

                // Waits for at least two new " open " lines: one for the component's log folder
                // and one for the program's own log folder.
                Assert.True(Until(() => File.Exists(explorerLog) && File.ReadAllLines(explorerLog).Skip(logged).Count(l => l.Contains(" open ")) >= 2, 10));
                // Keeps the text after " open " (6 characters), collapses "//" and drops a
                // trailing "/". For example, ".../bin//AkcPrintClient/log/" becomes
                // ".../bin/AkcPrintClient/log", which matches Path.Combine below.
                var opened = File.ReadAllLines(explorerLog).Skip(logged).Where(l => l.Contains(" open ")).Select(l => l.Substring(l.IndexOf(" open ") + 6).Replace("//", "/").TrimEnd('/')).ToList();
                Assert.Contains(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AkcPrintClient", "log"), opened);
                Assert.Contains(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log"), opened);
                // The 退出 item must have ended the component started at the top within 10 seconds.
                Assert.True(component.WaitForExit(10000));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void SearchingSavesTheFolderOfEachInstalledComponent()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "PrintConfig.txt");
            // Removed first so the search has to write the file from scratch; the finally block
            // removes it again.
            File.Delete(file);
            var form = ShownMain();
            try
            {
                Assert.Equal("检索完成", Answer(() => Click(Field(form, "btnSearchPlatConfig")), MessageText, DialogResult.OK));

                var saved = MemoryPrintConfig.LoadPrintConfig();
                // One entry is expected for each of the 12 platforms the search covers.
                Assert.Equal(12, saved.Count);
                var jd = saved.Single(c => c.PrintPlat == PrintPlatEnums.京东);
                // FolderPath may or may not end in a backslash; trimming first and adding one
                // gives exactly one separator either way.
                Assert.True(File.Exists(jd.FolderPath.TrimEnd('\\') + "\\JdPrintClient.exe"));
            }
            finally
            {
                form.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public void RefreshingShowsAPrinterAddedInCupsAndItsConfigurationOpensTheDialogForIt()
        {
            var form = ShownMain();
            try
            {
                var menu = (Panel)Field(form, "pnPrintConfigMenu");
                // The printer panel is filled after the window appears, so the test waits up to 5
                // seconds for its first entries.
                Assert.True(Until(() => menu.Controls.Count > 0, 5));
                // Adds an enabled raw CUPS queue named REFRESHED and waits for lpadmin to finish,
                // so the printer exists before the check below.
                Process.Start("lpadmin", "-p REFRESHED -E -v rawfile:/var/spool/cups-raw -m raw").WaitForExit();
                // The panel must not show the new printer until the refresh button is clicked.
                Assert.DoesNotContain(menu.Controls.Cast<Control>(), c => c.Text == "REFRESHED");

                Assert.Equal("打印机列表已刷新", Answer(() => Click(Field(form, "btnPrintRefresh")), MessageText, DialogResult.OK));
                Assert.True(Until(() => menu.Controls.Cast<Control>().Any(c => c.Text == "REFRESHED"), 5));

                // the print dialog opens with the settings of the printer clicked (Mono's dialog lists the default first)
                var shown = Answer(() => Click(menu.Controls.Cast<Control>().Single(c => c.Text == "REFRESHED")),
                    dialog => (dialog.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog) as PrintDialog)?.PrinterSettings.PrinterName, DialogResult.Cancel);
                Assert.Equal("REFRESHED", shown);
            }
            finally
            {
                form.Close();
                // Removes the test queue even when an assertion failed.
                Process.Start("lpadmin", "-x REFRESHED").WaitForExit();
            }
        }

        [Fact]
        public void VersionCheckOffersTheNewerVersionOfTheDownloadHost()
        {
            var form = ShownMain();
            try
            {
                // answered 取消: 确定 stops the components and services and runs the setup, which ends the program
                var offer = Answer(() => Click(Field(form, "btnCheckSoft")), MessageText, DialogResult.Cancel);

                Assert.Equal("当前版本：" + Settings.Default.Version + "，最新版本：2.1.0.0，是否确认更新", offer);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void JoiningAndLeavingTheAutoStartSetsAndRemovesTheRunValue()
        {
            var form = ShownMain();
            try
            {
                var button = (Button)Field(form, "btnJoinStartAppOn");
                // the value is named after the product, which Mono reads from the calling assembly here: found by the program's path
                Func<bool> run = () =>
                {
                    // OpenSubKey opens the key read-only and returns null when it is absent. The
                    // check then looks for any value whose data equals the program's path, because
                    // the value's name is not fixed here.
                    var key = Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run");
                    return key != null && key.GetValueNames().Any(name => Application.ExecutablePath.Equals(key.GetValue(name)));
                };

                // The same button both adds and removes the entry, and its text shows which click
                // comes next.
                Click(button);
                Assert.True(run());
                Assert.Equal("取消开机启动", button.Text);

                Click(button);
                Assert.False(run());
                Assert.Equal("加入开机启动", button.Text);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void HidingToTheTrayKeepsTheServicesAndTheTrayShowsTheWindowAgain()
        {
            var form = ShownMain();
            try
            {
                // Both the WebSocket port from Settings and port 8100 must be listening before the
                // window is hidden.
                Assert.True(Until(() => AssistantFixture.Listening(Settings.Default.WsPort) && AssistantFixture.Listening(8100), 10));

                Click(Field(form, "picClose"));
                Assert.False(form.Visible);
                // Until returns true as soon as either port stops listening; asserting false means
                // both stayed up for the whole 2 seconds while the window was hidden.
                Assert.False(Until(() => !AssistantFixture.Listening(Settings.Default.WsPort) || !AssistantFixture.Listening(8100), 2));

                // The tray menu item must bring the hidden window back.
                Click(Field(form, "ShowMainToolStripMenuItem"));
                Assert.True(form.Visible);
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ExitEndsTheServicesAndTheRunningComponents()
        {
            var component = StartAkc();
            var form = ShownMain();
            try
            {
                Assert.True(Until(() => AssistantFixture.Listening(Settings.Default.WsPort) && AssistantFixture.Listening(8100), 10));

                // 开始→退出; 重启 closes the window the same way before it starts the program again
                Click(Field(form, "btnExits"));

                Assert.True(component.WaitForExit(10000));
                // Both ports must stop listening within 10 seconds after exit.
                Assert.True(Until(() => !AssistantFixture.Listening(Settings.Default.WsPort) && !AssistantFixture.Listening(8100), 10));
            }
            finally
            {
                // Exiting can dispose the window, and Close on a disposed form throws, so Close
                // runs only while the form is still alive.
                if (!form.IsDisposed)
                {
                    form.Close();
                }
            }
        }

        [Fact]
        public void ThePrintManagementAutoStartMenuTogglesAPlatformInTheSavedList()
        {
            // The form is built directly instead of through ShownMain, and the test waits for the
            // per-platform button whose name ends in the enum's integer value.
            var form = new FrmMain();
            try
            {
                form.Show();
                Button item = null;
                for (int i = 0; i < 200 && item == null; i++)
                {
                    Application.DoEvents();
                    item = form.Controls.Find("btnPrintPlatJoinStart_" + (int)PrintPlatEnums.视频号, true).OfType<Button>().FirstOrDefault();
                }
                // PowerOnPrintApps is a comma-separated list of enum integers. For example, with
                // "3,7" and a platform number of 7, before is true.
                bool before = Settings.Default.PowerOnPrintApps.Split(',').Contains(((int)PrintPlatEnums.视频号).ToString());

                typeof(FrmMain).GetMethod("BtnPrintJoinStartMenu_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { item, EventArgs.Empty });
                // Reload reads the saved settings back, so the assertion checks what was persisted
                // rather than only the value in memory.
                Settings.Default.Reload();

                // Only a flip is required, so the test passes whether the platform started in the
                // list or not.
                Assert.NotEqual(before, Settings.Default.PowerOnPrintApps.Split(',').Contains(((int)PrintPlatEnums.视频号).ToString()));
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>
        /// A proxy for the program's web requests that passes each on to the download host, and gives the 得物 URL
        /// of the update file a query, as a host that versions its files does.
        /// </summary>
        private static System.Net.Sockets.TcpListener QueryAddingProxy()
        {
            // Port 0 lets the system choose a free port, which the test later reads from
            // LocalEndpoint.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    // Serves one request per connection, one at a time, on a background thread, so
                    // a running loop does not keep the test process alive.
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            var url = reader.ReadLine().Split(' ')[1];
                            while (reader.ReadLine() != "")
                            {
                            }
                            // Proxy = null makes this fetch go straight to the host rather than
                            // back through DefaultWebProxy, which points at this listener.
                            var body = new System.Net.WebClient { Proxy = null }.DownloadData(url);
                            if (url.EndsWith("UpgradeClient.xml"))
                            {
                                // In the update XML, an element whose text ends in "dw.zip"
                                // becomes "dw.zip?v=2.1", so the package URL carries a query.
                                body = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(body).Replace("dw.zip<", "dw.zip?v=2.1<"));
                            }
                            // Content-Length and Connection: close let the client read exactly
                            // this body and expect no further response on the connection.
                            var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                    }
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // the test stopped the listener
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AComponentThatIsNotInstalledIsDownloadedUnpackedAndStarted(bool queryInItsUrl)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DwPrintClient");
            // an earlier, longer package of the same name is overwritten, not left trailing after the new one
            var package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Upgrade", "dw.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            File.Delete(package);
            // Random bytes barely compress, so the earlier archive stays about 20 MB. Seed 1 makes
            // its contents the same on every run.
            using (var earlier = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Create))
            using (var entry = earlier.CreateEntry("DwPrintClient/DwPrintClient.exe").Open())
            {
                var bytes = new byte[20 * 1024 * 1024];
                new Random(1).NextBytes(bytes);
                entry.Write(bytes, 0, bytes.Length);
            }
            var proxy = queryInItsUrl ? QueryAddingProxy() : null;
            // DefaultWebProxy is process-wide, so the original is saved here and restored in the
            // finally block.
            var defaultProxy = System.Net.WebRequest.DefaultWebProxy;
            if (proxy != null)
            {
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + ((System.Net.IPEndPoint)proxy.LocalEndpoint).Port + "/");
            }
            var form = new FrmMain();
            try
            {
                form.Show();
                Application.DoEvents();
                var tile = (PictureBox)form.Controls.Find("pic_得物", true).Single();
                // The private download method runs off the test thread, so the loop below can keep
                // pumping messages while it works.
                var download = new System.Threading.Thread(() => typeof(FrmMain).GetMethod("DownloadPlatApp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { tile, PrintPlatEnums.得物 }));
                download.Start();
                // Waits up to 600 × 50 ms, about 30 seconds, for the unpacked client to be
                // running.
                for (int i = 0; i < 600 && System.Diagnostics.Process.GetProcessesByName("DwPrintClient").Length == 0; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }

                Assert.True(File.Exists(Path.Combine(folder, "DwPrintClient.exe")));
                Assert.NotEmpty(System.Diagnostics.Process.GetProcessesByName("DwPrintClient"));
            }
            finally
            {
                System.Net.WebRequest.DefaultWebProxy = defaultProxy;
                proxy?.Stop();
                // Kills every DwPrintClient process and deletes the unpacked folder, so the next
                // case starts with the component not installed.
                System.Diagnostics.Process.GetProcessesByName("DwPrintClient").ToList().ForEach(p => { p.Kill(); p.WaitForExit(5000); });
                form.Close();
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void ThePrinterSettingFormSavesThePaperSizeWhereTheCainiaoPathReadsIt()
        {
            using (var form = new FrmPrintSetting("size-test"))
            {
                form.Show();
                Find<NumericUpDown>(form, "numWidth").Value = 100;
                Find<NumericUpDown>(form, "numHeight").Value = 150;
                // Saves, then the using block disposes the form.
                Find<Button>(form, "btnSave").PerformClick();
            }
            var file = AppDomain.CurrentDomain.BaseDirectory + "/App_Data/Printer/" + "size-test" + ".json";
            // The file is read as UTF-16, the encoding the test expects the form to write.
            var saved = JsonUtils.DeJson<PrintPropertyConfig>(File.ReadAllText(file, Encoding.GetEncoding("utf-16")));

            Assert.Equal(100, saved.Width);
            Assert.Equal(150, saved.Height);
            // The form is not shown this time: numHeight must already hold the saved value once
            // construction is done.
            using (var again = new FrmPrintSetting("size-test"))
            {
                Assert.Equal(150, Find<NumericUpDown>(again, "numHeight").Value);
            }
        }

        [Fact]
        public void TheSystemConfigFormSavesTheSettingsItEdits()
        {
            // Remembered so the finally block can persist the original count again.
            var count = Settings.Default.TaskLogisticsCount;
            try
            {
                using (var form = new FrmSystemConfig())
                {
                    form.Show();
                    Find<NumericUpDown>(form, "numTaskLogisticsCount").Value = count + 5;
                    Find<CheckBox>(form, "chkIsUsePDFPrint").Checked = !Settings.Default.IsUsePDFPrint;
                    Find<Button>(form, "btnSave").PerformClick();
                }
                // Captured before Reload, so pdf is the value in memory; the assertion then
                // requires the saved value to match it.
                var pdf = Settings.Default.IsUsePDFPrint;
                Settings.Default.Reload();

                Assert.Equal(count + 5, Settings.Default.TaskLogisticsCount);
                Assert.Equal(pdf, Settings.Default.IsUsePDFPrint);
            }
            finally
            {
                // The remembered count is written back and IsUsePDFPrint is set to false, whatever
                // it was before, and both are saved.
                Settings.Default.TaskLogisticsCount = count;
                Settings.Default.IsUsePDFPrint = false;
                Settings.Default.Save();
            }
        }
    }
}
