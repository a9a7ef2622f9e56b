/*
 * Hosts the tray-resident main window of a print helper that finds, downloads, starts, monitors
 * and stops several third-party print platform programs. Each program is described by a
 * PrintPlatEnums member and its MyDescriptionAttribute: exe name, folder, process names, Run key,
 * WebSocket port and log path. The constructor loads the per-platform folder map from settings,
 * may search for installs in the background, checks for a forced update and lays out one picture
 * box per platform. Load then fills the menus, starts the auto-start platforms, wires the
 * connection monitor and starts the HTTP service. Tiles named "pic_" + display name and progress
 * bars named "pb_" + enum name are the keys that later handlers use to map a control back to its
 * platform. Long work runs on tasks or background threads and reaches the UI through BeginInvoke
 * or Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EltaRia.Core;
using EltaRia.TaskManager;
using EltaRia.TaskManager.PlugIns;
using Microsoft.Win32;
using EltaRia.View;

namespace EltaRia
{
    public partial class MainForm : NoTitleForm
    {
        /// <summary>
        /// Win32 ShellExecute with the "open" verb. The last argument 1 is SW_SHOWNORMAL, and the
        /// working-directory argument lets callers start an exe by bare file name from the
        /// platform's folder.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        public static extern int ShellExecute(IntPtr hwnd, string lpszOp, string lpszFile, string lpszParams, string lpszDir, int FsShowCmd);
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Holds the last upgrade dialog created by CheckSoftVersion or the version-check menu
        /// handler; each creation replaces it.
        /// </summary>
        private FrmUpgrade FrmUpgrade;
        /// <summary>
        /// Shared singleton task manager. Load subscribes to its connection monitor and starts its
        /// timer plug-ins, and OnClosing and both update paths stop it.
        /// </summary>
        TaskManager.TaskManager taskManager = TaskManager.TaskManager.Ins;
        /// <summary>
        /// Address of the XML document deserialized into SoftUpgradeClient, whose Version,
        /// IsForceUpdate and FilePath drive both update checks.
        /// </summary>
        private string ossSoftVersionUrl = "http://downloads.example/print-assistant/UpgradeClient.xml";
        /// <summary>
        /// Relative folder, appended to the application base directory, where downloaded platform
        /// archives are saved before extraction.
        /// </summary>
        public readonly string saveFilePath = @"App_Data/Upgrade/";
        //打印服务Http服务类实例化
        MyHttpServer httpServer = new MyHttpServer();
        /// <summary>
        /// Guards the check-and-set of dicDownloadStatus in DownloadPlatApp so that two threads
        /// cannot both start downloading the same platform.
        /// </summary>
        private object ____LOCK____ = new object();

        /// <summary>
        /// true:开始下载;false:未开始下载或下载完毕
        /// </summary>
        private Dictionary<PrintPlatEnums, bool> dicDownloadStatus =
            new Dictionary<PrintPlatEnums, bool>()
            {
            { PrintPlatEnums.菜鸟, false },
            { PrintPlatEnums.京东, false },
            { PrintPlatEnums.唯品会, false },
            {PrintPlatEnums.拼多多 , false },
            {PrintPlatEnums.抖音 , false },
            { PrintPlatEnums.快手,false},
            { PrintPlatEnums.华为,false},
            };

        /// <summary>
        /// int:枚举值;string:应用路径
        /// </summary>
        private Dictionary<int, string> dicPlatPath = new Dictionary<int, string>();

        /// <summary>
        /// PrintPlatEnums:平台;string:下载地址
        /// </summary>
        private Dictionary<PrintPlatEnums, string> dicDownloadUrl = new Dictionary<PrintPlatEnums, string>()
        {
            {PrintPlatEnums.菜鸟,"http://downloads.example/print-assistant/cn.zip" },
            {PrintPlatEnums.京东,"http://downloads.example/print-assistant/jd.zip" },
            {PrintPlatEnums.唯品会,"http://downloads.example/print-assistant/wph.zip" },
            {PrintPlatEnums.拼多多,"http://downloads.example/print-assistant/pdd.zip" },
            {PrintPlatEnums.抖音,"http://downloads.example/print-assistant/dy.zip" },
            { PrintPlatEnums.快手,"http://downloads.example/print-assistant/ks.zip"},
            { PrintPlatEnums.华为,"http://downloads.example/print-assistant/hw.zip"},
        };
        /// <summary>
        /// Order matters here. The folder map must be loaded before InitPrintPlatControl, because
        /// IsNeedDownload reads it to pick the download image and decide whether to add a progress
        /// bar. The version check runs before the window is shown, so a forced-update dialog
        /// appears first.
        /// </summary>
        public MainForm()
        {
            // The setting holds a JSON object keyed by the platform's integer enum value, with an
            // install folder as the value. A null result falls back to an empty map so later
            // ContainsKey and Count calls work.
            dicPlatPath = JsonUtils.DeJson<Dictionary<int, string>>(Properties.Settings.Default.PlatRunKeyDicStr) ?? new Dictionary<int, string>();
            // The search can be slow because of process, WMI and registry lookups, so it runs on
            // the thread pool; when done it replaces dicPlatPath.
            Task.Run(() =>
            {
                try
                {
                    // A search runs only when fewer than six platforms have a recorded folder.
                    // Exceptions are swallowed here, and SearchPlat also catches and logs its own.
                    if (dicPlatPath.Count < 6) SearchPlat();
                }
                catch (Exception ex)
                {

                }
            });

            // Creates gbControl, tip and the menu items, which CheckSoftVersion (through
            // ExitPrintApp) and InitPrintPlatControl reach right after.
            InitializeComponent();
            //检查软件更新
            CheckSoftVersion();
            //初始化打印机平台控件
            InitPrintPlatControl();
        }
        /// <summary>
        /// Runs on the UI thread after construction. The menu text reflects the Run registry state
        /// and the version label comes from settings. Three tasks then fill the platform menus,
        /// fill the printer menus and start the auto-start platforms. Finally the monitor and the
        /// HTTP service on port 8100 are started.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            //检查开机启动
            //更改开机启动按钮
            if (IsRunStart())
            {
                // Only the text is switched here. 开机启动ToolStripMenuItem_Click reads this exact
                // text to decide whether to add or remove the Run entry.
                this.开机启动ToolStripMenuItem.Text = "取消开机启动";
            }
            //初始化平台
            this.LbAppVersion.Text = string.Format("当前版本：{0}", Properties.Settings.Default.Version);
            // Each of these tasks runs off the UI thread; the menu and control changes inside them
            // go through BeginInvoke.
            Task taskInitPrintPlat = new Task(() => {
                InitPrintPlat();
            });
            taskInitPrintPlat.Start();
            Task t_initPrint = new Task(() => {
                InitPrintList();
            });
            t_initPrint.Start();
            Task taskRunApp = new Task(() => {
                InitPrintApp();
            });
            taskRunApp.Start();
            //启动打印服务检测
            AddLog("探测服务启动成功");
            // The two plug-ins run on the task manager's timer. TestPrintAppIsStart raises
            // onConnection with a platform and its live connection state.
            List<TaskManagerPlugInsEnum> onTimerAction = new List<TaskManagerPlugInsEnum>()
            {
                TaskManagerPlugInsEnum.TestPrintAppIsStart,
                TaskManagerPlugInsEnum.PrintTaskManager
            };

            // The subscription comes before Start so no early result is missed. The callback still
            // ignores results until InitPrintApp sets isStartAppComplete.
            taskManager.TestPrintAppIsStartTaskManager.onConnection += TestPrintConnectionCallBack;
            taskManager.Start(onTimerAction);
            //启动打印服务
            httpServer.Start(8100);
        }
        private static string GetLocalIP()
        {
            try
            {
                string ip = HttpUtils.PostData("https://api.ip.sb/ip", "", 3000, null, Encoding.UTF8);
                if (!string.IsNullOrEmpty(ip))
                {
                    return ip;
                }
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < host.AddressList.Length; i++)
                {
                    if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        return host.AddressList[i].ToString();
                    }
                }
                return "127.0.0.1";
            }
            catch (Exception)
            {
                return "127.0.0.1";
            }
        }
        /// <summary>
        /// Rebuilds the platform-to-folder map. A platform keeps its stored folder if the exe is
        /// still there; otherwise the folder becomes BaseDirectory + attr.FilePath, replaced by the
        /// folder of a running process or a Run registry entry when that points to an existing
        /// file. Every searched platform gets an entry even when no exe is found, so IsNeedDownload
        /// later reports it as needing a download. The map is saved to settings and reloaded into
        /// dicPlatPath.
        /// </summary>
        private void SearchPlat()
        {
            try
            {
                Dictionary<int, string> platPathInfo = new Dictionary<int, string>();
                // Reads the setting afresh rather than using dicPlatPath, so entries saved
                // elsewhere since startup are kept.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.PlatRunKeyDicStr))
                {
                    platPathInfo = JsonUtils.DeJson<Dictionary<int, string>>(Properties.Settings.Default.PlatRunKeyDicStr);
                }

                foreach (var name in Enum.GetNames(typeof(PrintPlatEnums)))
                {
                    MyDescriptionAttribute attr;
                    var printPlat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), name, true);
                    // These three members have no standalone program and are skipped, as in every
                    // other loop over the enum in this class.
                    if (printPlat == PrintPlatEnums.renrinix ||
                        printPlat == PrintPlatEnums.万里牛自定义打印 ||
                        printPlat == PrintPlatEnums.菜鸟缓存打印) continue;
                    attr = MyDescriptionAttribute.GetAttribute(printPlat);
                    if (platPathInfo.ContainsKey((int)printPlat))
                    {
                        // Path.Combine with one argument returns it unchanged; the path is really
                        // built by concatenation, adding a backslash only when missing. For
                        // example, folder C:\Apps\P with exe P.exe gives C:\Apps\P\P.exe.
                        var platDictNewPath = Path.Combine(platPathInfo[(int)printPlat] + (platPathInfo[(int)printPlat].EndsWith("\\") ? "" : "\\") + attr.ExeName);
                        if (File.Exists(platDictNewPath))
                        {
                            // Keeping the stored folder also skips the map update at the end of
                            // the loop, so the entry is left as it was.
                            continue;
                        }
                    }

                    // Default install location: attr.FilePath appended straight to the base
                    // directory. The exe path built next is also plain concatenation, so FilePath
                    // is expected to end with a separator.
                    string platDefaultPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + attr.FilePath);

                    var platDefaultNewPath = Path.Combine(platDefaultPath + attr.ExeName);
                    if (!File.Exists(platDefaultNewPath))
                    {
                        if (!string.IsNullOrEmpty(attr.AppProcessesNames))
                        {
                            //尝试通过进程查询获取到信息
                            try
                            {
                                // AppProcessesNames is a '|'-separated list. The first name is
                                // used, except for one platform that uses the second; if that
                                // second name is absent, Split's result has no index 1 and the
                                // surrounding catch logs the exception.
                                string processName = attr.AppProcessesNames.Split('|')[0];
                                if (printPlat == PrintPlatEnums.快手)
                                {
                                    processName = attr.AppProcessesNames.Split('|')[1];
                                }
                                //获取主进程的路径
                                string runPath = ProcessExecutablePath(processName, attr.RunKey);
                                // An empty result means neither the process lookup nor the Run
                                // keys gave a path, so the default folder stays.
                                if (!string.IsNullOrEmpty(runPath))
                                {
                                    LogHelper.WriteLog(LogLevel.Info, "获取注册表【" + printPlat.ToString() + "】打印配置键返回：" + runPath);
                                    //抖音的注册表多带了引号。需要去除
                                    if (printPlat == PrintPlatEnums.抖音)
                                    {
                                        // One platform stores its Run value quoted and followed by
                                        // an autorun switch, so quotes and switch are stripped.
                                        // For example, "C:\P\a.exe" --autorun (with the quotes)
                                        // becomes C:\P\a.exe.
                                        runPath = runPath.Replace("\"", "");
                                        runPath = runPath.Replace("--autorun", "");
                                        runPath = runPath.Trim();
                                        LogHelper.WriteLog(LogLevel.Info, "获取注册表【" + printPlat.ToString() + "】打印配置键返回：" + runPath);
                                    }

                                    // Only an existing file is trusted; its folder then replaces
                                    // the default.
                                    if (File.Exists(Path.Combine(runPath))) //找到注册表启动位置
                                    {
                                        platDefaultPath = Path.GetDirectoryName(runPath);
                                        //快手获取到注册表中的执行文件路径，后面存在jre/bin路径，所以这里需要将 jre/bin路径去掉
                                        if (printPlat == PrintPlatEnums.快手)
                                        {
                                            // For one platform the resolved exe sits in a jre\bin
                                            // subfolder, so that segment is removed to get the
                                            // install root. For example, C:\P\jre\bin becomes
                                            // C:\P.
                                            platDefaultPath = platDefaultPath.Replace("\\jre\\bin", "");
                                        }

                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                                LogHelper.WriteLog(LogLevel.Error, "获取打印配置键失败：" + ee.ToString());
                            }
                        }

                        // When the exe exists in the resolved folder, the tile is redrawn as
                        // installed but not running and its download progress bar is removed. Both
                        // helpers tolerate a missing control.
                        if (File.Exists(Path.Combine(platDefaultPath + (platDefaultPath.EndsWith("\\") ? "" : "\\") + attr.ExeName))) //找到平台启动位置
                        {
                            var platPictureBoxControl = GetPrintPlatPictureBoxControl(printPlat);
                            if (platPictureBoxControl != null)
                            {
                                InitPrintPlatImage(platPictureBoxControl, printPlat, false, false);
                                RemoveProBar(printPlat);
                            }
                        }
                    }

                    // The folder is stored whether or not the exe was found there.
                    if (platPathInfo.ContainsKey((int)printPlat))
                    {
                        platPathInfo[(int)printPlat] = platDefaultPath;
                    }
                    else
                    {
                        platPathInfo.Add((int)printPlat, platDefaultPath);
                    }
                }
                // Round-trips through JSON so dicPlatPath holds exactly what was saved.
                Properties.Settings.Default.PlatRunKeyDicStr = JsonUtils.ToJson(platPathInfo);
                Properties.Settings.Default.Save();
                dicPlatPath = JsonUtils.DeJson<Dictionary<int, string>>(Properties.Settings.Default.PlatRunKeyDicStr);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, "获取打印配置键失败：" + ex.ToString());
            }
        }
        /// <summary>
        /// Resolves a program path in three stages. First it reads the MainModule file of the first
        /// running process with that name. If reading MainModule throws, it takes the
        /// ExecutablePath WMI reports for that process id. Otherwise it reads the named value under
        /// the Run keys. Returns an empty string when nothing is found.
        /// </summary>
        private string ProcessExecutablePath(string processName, string runKey)
        {
            try
            {
                var process = Process.GetProcessesByName(processName);
                if (process.Length > 0)
                {
                    // Reading MainModule can throw, for example for a process of another bitness
                    // or without access rights, which sends control to the WMI fallback.
                    return process[0].MainModule.FileName;
                }
            }
            catch
            {
                var process = Process.GetProcessesByName(processName);
                if (process.Length > 0)
                {
                    // Scans every process WMI reports and matches on process id, since
                    // Win32_Process can give the path when MainModule cannot. Rows with a null
                    // path are skipped.
                    const string Wql = "SELECT ExecutablePath, ProcessID FROM Win32_Process";
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(Wql);
                    foreach (ManagementObject item in searcher.Get())
                    {
                        object id = item["ProcessID"];
                        object path = item["ExecutablePath"];
                        if (path != null)
                            if (id.ToString() == process[0].Id.ToString())
                            {
                                return path.ToString();
                            }
                    }
                }
            }
            // Up to five attempts. Each reads the 32-bit view of the machine Run key first, then
            // the user Run key. A found value returns at once; an exception is logged with its
            // attempt number and the next attempt follows without delay.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    // CreateSubKey opens the key for writing, creating it if absent, so it needs
                    // write access to that hive; a failure lands in the catch below.
                    var regKey32 = Registry.LocalMachine.CreateSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run").
                        GetValue(runKey);
                    if (regKey32 != null)
                        return (string)regKey32;

                    var regKey64 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").
                        GetValue(runKey);
                    if (regKey64 != null)
                        return (string)regKey64;

                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.Error, "通过注册表获取打印配置键失败【" + i + "】：" + ex.ToString());

                }
            }
            return "";
        }
        //初始化平台组件：菜鸟、京东、拼多多、抖音
        private void InitPrintPlatControl()
        {
            // Lays out a four-column grid scaled by rate = group box width / 400; with the
            // designer width of 380, rate is 0.95. The index i counts every enum name, skipped
            // ones included, so a skipped member still uses up a grid cell. For i = 5: column 1
            // and row 1, so left = top = (40 + 88) × 0.95 = 121, and the size is 60 × 0.95 = 57.
            double rate = gbControl.Width / 400.00;
            // One context menu instance is shared by every tile. Its handlers find the
            // right-clicked tile through the menu's SourceControl.
            var itemContextMenu = InitContextMenuStrip();
            string[] platNameArray = Enum.GetNames(typeof(PrintPlatEnums));

            for (int i = 0; i < platNameArray.Count(); i++)
            {
                string platName = platNameArray[i];
                var printPlat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), platName, true);
                if (printPlat == PrintPlatEnums.renrinix ||
                    printPlat == PrintPlatEnums.万里牛自定义打印 ||
                    printPlat == PrintPlatEnums.菜鸟缓存打印) continue;

                var printAttribute = MyDescriptionAttribute.GetAttribute(printPlat);

                // Decided once at layout time. When true, the tile gets the download image and a
                // progress bar.
                var isNeedDown = IsNeedDownload(printPlat);

                PictureBox printPicBox = new PictureBox();
                printPicBox.Location = new Point((int)((40 + (i % 4) * 88) * rate), (int)((40 + (i / 4) * 88) * rate));
                printPicBox.Margin = new Padding(6);
                // GetPrintPlatEnum parses this name back and GetPrintPlatPictureBoxControl
                // searches for it. So DisplayName must parse as a PrintPlatEnums name and must
                // contain no underscore.
                printPicBox.Name = "pic_" + printAttribute.DisplayName;
                printPicBox.Size = new Size((int)(60 * rate), (int)(60 * rate));
                printPicBox.BackColor = Color.White;
                // Sets both the image and Tag = false; TestPrintConnectionCallBack later casts Tag
                // to bool.
                InitPrintPlatImage(printPicBox, printPlat, false, isNeedDown);
                printPicBox.BackgroundImageLayout = ImageLayout.Zoom;
                printPicBox.SizeMode = PictureBoxSizeMode.Zoom;
                printPicBox.TabIndex = 18;
                printPicBox.TabStop = false;
                printPicBox.ContextMenuStrip = itemContextMenu;
                printPicBox.Parent = gbControl;
                //添加双击事件
                printPicBox.DoubleClick += PictureBox_DoubleClick;

                tip.SetToolTip(printPicBox, printAttribute.DisplayName);

                gbControl.Controls.Add(printPicBox);

                if (isNeedDown)
                {
                    ProgressBar pb = new ProgressBar();
                    pb.Value = 0;
                    pb.Size = new Size((int)(60 * rate), 5);
                    // The bar sits 71 scaled pixels below the tile's top, just under its 60-pixel
                    // image. For i = 5 at rate 0.95: (40 + 88 + 71) × 0.95 = 189.
                    pb.Location = new Point((int)((40 + (i % 4) * 88) * rate), (int)((40 + (i / 4) * 88 + 71) * rate));
                    // Named by enum name, not display name; RefreashPro and RemoveProBar look it
                    // up by this name.
                    pb.Name = "pb_" + printPlat.ToString();
                    pb.BringToFront();
                    gbControl.Controls.Add(pb);
                }
            }
        }

        /// <summary>
        /// A double click acts only when the platform needs a download that is not already running,
        /// and then downloads on a background thread. Installed platforms are started through the
        /// context menu instead.
        /// </summary>
        private void PictureBox_DoubleClick(object sender, EventArgs e)
        {
            PictureBox appPicBox = sender as PictureBox;
            var printPlat = GetPrintPlatEnum(appPicBox);

            if (this.IsNeedDownload(printPlat) && !dicDownloadStatus[printPlat])
            {
                Thread downerLoadThread = new Thread(new ThreadStart(() =>
                {
                    this.DownloadPlatApp(appPicBox, printPlat);
                }));
                downerLoadThread.IsBackground = true;
                downerLoadThread.Start();
            }
        }
        #region 按颜色创建控件不规则窗体
        /// <summary>
        /// Builds a region path from an icon. It scans each row for runs of pixels that differ from
        /// the top-left pixel's colour and adds a one-pixel-high rectangle per run. The bitmap is
        /// locked as 24-bit (three bytes per pixel) and needs unsafe code. Returns null for a null
        /// icon.
        /// </summary>
        private unsafe GraphicsPath NoteGraphicsPath(Icon image)
        {
            if (image == null) return null;
            GraphicsPath graphics = new GraphicsPath(FillMode.Alternate);
            Bitmap srcImage = image.ToBitmap();
            int width = srcImage.Width;
            int height = srcImage.Height;
            //对图片进行锁定
            BitmapData imageData = srcImage.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format24bppRgb);
            //盛放内容的指针
            byte* pIamgeIn = (byte*)imageData.Scan0;
            //偏移量
            int offset = imageData.Stride - width * 3;
            //初始值
            int intInitValue = 0;
            //红色
            int bgR = *(pIamgeIn + intInitValue);
            //绿色
            int bgG = *(pIamgeIn + intInitValue + 1);
            //蓝色
            int bgB = *(pIamgeIn + intInitValue + 2);
            //x对应点的坐标
            int x = -1;
            //循环遍历图片
            for (int j = 0; j < height; j++)
            {
                // x is -1 outside a run and holds the run's start column inside one.
                for (int i = 0; i < width; i++)
                {
                    if (x == -1)
                    {
                        if (*pIamgeIn != bgR || *(pIamgeIn + 1) != bgG || *(pIamgeIn + 2) != bgB)
                        {
                            x = i;
                        }
                    }
                    //这里是循环行，当x！=-1（不是0，所以循环列的时候可能是正数或负数）。或者达到图片最大行后。
                    if (x > -1 && (*pIamgeIn == bgR && *(pIamgeIn + 1) == bgG && *(pIamgeIn + 2) == bgB) || (i == width - 1 && x > -1))
                    {
                        // The enclosing test reads as (inside a run and at a background pixel) or
                        // (inside a run at the row's last column), because && binds tighter than
                        // ||. In this branch, a last-column pixel that still differs from the
                        // background is included in the rectangle.
                        if (i == (width - 1) && x > -1 && (*pIamgeIn != bgR || *(pIamgeIn + 1) != bgG || *(pIamgeIn + 2) != bgB))
                        {
                            graphics.AddRectangle(new Rectangle(x, j, i - x + 1, 1));
                        }
                        else
                        {
                            graphics.AddRectangle(new Rectangle(x, j, i - x - 1, 1));
                        }
                        x = -1;
                    }
                    //按照图片循环处理
                    pIamgeIn += 3;
                }
                // Skips the bytes that pad each row out to the stride.
                pIamgeIn += offset;
            }
            // The bitmap comes from ToBitmap, so it is unlocked and disposed here; only the path
            // is returned.
            srcImage.UnlockBits(imageData);
            srcImage.Dispose();
            return graphics;
        }
        /// <summary>
        /// Clips the control to the shape from NoteGraphicsPath, so pixels matching the background
        /// colour fall outside the region. A null icon leaves the region unchanged.
        /// </summary>
        public void SetPictureBoxTransparent(Control control, Icon image)
        {
            GraphicsPath graphics = NoteGraphicsPath(image);
            if (graphics == null) return;
            control.Region = new Region(graphics);
        }
        #endregion
        /// <summary>
        /// Builds the per-tile menu, added to components so it is disposed with the form. The add
        /// and cancel start-up items share JoinStartStripMenuItem_Click, which tells them apart by
        /// their text.
        /// </summary>
        private ContextMenuStrip InitContextMenuStrip()
        {
            var cmsOperator = new System.Windows.Forms.ContextMenuStrip(this.components);
            cmsOperator.ImageScalingSize = new System.Drawing.Size(32, 32);
            cmsOperator.Name = "PrintOperator";
            cmsOperator.Size = new System.Drawing.Size(185, 162);

            ToolStripMenuItem itemStart = new System.Windows.Forms.ToolStripMenuItem();
            itemStart.Name = "CmsPrintAppStart";
            itemStart.Size = new System.Drawing.Size(184, 58);
            itemStart.Text = "启动";
            itemStart.Click += new System.EventHandler(this.CmsPrintAppStart_Click);

            ToolStripMenuItem itemExit = new System.Windows.Forms.ToolStripMenuItem();
            itemExit.Name = "CmsNiMainExit";
            itemExit.Size = new System.Drawing.Size(184, 58);
            itemExit.Text = "退出";
            itemExit.Click += new System.EventHandler(this.CmsPrintAppExit_Click);

            ToolStripMenuItem itemDownload = new System.Windows.Forms.ToolStripMenuItem();
            itemDownload.Name = "CmsDownloadPrintApp";
            itemDownload.Size = new System.Drawing.Size(184, 58);
            itemDownload.Text = "重新下载";
            itemDownload.Click += new System.EventHandler(this.DownloadPrintApp_Click);

            ToolStripMenuItem itemViewLog = new System.Windows.Forms.ToolStripMenuItem();
            itemViewLog.Name = "CmsPrintAppReadLog";
            itemViewLog.Size = new System.Drawing.Size(184, 58);
            itemViewLog.Text = "查看日志";
            itemViewLog.Click += new System.EventHandler(this.查看日志ToolStripMenuItem_Click);

            ToolStripMenuItem itemJoinStart = new System.Windows.Forms.ToolStripMenuItem();
            itemJoinStart.Name = "CmsJoinStart";
            itemJoinStart.Size = new System.Drawing.Size(184, 58);
            itemJoinStart.Text = "加入开机启动";
            itemJoinStart.Click += new System.EventHandler(this.JoinStartStripMenuItem_Click);

            ToolStripMenuItem itemCancelStart = new System.Windows.Forms.ToolStripMenuItem();
            itemCancelStart.Name = "CmsCancelStart";
            itemCancelStart.Size = new System.Drawing.Size(184, 58);
            itemCancelStart.Text = "取消开机启动";
            itemCancelStart.Click += new System.EventHandler(this.JoinStartStripMenuItem_Click);

            cmsOperator.Items.AddRange(new ToolStripItem[]
            {
                itemStart,
                itemExit,
                itemDownload,
                itemViewLog,
                itemJoinStart,
                itemCancelStart
            });
            return cmsOperator;
        }
        /// <summary>
        /// Picks one of three resource images per platform: the download image wins over the
        /// others, then the started or the stopped one. Tag stores isStart, not the download flag,
        /// and that is what the connection callback compares. A platform without a case keeps its
        /// current image and Tag.
        /// </summary>
        private void InitPrintPlatImage(PictureBox pictureBox, PrintPlatEnums printPlat, bool isStart, bool isNeedDownload = false)
        {
            switch (printPlat)
            {
                case PrintPlatEnums.菜鸟:
                    if (isNeedDownload)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("cainiao3") as Image;
                    }
                    else if (isStart)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("cainiao2") as Image;
                    }
                    else
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("cainiao_gray2") as Image;
                    }
                    pictureBox.Tag = isStart;
                    break;
                case PrintPlatEnums.京东:
                    if (isNeedDownload)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("jd3") as Image;
                    }
                    else if (isStart)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("jd2") as Image;
                    }
                    else
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("jd_gray2") as Image;
                    }
                    pictureBox.Tag = isStart;
                    break;
                case PrintPlatEnums.拼多多:
                    if (isNeedDownload)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("pdd3") as Image;
                    }
                    else if (isStart)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("pinduoduo2") as Image;
                    }
                    else
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("pinduoduo_gray2") as Image;
                    }
                    pictureBox.Tag = isStart;
                    break;
                case PrintPlatEnums.抖音:
                    if (isNeedDownload)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("douyin3") as Image;
                    }
                    else if (isStart)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("douyin2") as Image;
                    }
                    else
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("douyin_gray2") as Image;
                    }
                    pictureBox.Tag = isStart;
                    break;
                case PrintPlatEnums.快手:
                    if (isNeedDownload)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("kuaishou3") as Image;
                    }
                    else if (isStart)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("kuaishou2") as Image;
                    }
                    else
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("kuaishou_gray2") as Image;
                    }
                    pictureBox.Tag = isStart;
                    break;
                case PrintPlatEnums.唯品会:
                    if (isNeedDownload)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("wph3") as Image;
                    }
                    else if (isStart)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("wph2") as Image;
                    }
                    else
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("wph_gray2") as Image;
                    }
                    pictureBox.Tag = isStart;
                    break;
                case PrintPlatEnums.华为:
                    if (isNeedDownload)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("huawei3") as Image;
                    }
                    else if (isStart)
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("huawei1") as Image;
                    }
                    else
                    {
                        pictureBox.Image = Properties.Resources.ResourceManager.GetObject("huawei2") as Image;
                    }
                    pictureBox.Tag = isStart;
                    break;
            }
        }
        //初始化平台组件为打开状态
        private void InitPrintApp()
        {
            // Starts every platform listed in the PowerOnPrintApps setting in parallel and redraws
            // the rest. It then waits for all starts and sets isStartAppComplete, which lets the
            // monitor callback begin updating tiles.
            AddLog("载入第三方打印组件...");
            // The setting is a comma-separated list of integer enum values, such as "0,3".
            // Matching is on whole entries, so "1" does not match "11".
            string[] powerOnPrintApps = Properties.Settings.Default.PowerOnPrintApps.Split(',');
            List<Task> runTasks = new List<Task>();

            foreach (string name in Enum.GetNames(typeof(PrintPlatEnums)))
            {
                var platEnum = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), name, true);
                if (platEnum == PrintPlatEnums.renrinix || platEnum == PrintPlatEnums.万里牛自定义打印 || platEnum == PrintPlatEnums.菜鸟缓存打印) continue;

                PictureBox picControl = GetPrintPlatPictureBoxControl(platEnum);
                if (picControl == null)
                {
                    // A missing tile ends the whole loop, so later platforms are neither started
                    // nor redrawn.
                    break;
                }

                if (powerOnPrintApps != null)
                {
                    if (powerOnPrintApps.Contains(((int)platEnum).ToString()))
                    {
                        // platEnum and picControl are declared inside the loop, so each task
                        // captures its own values.
                        Task t = new Task(() =>
                        {
                            StartPrintApp(picControl, platEnum);
                        });
                        runTasks.Add(t);
                        t.Start();
                        continue;
                    }
                }
                // Platforms not set to auto-start are drawn as stopped, or with the download image
                // when their exe is missing.
                InitPrintPlatImage(picControl, platEnum, false, IsNeedDownload(platEnum));
            }
            // Blocks this background task until each start has finished its process wait and port
            // probe.
            Task.WaitAll(runTasks.ToArray());
            isStartAppComplete = true;
        }
        /// <summary>
        /// 获取打印图标
        /// </summary>
        /// <param name="platEnum"></param>
        /// <returns></returns>
        private PictureBox GetPrintPlatPictureBoxControl(PrintPlatEnums platEnum)
        {
            // Searches gbControl and its children for the name given in InitPrintPlatControl, and
            // returns null when no tile exists for the platform.
            var attr = MyDescriptionAttribute.GetAttribute(platEnum);
            var controls = gbControl.Controls.Find("pic_" + attr.DisplayName, true);
            if (controls == null || controls.Length == 0)
            {
                return null;
            }
            else
            {
                return controls[0] as PictureBox;
            }

        }
        /// <summary>
        /// Rebuilds two menus: a checkable list of platforms to start with the helper, and a list
        /// of platforms whose logs can be opened. It runs on a background task, so the items are
        /// created and added through BeginInvoke.
        /// </summary>
        private void InitPrintPlat()
        {
            //获取打印软件：（菜鸟、京东、拼多多、抖音）
            string[] powerOnPrintApps = Properties.Settings.Default.PowerOnPrintApps.Split(',');
            this.开机启动项ToolStripMenuItem.DropDownItems.Clear();
            this.打印日志ToolStripMenuItem.DropDownItems.Clear();

            string[] platNameArray = Enum.GetNames(typeof(PrintPlatEnums));
            for (int i = 0; i < platNameArray.Length; i++)
            {
                string _name = platNameArray[i];
                var platEnum = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), _name, true);
                if (platEnum == PrintPlatEnums.renrinix ||
                    platEnum == PrintPlatEnums.万里牛自定义打印 ||
                    platEnum == PrintPlatEnums.菜鸟缓存打印) continue;

                var printAttribute = MyDescriptionAttribute.GetAttribute(platEnum);
                // Both items use the enum name as Text, which ToolStripMenuItemLog_Click and
                // SetPowerOnPrintAppSetting parse back with Enum.Parse. The power-on item is named
                // ToolStripMenuItem_PowerOn_ plus that name, so JoinStartStripMenuItem_Click and
                // the drop-down handler can find it.
                this.BeginInvoke(new Action(() =>
                {
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    if (powerOnPrintApps != null)
                    {
                        if (powerOnPrintApps.Contains(((int)platEnum).ToString()))
                        {
                            item.Checked = true;
                            item.CheckState = CheckState.Checked;
                        }
                        else
                        {
                            item.Checked = false;
                            item.CheckState = CheckState.Unchecked;
                        }
                    }
                    else
                    {
                        item.Checked = false;
                        item.CheckState = CheckState.Unchecked;
                    }
                    // CheckOnClick flips Checked before the Click event fires, so
                    // PowerOn_ToolStripMenuItem_Click saves the new state.
                    item.CheckOnClick = true;
                    item.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                    item.Name = "ToolStripMenuItem_PowerOn_" + _name;
                    item.Size = new System.Drawing.Size(219, 64);
                    item.Text = platEnum.ToString();
                    item.Click += new System.EventHandler(this.PowerOn_ToolStripMenuItem_Click);
                    this.开机启动项ToolStripMenuItem.DropDownItems.Add(item);
                }));

                this.BeginInvoke(new Action(() =>
                {
                    ToolStripMenuItem item = new ToolStripMenuItem();
                    item.Name = "ToolStripMenuItem_Log_" + _name;
                    item.Size = new System.Drawing.Size(219, 64);
                    item.Text = platEnum.ToString();
                    item.Click += new System.EventHandler(this.ToolStripMenuItemLog_Click);
                    this.打印日志ToolStripMenuItem.DropDownItems.Add(item);
                }));
            }
        }

        /// <summary>
        /// 判断是否需要下载
        /// </summary>
        /// <param name="platEnum"></param>
        /// <returns>true：表示需要下载</returns>
        private bool IsNeedDownload(PrintPlatEnums platEnum)
        {
            // Returns false when the platform has no attribute or no recorded folder, so a
            // platform the search never recorded is not offered for download. Otherwise it returns
            // true exactly when folder + exe is absent.
            var attr = MyDescriptionAttribute.GetAttribute(platEnum);
            if (attr == null || !dicPlatPath.ContainsKey((int)platEnum)) return false;
            return !File.Exists(Path.Combine((dicPlatPath[(int)platEnum] + (dicPlatPath[(int)platEnum].EndsWith("\\") ? "" : "\\") + attr.ExeName)));
        }
        /// <summary>
        /// 打印平台应用下载
        /// </summary>
        /// <param name="picBox"></param>
        /// <param name="platEnum"></param>
        private void DownloadPlatApp(PictureBox picBox, PrintPlatEnums platEnum)
        {
            // Test-and-set under the lock: a second caller for the same platform returns at once.
            // Callers also read this flag without the lock before starting a thread, but this
            // check is the one that decides.
            lock (____LOCK____)
            {
                if (dicDownloadStatus[platEnum]) return;
                dicDownloadStatus[platEnum] = true;
            }
            try
            {
                // The archive goes to BaseDirectory + App_Data/Upgrade/, named after the last
                // segment of the URL path; a URL ending in /x.zip saves x.zip.
                string topPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + saveFilePath);
                if (!Directory.Exists(topPath))
                {
                    Directory.CreateDirectory(topPath);
                }
                string fileName = Path.GetFileName(new Uri(dicDownloadUrl[platEnum]).AbsolutePath);
                string savePath = topPath + fileName;
                string localFilePath = Path.Combine(savePath);
                AddLog("【" + platEnum.ToString() + "】开始下载组件安装包...");
                // The timeout is 300000 ms, i.e. five minutes.
                using (HttpWebResponse response = HttpUtils.GetResponse(dicDownloadUrl[platEnum], null, 300000))
                {
                    //打开网络连接
                    long totalLength = response.ContentLength;
                    int readLength = 0;//记录已经读取的长度

                    //百分比
                    using (Stream stream = response.GetResponseStream())
                    {
                        // 10 KB buffer. Each read is written straight to the file and then updates
                        // the progress bar.
                        byte[] bArr = new byte[10 * 1024];

                        //创建本地文件写入流
                        using (FileStream fs = File.Open(localFilePath, FileMode.Create))
                        {
                            int size = 0;
                            while ((size = stream.Read(bArr, 0, 10 * 1024)) != 0)
                            {
                                fs.Write(bArr, 0, size);
                                readLength += size;

                                //计算百分比，长度未知（-1）时不刷新
                                double perent = readLength * 100.0 / totalLength;
                                // The percentage is computed from bytes read so far; 5120 of 20480
                                // gives 25. ContentLength is -1 when the server sends no length,
                                // and then the bar is not updated.
                                if (totalLength > 0) RefreashPro(platEnum, Convert.ToInt32(perent));
                            }
                        }
                    }
                }
                AddLog("【" + platEnum.ToString() + "】组件安装包下载完成...");
                // The bar is removed before extraction, so the extraction stage shows no progress.
                RemoveProBar(platEnum);
                // Extraction runs as an asynchronous delegate call. This method therefore carries
                // on and clears the download flag while extraction may still be running.
                new Action(()=> {
                    bool isUnZIPSuccess = false;
                    // Up to five extraction attempts into the application base directory, pausing
                    // 2 s after each failed attempt. Each error is written to the log box.
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            AddLog("【" + platEnum.ToString() + "】正在安装升级包...");
                            ZIPUtils.UnZIPFile(localFilePath, Path.Combine(AppDomain.CurrentDomain.BaseDirectory), null, true);
                            AddLog("【" + platEnum.ToString() + "】安装完成！");
                            isUnZIPSuccess = true;
                            break;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex.ToString());
                        }
                        Thread.Sleep(2000);
                    }

                    if (isUnZIPSuccess)
                    {
                        var attr = MyDescriptionAttribute.GetAttribute(platEnum);
                    
                        if (attr != null)
                        {
                            AddLog("正在启动程序！");
                            // The folder is reset to BaseDirectory + FilePath, the program is
                            // started from it and the whole map is saved, so the next
                            // IsNeedDownload check finds the exe.
                            dicPlatPath[(int)platEnum] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory +  attr.FilePath);
                            ShellExecute(IntPtr.Zero, "open", attr.ExeName, "", dicPlatPath[(int)platEnum], 1);
                            Properties.Settings.Default.PlatRunKeyDicStr = JsonUtils.ToJson(dicPlatPath);
                            Properties.Settings.Default.Save();
                            // The tile is drawn as stopped even though the program was just
                            // launched; the monitor callback can switch it once a connection is
                            // reported.
                            InitPrintPlatImage(picBox, platEnum, false, false);
                        }
                    }
                }).BeginInvoke(null,null);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, ex.ToString());
            }
            // Runs whether or not the download threw, so a failed download can be tried again.
            lock (____LOCK____)
            {
                dicDownloadStatus[platEnum] = false;
            }
        }
        /// <summary>
        /// 添加文件夹权限
        /// </summary>
        /// <param name="dirPath"></param>
        private void AddSecurityControll2Folder(string dirPath)
        {
            // Grants Everyone and Users full control on the folder, inherited by subfolders and
            // files. Any failure, such as lacking rights to change the ACL, is swallowed.
            try
            {
                //获取文件夹信息
                DirectoryInfo dir = new DirectoryInfo(dirPath);

                //获取访问控制列表
                DirectorySecurity dirSecurity = dir.GetAccessControl(AccessControlSections.All);

                InheritanceFlags inherits = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

                // 添加Everyone用户组的访问权限规则  完全控制权限
                FileSystemAccessRule everyoneFileSystemAccessRule = new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, inherits, PropagationFlags.None, AccessControlType.Allow);

                // 添加Users用户组的访问权限规则 完全控制权限
                FileSystemAccessRule usersFileSystemAccessRule = new FileSystemAccessRule("Users", FileSystemRights.FullControl, inherits, PropagationFlags.None, AccessControlType.Allow);

                bool isModified = false;
                // Add merges each rule into the existing ACL; isModified is overwritten by the
                // second call and never read.
                dirSecurity.ModifyAccessRule(AccessControlModification.Add, everyoneFileSystemAccessRule, out isModified);
                dirSecurity.ModifyAccessRule(AccessControlModification.Add, usersFileSystemAccessRule, out isModified);

                dir.SetAccessControl(dirSecurity);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates the bar asynchronously on the UI thread. A bar that has already been removed is
        /// simply not found.
        /// </summary>
        private void RefreashPro(PrintPlatEnums platEnum, int percent)
        {
            this.BeginInvoke(new Action(() => {
                var procont = gbControl.Controls.Find("pb_" + platEnum.ToString(), true);
                if (procont != null && procont.Length > 0)
                    (procont[0] as ProgressBar).Value = percent;
            }));
        }
        /// <summary>
        /// Called after a download and when the search finds an exe; only the bar is removed and
        /// the tile stays.
        /// </summary>
        private void RemoveProBar(PrintPlatEnums platEnum)
        {
            this.BeginInvoke(new Action(() => {
                var procont = gbControl.Controls.Find("pb_" + platEnum.ToString(), true);
                if (procont != null && procont.Length > 0)
                    gbControl.Controls.Remove(procont[0]);
            }));
        }

        /// <summary>
        /// The monitor calls this with a platform's live state. Results are ignored until startup,
        /// or a manual start, stop or re-download, has finished. The tile is redrawn and a line
        /// logged only when the state differs from Tag, so repeated equal results produce no log
        /// lines.
        /// </summary>
        private void TestPrintConnectionCallBack(PrintPlatEnums platEnums, bool isStart)
        {
            if (!isStartAppComplete) return;
            var pic = GetPrintPlatPictureBoxControl(platEnums);
            if (pic == null) return;
            if (((bool)pic.Tag) != isStart && isStartAppComplete)
            {
                InitPrintPlatImage(pic, platEnums, isStart);
                AddPrintStartLog(platEnums, isStart);
            }
        }
        private void AddPrintStartLog(PrintPlatEnums plat, bool isStart)
        {
            if (isStart)
            {
                AddLog(plat.ToString() + "打印组件启动成功！");
            }
            else
            {
                AddLog(plat.ToString() + "打印组件连接异常！");
            }
        }

        /// <summary>
        /// The item Text is the enum name set in InitPrintPlat, parsed case-insensitively.
        /// </summary>
        private void ToolStripMenuItemLog_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            var printName = menuItem.Text;
            var printPlat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), printName, true);
            OpenPrintLog(printPlat);
        }
        /// <summary>
        /// Saves the new check state, then reopens the parent menu and its first child (the
        /// power-on list, per the designer order). This lets the user tick several platforms
        /// without the menu closing after each one.
        /// </summary>
        private void PowerOn_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetPowerOnPrintAppSetting();
            this.打印管理ToolStripMenuItem.ShowDropDown();
            (this.打印管理ToolStripMenuItem.DropDownItems[0] as ToolStripMenuItem).ShowDropDown();
        }
        /// <summary>
        /// Writes the checked platforms as comma-separated integer values; items 0 and 3 checked
        /// gives "0,3". With none checked it saves an empty string, whose Split yields one empty
        /// entry that matches no platform.
        /// </summary>
        private void SetPowerOnPrintAppSetting()
        {
            List<string> checkedNameList = new List<string>();
            foreach (var info in 开机启动项ToolStripMenuItem.DropDownItems)
            {
                ToolStripMenuItem item = info as ToolStripMenuItem;
                if (item.Checked)
                {
                    var printName = item.Text;
                    var printPlat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), printName, true);
                    if (printPlat == PrintPlatEnums.renrinix ||
                        printPlat == PrintPlatEnums.万里牛自定义打印 ||
                        printPlat == PrintPlatEnums.菜鸟缓存打印) continue;
                    checkedNameList.Add(((int)printPlat).ToString());
                }
            }
            Properties.Settings.Default.PowerOnPrintApps = string.Join(",", checkedNameList);
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Hides the window instead of closing it; the tray icon stays and can bring the window
        /// back.
        /// </summary>
        private void BtClose_Click(object sender, EventArgs e)
        {
            Visibility(false);
            this.Hide();
        }
        /// <summary>
        /// Inside DoTryCatch it kills every platform program, stops the monitor and closes the HTTP
        /// server, then lets the base class close. This override does not cancel the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            ServiceUtils.DoTryCatch("程序关闭", () => {
                string[] platNameArray = Enum.GetNames(typeof(PrintPlatEnums));
                foreach (var name in platNameArray)
                {
                    var printPlat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), name, true);
                    if (printPlat == PrintPlatEnums.renrinix ||
                        printPlat == PrintPlatEnums.万里牛自定义打印 ||
                        printPlat == PrintPlatEnums.菜鸟缓存打印) continue;
                    ExitPrintApp(printPlat);
                }
                taskManager.Stop();
                httpServer.close();
            });
            base.OnClosing(e);
        }
        /// <summary>
        /// Restores the window topmost and centred on the working area; NiMain_DoubleClick and
        /// ShowMainToolStripMenuItem_Click repeat these steps. For example, a 1920 × 1040 working
        /// area and the 402 × 508 form give a location of (759, 266).
        /// </summary>
        private void NiMain_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.WindowState = FormWindowState.Normal;
            Visibility(true);
            this.Show();
            int width = (Screen.GetWorkingArea(this).Width - this.Width) / 2;
            int height = (Screen.GetWorkingArea(this).Height - this.Height) / 2;
            this.Location = new Point(width, height);
        }
        /// <summary>
        /// Opens the company page in the default browser; any failure is ignored.
        /// </summary>
        private void 关于我们ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string url = @"https://www.vendor.example/company/introduction/index.html";
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 初始化打印机列表
        /// </summary>
        private void InitPrintList()
        {
            // Rebuilds two menus from the installed printers: one opens FrmPrintSetting and the
            // other opens the printer's properties. It runs on a background task at load and on
            // the UI thread from the refresh item.
            this.打印组件选项ToolStripMenuItem.DropDownItems.Clear();
            this.打印首选项ToolStripMenuItem.DropDownItems.Clear();
            List<string> printList = PrinterHelper.GetPrintList();
            if (printList.Count > 0)
            {
                foreach (var pt in printList)
                {
                    AddPrintItem(pt);
                }
            }
        }
        private void AddPrintItem(string printItem)
        {
            // Each printer gets a pair of items, named printer + _Set and printer + _Properties.
            // Their Text holds the printer name that the click handlers pass on.
            this.BeginInvoke(new Action(() =>
            {
                System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem();
                item.Name = printItem + "_Set";
                item.Size = new System.Drawing.Size(359, 44);
                item.Text = printItem;
                item.Click += new System.EventHandler(this.PrintSetToolStripMenuItem_Click);
                this.打印组件选项ToolStripMenuItem.DropDownItems.Add(item);
            }));
            this.BeginInvoke(new Action(() =>
            {
                System.Windows.Forms.ToolStripMenuItem item2 = new System.Windows.Forms.ToolStripMenuItem();
                item2.Name = printItem + "_Properties";
                item2.Size = new System.Drawing.Size(359, 44);
                item2.Text = printItem;
                item2.Click += new System.EventHandler(this.PrintPropertiesToolStripMenuItem_Click);
                this.打印首选项ToolStripMenuItem.DropDownItems.Add(item2);
            }));
        }
        private void PrintSetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            // Opens a modal setting dialog for the printer named in the item text.
            FrmPrintSetting f = new FrmPrintSetting(item.Text);
            f.StartPosition = FormStartPosition.CenterScreen;//居中
            f.TopMost = true;
            f.ShowDialog();
        }
        private void PrintPropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            IntPtr desktopWindowshand = GetDesktopWindow();//获取桌面句柄
            // Opens the named printer's properties dialog through PrinterHelper, owned by this
            // window.
            PrinterHelper.OpenPrinter(item.Text, this.Handle);
        }
        /// <summary>
        /// Appends "yyyy-MM-dd HH:mm:ss-&gt;&gt;message" and a newline to the log box, then scrolls
        /// to the end. From a worker thread it uses Invoke, which waits until the UI thread has run
        /// the update.
        /// </summary>
        private void AddLog(string msg)
        {
            msg = string.Format("{0}->>{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), msg);
            if (Tblog.InvokeRequired)
            {
                Tblog.Invoke(new MethodInvoker(() =>
                {
                    Tblog.Text += msg;
                    Tblog.Text += Environment.NewLine;
                    Tblog.Select(Tblog.Text.Length, 0);
                    Tblog.ScrollToCaret();
                }));
            }
            else
            {
                Tblog.Text += msg;
                Tblog.Text += Environment.NewLine;
                Tblog.Select(Tblog.Text.Length, 0);
                Tblog.ScrollToCaret();
            }
        }
        private void 刷新打印机ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InitPrintList();
        }
        /// <summary>
        /// Minimizes the window and calls Visibility(false); MainForm_Activated restores a
        /// minimized window when it is activated again.
        /// </summary>
        private void BtHide_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
            Visibility(false);
        }
        private void 退出ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Closing runs OnClosing's cleanup of platform programs, monitor and HTTP server.
            Close();
        }
        /// <summary>
        /// 启动组件的程序
        /// </summary>
        /// <param name="pictureBox"></param>
        /// <param name="platEnums"></param>
        private void StartPrintApp(PictureBox pictureBox, PrintPlatEnums platEnums)
        {
            // Starts one platform program unless any of its process names is already running. It
            // waits up to 6 s (60 × 100 ms) for the first process name to appear, then probes the
            // attribute's WebSocket port for up to 5 s and marks the tile started on success. When
            // the program is already running it returns without redrawing, leaving the tile to the
            // monitor callback.
            var attr = MyDescriptionAttribute.GetAttribute(platEnums);
            if (attr == null)
            {
                AddLog("程序启动异常，未配置平台“" + platEnums.ToString() + "”的属性！");
                return;
            }
            else
            {
                if (string.IsNullOrEmpty(attr.FilePath))
                {
                    AddLog("程序启动异常，未配置平台“" + attr.DisplayName + "”的对应的文件路径！");
                    return;
                }

                // A process lookup that throws is ignored and the next name is tried.
                string[] processNameArray = attr.AppProcessesNames.Split('|');
                foreach (var p in processNameArray)
                {
                    if (!string.IsNullOrEmpty(p))
                    {
                        try
                        {
                            Process[] ps = Process.GetProcessesByName(p);
                            if (ps != null && ps.Length > 0)
                            {
                                return;
                            }
                        }
                        catch
                        { }
                    }
                }

                // Starts the exe by bare name with the recorded folder as working directory; the
                // indexer throws if the platform has no recorded folder.
                ShellExecute(IntPtr.Zero, "open", attr.ExeName, "", dicPlatPath[(int)platEnums], 1);

                for (int i = 0; i < 60; i++)
                {
                    var processWindow = Process.GetProcessesByName(processNameArray[0]);
                    if (processWindow != null && processWindow.Length > 0)
                        break;
                    else
                        Thread.Sleep(100);
                }

                //探测平台
                if (new WebSocketClient(attr.WsPort, "").JudgeIsConnected(5000))
                {
                    // On a failed probe nothing is drawn or logged here.
                    InitPrintPlatImage(pictureBox, platEnums, true);
                    AddPrintStartLog(platEnums, true);
                }
            }
        }
        /// <summary>
        /// 退出组件程序
        /// </summary>
        /// <param name="platEnums"></param>
        private void ExitPrintApp(PrintPlatEnums platEnums)
        {
            // Kills every process under every listed name and logs a failure for each name whose
            // lookup or kill throws. It then always draws the tile as stopped and logs success.
            // The tile is checked first, so a platform without a tile is left running.
            var picControl = GetPrintPlatPictureBoxControl(platEnums);
            if (picControl == null)
            {
                AddLog("程序启动异常，未配置平台“" + platEnums.ToString() + "”！！！");
                return;
            }
            var attr = MyDescriptionAttribute.GetAttribute(platEnums);
            if (attr == null)
            {
                AddLog("程序启动异常，未配置平台“" + platEnums.ToString() + "”的属性！！！");
                return;
            }
            else
            {
                if (string.IsNullOrEmpty(attr.FilePath))
                {
                    AddLog("程序启动异常，未配置平台“" + attr.DisplayName + "”的对应的文件路径！！！");
                    return;
                }
                string[] processNameArray = attr.AppProcessesNames.Split('|');

                foreach (var p in processNameArray)
                {
                    if (!string.IsNullOrEmpty(p))
                    {
                        try
                        {
                            var process = Process.GetProcessesByName(p);
                            if (process != null && process.Length > 0)
                            {
                                for (int i = 0; i < process.Length; i++)
                                {
                                    process[i].Kill();
                                }
                            }
                        }
                        catch
                        {
                            AddLog(attr.DisplayName + "打印组件关闭失败！");
                        }
                    }
                }
                InitPrintPlatImage(picControl, platEnums, false);
                AddLog(platEnums.ToString() + "打印组件关闭成功！");
            }
        }
        #region 委托事件转接
        /// <summary>
        /// False from construction until InitPrintApp finishes, and again while a manual start,
        /// stop or re-download runs. TestPrintConnectionCallBack does nothing while it is false.
        /// </summary>
        private bool isStartAppComplete = false;
        private void CmsPrintAppStart_Click(object sender, EventArgs e)
        {
            // The tile comes from the shared context menu's SourceControl. A platform needing a
            // download is downloaded instead of started; otherwise the start runs on a background
            // thread with the monitor callback paused.
            PictureBox appPicBox = (((sender as ToolStripMenuItem).Owner as ContextMenuStrip).SourceControl) as PictureBox;
            var printPlat = GetPrintPlatEnum(appPicBox);
            if (this.IsNeedDownload(printPlat) && !dicDownloadStatus[printPlat])
            {
                Thread downerLoadThread = new Thread(new ThreadStart(() =>
                {
                    this.DownloadPlatApp(appPicBox, printPlat);
                }));
                downerLoadThread.IsBackground = true;
                downerLoadThread.Start();
            }
            else
            {
                Thread printStartThread = new Thread(new ThreadStart(() =>
                {
                    isStartAppComplete = false;
                    StartPrintApp(appPicBox, printPlat);
                    isStartAppComplete = true;
                }));
                printStartThread.IsBackground = true;
                printStartThread.Start();
            }
        }

        /// <summary>
        /// Parses the part after the first underscore of the tile name, so pic_X yields X. A name
        /// without an underscore yields the preset default member, and a part that is not an enum
        /// name makes Enum.Parse throw.
        /// </summary>
        private static PrintPlatEnums GetPrintPlatEnum(PictureBox appPicBox)
        {
            //预置一个有效的值，防止转换异常
            var printPlat = PrintPlatEnums.菜鸟;
            string[] nameStr = appPicBox.Name.Split('_');
            if (nameStr.Length > 1)
            {
                return (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), nameStr[1], true);
            }
            else
            {
                return printPlat;
            }
        }

        private void CmsPrintAppExit_Click(object sender, EventArgs e)
        {
            // Same routing as the start item: a missing program is downloaded, and an installed
            // one is stopped on a background thread.
            PictureBox appPicBox = (((sender as ToolStripMenuItem).Owner as ContextMenuStrip).SourceControl) as PictureBox;
            var printPlat = GetPrintPlatEnum(appPicBox);

            if (this.IsNeedDownload(printPlat) && !dicDownloadStatus[printPlat])
            {
                Thread downerLoadThread = new Thread(new ThreadStart(() =>
                {
                    this.DownloadPlatApp(appPicBox, printPlat);
                }));
                downerLoadThread.IsBackground = true;
                downerLoadThread.Start();
            }
            else
            {
                Thread printStartThread = new Thread(new ThreadStart(() =>
                {
                    isStartAppComplete = false;
                    ExitPrintApp(printPlat);
                    isStartAppComplete = true;
                }));
                printStartThread.IsBackground = true;
                printStartThread.Start();
            }
        }
        private void DownloadPrintApp_Click(object sender, EventArgs e)
        {
            // Re-download always stops the program first and then downloads, even when the exe
            // exists. The callback pause covers only the stop.
            PictureBox appPicBox = (((sender as ToolStripMenuItem).Owner as ContextMenuStrip).SourceControl) as PictureBox;
            var printPlat = GetPrintPlatEnum(appPicBox);

            Thread printStartThread = new Thread(new ThreadStart(() =>
            {
                isStartAppComplete = false;
                ExitPrintApp(printPlat);
                isStartAppComplete = true;
                DownloadPlatApp(appPicBox, printPlat);
            }));
            printStartThread.IsBackground = true;
            printStartThread.Start();
        }
        /// <summary>
        /// 判断打印组件的主进程是否在运行
        /// </summary>
        /// <param name="platEnums"></param>
        /// <returns></returns>
        private bool IsPrintAppRun(PrintPlatEnums platEnums)
        {
            // Returns true only when the first listed process name is running. It logs and returns
            // false when the attribute or its process names are missing.
            var attr = MyDescriptionAttribute.GetAttribute(platEnums);
            if (attr == null)
            {
                AddLog("程序启动异常，未配置平台“" + platEnums.ToString() + "”的属性！！！");
                return false;
            }
            if (string.IsNullOrEmpty(attr.AppProcessesNames))
            {
                AddLog("程序启动异常，未配置平台“" + platEnums.ToString() + "”的应用程序！！！");
                return false;
            }
            else
            {
                string[] processNameArray = attr.AppProcessesNames.Split('|');
                string processName = processNameArray[0];
                if (!string.IsNullOrEmpty(processName) && Process.GetProcessesByName(processName).Length != 0)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion
        /// <summary>
        /// 设置或移除开机启动
        /// </summary>
        /// <param name="started"></param>
        /// <returns></returns>
        private bool RunWhenStart(Boolean started)
        {
            // Adds or removes a value named after the product under the 32-bit view of the machine
            // Run key. Adding writes the current exe path only when the stored value differs.
            // Returns false and logs when the key cannot be opened or written, for example without
            // write access to that hive.
            string productName = Application.ProductName;
            if (started == true)
            {
                string path = Application.ExecutablePath;
                RegistryKey localMachine = Registry.LocalMachine;
                try
                {
                    RegistryKey runKey = localMachine.CreateSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run");
                    string regPath = (string)runKey.GetValue(productName);
                    if (regPath == null || !path.Equals(regPath))
                    {
                        runKey.SetValue(productName, path);
                    }
                    runKey.Close();
                    localMachine.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.Error, ex.ToString());
                    return false;
                }
            }
            else
            {
                string path = Application.ExecutablePath;
                RegistryKey localMachine = Registry.LocalMachine;
                try
                {
                    RegistryKey runKey = localMachine.CreateSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run");
                    string regPath = (string)runKey.GetValue(productName);
                    // With throwOnMissingValue set to false, removing an absent value is not an
                    // error.
                    runKey.DeleteValue(productName, false);
                    runKey.Close();
                    localMachine.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.Error, ex.ToString());
                    return false;
                }
            }
        }
        /// <summary>
        /// 检查是否开机启动
        /// </summary>
        /// <returns></returns>
        private bool IsRunStart()
        {

            // Returns true only when the machine Run value equals this exe's exact path; a value
            // pointing elsewhere counts as not set. Errors are logged and give false.
            bool isRunStart = false;
            try
            {
                string productName = Application.ProductName;
                string path = Application.ExecutablePath;
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey runKey = localMachine.CreateSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run");

                string regPath = (string)runKey.GetValue(productName);
                if (regPath != null && path.Equals(regPath))
                {
                    isRunStart = true;
                }
                runKey.Close();
                localMachine.Close();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, ex.ToString());
            }
            return isRunStart;
        }
        private void 端口检测ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Probes the tile's WebSocket port for up to 30 s on a background thread and logs the
            // result.
            var printPlat = GetPrintPlatEnum((((sender as ToolStripMenuItem).Owner as ContextMenuStrip).SourceControl) as PictureBox);
            var attr = MyDescriptionAttribute.GetAttribute(printPlat);
            if (attr == null)
            {
                AddLog("程序启动异常，未配置平台“" + printPlat.ToString() + "”的属性！！！");
                return;
            }
            Thread tesPortThread = new Thread(new ThreadStart(() =>
            {
                if (new WebSocketClient(attr.WsPort, "").JudgeIsConnected(30000))
                {
                    AddLog(attr.DisplayName + "打印组件端口探测成功！");
                }
                else
                {
                    AddLog(attr.DisplayName + "打印组件端口探测失败！");
                }
            }));
            tesPortThread.IsBackground = true;
            tesPortThread.Start();
        }
        private void JoinStartStripMenuItem_Click(object sender, EventArgs e)
        {
            // The add and cancel items both come here, and the item's Text picks the action. A
            // platform needing a download is downloaded instead. Otherwise the matching power-on
            // menu item is ticked or unticked and the setting saved, so that menu stays the single
            // source the setting is built from.
            var itemContext = (sender as ToolStripMenuItem);
            PictureBox appPicBox = ((itemContext.Owner as ContextMenuStrip).SourceControl) as PictureBox;

            var printPlat = GetPrintPlatEnum(appPicBox);
            if (this.IsNeedDownload(printPlat) && !dicDownloadStatus[printPlat])
            {
                Thread downerLoadThread = new Thread(new ThreadStart(() =>
                {
                    this.DownloadPlatApp(appPicBox, printPlat);
                }));
                downerLoadThread.IsBackground = true;
                downerLoadThread.Start();
            }
            else
            {
                var attr = MyDescriptionAttribute.GetAttribute(printPlat);
                if (attr == null)
                {
                    AddLog("程序启动异常，未配置平台“" + printPlat.ToString() + "”的属性！！！");
                    return;
                }
                // The search uses printPlat.ToString(), the same enum name InitPrintPlat used for
                // the item name. If no item is found, nothing is saved.
                var tsmList = this.开机启动项ToolStripMenuItem.DropDownItems.Find(
                "ToolStripMenuItem_PowerOn_" + printPlat.ToString(), true);
                if (tsmList.Length > 0)
                {
                    var tsm = tsmList[0] as ToolStripMenuItem;
                    if (itemContext.Text == "加入开机启动")
                    {
                        tsm.Checked = true;
                    }
                    else
                    {
                        tsm.Checked = false;
                    }
                    SetPowerOnPrintAppSetting();
                }
            }
        }
        private void ShowMainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Tray-menu counterpart of the tray double click, with the same restore and centring
            // steps.
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.WindowState = FormWindowState.Normal;
            Visibility(true);
            this.Show();
            int width = (Screen.GetWorkingArea(this).Width - this.Width) / 2;
            int height = (Screen.GetWorkingArea(this).Height - this.Height) / 2;
            this.Location = new Point(width, height);
        }
        private void 查看日志ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the platform's log folder, or downloads the program when it is missing.
            PictureBox appPicBox = (((sender as ToolStripMenuItem).Owner as ContextMenuStrip).SourceControl) as PictureBox;
            var printPlat = GetPrintPlatEnum(appPicBox);
            if (this.IsNeedDownload(printPlat) && !dicDownloadStatus[printPlat])
            {
                Thread downerLoadThread = new Thread(new ThreadStart(() =>
                {
                    this.DownloadPlatApp(appPicBox, printPlat);
                }));
                downerLoadThread.IsBackground = true;
                downerLoadThread.Start();
            }
            else
            {
                OpenPrintLog(printPlat);
            }
        }
        private void OpenPrintLog(PrintPlatEnums printPlat)
        {
            // Opens Explorer on the recorded folder + log\; for example, C:\Apps\P gives
            // C:\Apps\P\log\. One platform logs under the user's roaming AppData instead, built by
            // appending attr.LogFilePath, which must then start with a separator. LogFilePath must
            // be non-empty even when the default folder is used.
            var attr = MyDescriptionAttribute.GetAttribute(printPlat);
            if (attr == null)
            {
                AddLog("程序启动异常，未配置平台“" + printPlat.ToString() + "”的属性！！！");
                return;
            }
            else
            {
                if (string.IsNullOrEmpty(attr.LogFilePath))
                {
                    AddLog("程序启动异常，未配置平台“" + attr.DisplayName + "”的对应的日志文件路径！！！");
                    return;
                }

                //拼多多比较特殊，需要拼接
                string logFilePath = Path.Combine(dicPlatPath[(int)printPlat] + (dicPlatPath[(int)printPlat].EndsWith("\\") ? "" : "\\") + @"log\");
                if (printPlat == PrintPlatEnums.拼多多)
                {
                    logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + attr.LogFilePath;
                }
                Process.Start("explorer.exe", logFilePath);
            }
        }
        private void MainForm_Activated(object sender, EventArgs e)
        {
            // Restores a minimized window whenever it is activated, for example from the taskbar.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
                this.TopMost = true;
                Visibility(true);
                this.Show();
            }
        }
        /// <summary>
        /// 重启应用程序
        /// </summary>
        private void Restart()
        {
            // Sleeps 2 s on the calling thread, then starts a new copy of the exe on a separate
            // thread.
            Thread thread = new Thread(new ParameterizedThreadStart(run));
            var startpath = Application.ExecutablePath;
            Thread.Sleep(2000);
            thread.Start(startpath);
        }

        private void run(object obj)
        {
            // Launches the path passed in obj with default start settings.
            Process p = new Process();
            p.StartInfo.FileName = obj.ToString();
            p.Start();
        }
        /// <summary>
        /// 判断当前系统32还是64位
        /// </summary>
        /// <returns></returns>
        public bool Is32BitOperatingSystem()
        {
            // Queries AddressWidth for each processor through WMI, and the last one read wins.
            // "32" gives true; any other value, including none found, gives false; any exception
            // gives true.
            try
            {
                string addressWidth = string.Empty;
                //在ManagementScope中指明管理操作的工作空间信息
                ConnectionOptions connOption = new ConnectionOptions();//链接信息
                ManagementScope mgScope = new ManagementScope(@"\\localhost", connOption);//链接至本机的connOption这个范围内  
                //创建用于查询匹配WMI类的ObjectQuery对象。从Win32_Processor的实例中查找AddressWidth
                ObjectQuery oq = new ObjectQuery("select AddressWidth from Win32_Processor");
                //使用指定的ManagementScope和查询对象来实例化ManagementObjectSearcher对象
                ManagementObjectSearcher query = new ManagementObjectSearcher(mgScope, oq);
                foreach (ManagementObject M_Obj in query.Get())
                {
                    addressWidth = M_Obj["AddressWidth"].ToString();
                }
                return addressWidth == "32" ? true : false;
            }
            catch (Exception ex)
            {
                return true;
            }
        }

        #region 更新
        /// <summary>
        /// 检查软件版本，如果强制更新则退出所有任务，否则跳过更新
        /// </summary>
        private void CheckSoftVersion()
        {
            try
            {
                // Fetches the update XML with a 5 s timeout. Only a newer version flagged as
                // forced acts: platform programs are killed, the monitor stopped and FrmUpgrade
                // shown modally. A newer but optional version does nothing here. Network, XML or
                // version-parse errors are logged as warnings and startup continues.
                string result = HttpUtils.GetData(ossSoftVersionUrl, 5000);
                var soft = XmlUtils.AutoDeXML<SoftUpgradeClient>(result);

                if (Version.Parse(Properties.Settings.Default.Version) < Version.Parse(soft.Version) && soft.IsForceUpdate)
                {
                    ServiceUtils.DoTryCatch("程序关闭", () => {
                        string[] platNameArray = Enum.GetNames(typeof(PrintPlatEnums));
                        foreach (var name in platNameArray)
                        {
                            var printPlat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), name, true);
                            if (printPlat == PrintPlatEnums.renrinix ||
                                printPlat == PrintPlatEnums.万里牛自定义打印 ||
                                printPlat == PrintPlatEnums.菜鸟缓存打印) continue;
                            ExitPrintApp(printPlat);
                        }
                        taskManager.Stop();
                    });

                    string filePath = soft.FilePath;

                    FrmUpgrade = new FrmUpgrade(filePath, soft.Version);
                    FrmUpgrade.StartPosition = FormStartPosition.CenterScreen;//居中
                    FrmUpgrade.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Warning, "版本检测有误：" + ex.Message.ToString());
            }
        }
        #endregion
        private void RestartStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close runs the OnClosing cleanup and ExitThread ends this thread's message loop;
            // Restart then launches a new instance after a 2 s pause.
            Close();
            Application.ExitThread();
            Restart();
        }
        private void 版本检测ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Manual check with a 60 s timeout. Unlike CheckSoftVersion, it offers any newer
                // version, and if the user confirms it stops the programs and shows FrmUpgrade.
                // Any error is shown in a message box.
                string result = HttpUtils.GetData(ossSoftVersionUrl, 60000);
                var soft = XmlUtils.AutoDeXML<SoftUpgradeClient>(result);
                if (Version.Parse(Properties.Settings.Default.Version) >= Version.Parse(soft.Version))
                {
                    MessageBox.Show(@"已经是最新版本" + Properties.Settings.Default.Version, @"温馨提示", MessageBoxButtons.OK);
                }
                else
                {
                    //弹出是否退出窗口
                    var show = MessageBox.Show(@"当前版本：" + Properties.Settings.Default.Version + "，最新版本：" + soft.Version + "，是否确认更新", @"温馨提示", MessageBoxButtons.OKCancel);
                    if (show == DialogResult.OK)
                    {
                        ServiceUtils.DoTryCatch("程序关闭", () => {
                            string[] platNameArray = Enum.GetNames(typeof(PrintPlatEnums));
                            foreach (var name in platNameArray)
                            {
                                var printPlat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), name, true);
                                if (printPlat == PrintPlatEnums.renrinix ||
                                    printPlat == PrintPlatEnums.万里牛自定义打印 ||
                                    printPlat == PrintPlatEnums.菜鸟缓存打印) continue;
                                ExitPrintApp(printPlat);
                            }
                            taskManager.Stop();
                        });

                        var filePath = soft.FilePath;
                        FrmUpgrade = new FrmUpgrade(filePath, soft.Version);
                        FrmUpgrade.StartPosition = FormStartPosition.CenterScreen;//居中
                        FrmUpgrade.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), @"温馨提示");
            }
        }
        private void 开机启动ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu text serves as the state flag. It is flipped even when RunWhenStart fails,
            // and MainForm_Load sets it from IsRunStart at startup.
            if (开机启动ToolStripMenuItem.Text == "加入开机启动")
            {
                RunWhenStart(true);
                开机启动ToolStripMenuItem.Text = "取消开机启动";
            }
            else
            {
                RunWhenStart(false);
                开机启动ToolStripMenuItem.Text = "加入开机启动";
            }
        }
        private void 开机启动项ToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Ticks the items listed in the setting before the menu opens; unlisted items are left
            // as they are, not unticked. Each entry is an integer enum value, converted back to
            // its name to find the item.
            List<string> powerPrints = Properties.Settings.Default.PowerOnPrintApps.Split(',').ToList();
            if (powerPrints != null && powerPrints.Count > 0)
            {
                foreach (var info in powerPrints)
                {
                    if (string.IsNullOrEmpty(info))
                    {
                        continue;
                    }
                    var itemPrintEnum = (PrintPlatEnums)Convert.ToInt32(info);
                    var tsm = this.开机启动项ToolStripMenuItem.DropDownItems.Find(
                        "ToolStripMenuItem_PowerOn_" + itemPrintEnum.ToString(), true);
                    if (tsm.Length > 0)
                    {
                        (tsm[0] as ToolStripMenuItem).Checked = true;
                    }
                }
            }
        }

        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            // Opens Explorer on the helper's own log folder under the base directory.
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "log");
            Process.Start("explorer.exe", filePath);
        }
        private void NiMain_DoubleClick(object sender, EventArgs e)
        {
            // Same restore and centring as NiMain_MouseDoubleClick. The designer wires both
            // handlers, so one double click on the tray icon can run both.
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.WindowState = FormWindowState.Normal;
            Visibility(true);
            this.Show();
            int width = (Screen.GetWorkingArea(this).Width - this.Width) / 2;
            int height = (Screen.GetWorkingArea(this).Height - this.Height) / 2;
            this.Location = new Point(width, height);
        }

        private void 检索打印助手ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Runs SearchPlat synchronously on the UI thread and logs the stored map before and
            // after, so the changes can be compared.
            LogHelper.WriteLog(LogLevel.Info, "开始更新配置键，原始值PlatRunKeyDicStr:" + Properties.Settings.Default.PlatRunKeyDicStr);
            SearchPlat();
            LogHelper.WriteLog(LogLevel.Info, "更新配置键完成，PlatRunKeyDicStr:" + Properties.Settings.Default.PlatRunKeyDicStr);
        }
        private void 系统配置ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shows FrmSystemConfig modally, topmost and centred.
            var frm = new FrmSystemConfig();
            frm.StartPosition = FormStartPosition.CenterScreen;//居中
            frm.TopMost = true;
            frm.ShowDialog();
        }
    }


}
