/*
 * Main window that shows one icon for each print platform component and handles downloading,
 * installing, starting, stopping and logging for each component's local client, plus printer,
 * start-up and upgrade menus. Load builds the icon grid and the popup menus from the
 * PrintPlatEnums members, skipping three of them. Later code finds those controls again by name
 * prefixes such as "pic_", "picCheck_", "pb_" and "btnPrintPlatJoinStart_". Each platform's
 * install folder lives in a PrintConfig list that several methods reload from MemoryPrintConfig
 * before use. Clicking an icon either starts a background download when the executable is missing,
 * or opens ucContextMenu1, whose events act on the platform named by its Name. Background threads
 * update controls directly (the cross-thread check is off) or through Invoke/BeginInvoke, and the
 * task manager reports connection changes through TestPrintConnectionCallBack.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.TaskManager;
using EltaRia.TaskManager.PlugIns;
using EltaRia.Utils;
using EltaRia.View;
using MaterialSkin.Controls;
using Microsoft.Win32;
using SuperSocket.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EltaRia
{
    public partial class FrmMain : MaterialForm
    {
        /// <summary>
        /// Guards writes to dicDownloadStatus from the UI thread and the download threads. Reads of
        /// the dictionary elsewhere are not locked.
        /// </summary>
        object ____LOCK____ = new object();
        /// <summary>
        /// 存储每个平台程序状态
        /// </summary>
        private Dictionary<PrintPlatEnums , Boolean> dicDownloadStatus=new Dictionary<PrintPlatEnums , bool>() {
            {PrintPlatEnums.菜鸟, false },{PrintPlatEnums.京东, false },{PrintPlatEnums.唯品会, false },{PrintPlatEnums.拼多多, false },{PrintPlatEnums.抖音, false },{PrintPlatEnums.快手, false },{PrintPlatEnums.华为, false },{PrintPlatEnums.美团, false },{PrintPlatEnums.小红书, false },{PrintPlatEnums.爱库存, false },{PrintPlatEnums.视频号, false },{PrintPlatEnums.得物, false }
        };
        /// <summary>
        /// Cached copy of the per-platform install folders. Most readers refresh it from
        /// MemoryPrintConfig first, so treat it as a snapshot rather than the source of truth.
        /// </summary>
        private List<PrintConfig> PrintConfigList = new List<PrintConfig>();
        /// <summary>
        /// Remote XML read by InitDwonloadPlatUrl for per-platform installer URLs and by
        /// btnCheckSoft_Click for the latest version number and package path.
        /// </summary>
        private const string ossSoftVersionUrl= "http://downloads.print-assistant.example/print-assistant/UpgradeClient.xml";
        /// <summary>
        /// 记录在xml中程序包下载问题
        /// </summary>
        private Dictionary<PrintPlatEnums , String> dicPlatDownloadUrl = new Dictionary<PrintPlatEnums , string>() {
            {PrintPlatEnums.菜鸟, "http://downloads.print-assistant.example/print-assistant/cn.zip" },{PrintPlatEnums.京东, "http://downloads.print-assistant.example/print-assistant/jd.zip"},{PrintPlatEnums.唯品会, "http://downloads.print-assistant.example/print-assistant/wph.zip" },{PrintPlatEnums.拼多多, "http://downloads.print-assistant.example/print-assistant/pdd.zip" },{PrintPlatEnums.抖音, "http://downloads.print-assistant.example/print-assistant/dy.zip" },{PrintPlatEnums.快手, "http://downloads.print-assistant.example/print-assistant/ks.zip" },{PrintPlatEnums.华为, "http://downloads.print-assistant.example/print-assistant/hw.zip" },{PrintPlatEnums.美团, "http://downloads.print-assistant.example/print-assistant/mt.zip" },{PrintPlatEnums.小红书, "http://downloads.print-assistant.example/print-assistant/xhs.zip" },{PrintPlatEnums.爱库存, "http://downloads.print-assistant.example/print-assistant/akc.zip" },{PrintPlatEnums.视频号, "http://downloads.print-assistant.example/print-assistant/sph.zip" },{PrintPlatEnums.得物, "http://downloads.print-assistant.example/print-assistant/dw.zip" }
        };
        /// <summary>
        /// Installer URL for each platform. DownloadPlatApp takes both the request URL and the
        /// saved file name from here. InitDwonloadPlatUrl overwrites entries with non-empty values
        /// from the remote XML, and these overrides persist for the life of the process. A platform
        /// missing from this dictionary makes the lookup in DownloadPlatApp throw; that exception
        /// is then caught and logged there.
        /// </summary>
        private Dictionary<PrintPlatEnums , String> dicDownloadUrl = new Dictionary<PrintPlatEnums , string>() {
            {PrintPlatEnums.菜鸟, "https://cdn-cloudprint.cainiao.com/waybill-print/cainiao-x-print/prod/win/cainiao-x-print-win-86.exe" },{PrintPlatEnums.京东, "http://prod-oms-app-cprt.jdwl.com/OpenCloudPrint/setup.exe"},{PrintPlatEnums.唯品会, "https://vos.appvipshop.com/vip-lbs-printer/printer/vip_printer_release.exe" },{PrintPlatEnums.拼多多, "https://meta.pinduoduo.com/api/one/app/v1/lateststable?appId=com.xunmeng.pddprint&platform=windows&subType=main" },{PrintPlatEnums.抖音, "https://logistics.douyinec.com/davinci/CloudPrintClient" },{PrintPlatEnums.快手, "https://s1-11586.kwimgs.com/kos/nlav11586/kuaishou-print-installer.exe" },{PrintPlatEnums.华为, "http://downloads.print-assistant.example/print-assistant/hw.zip" },{PrintPlatEnums.美团, "http://portal-portm.meituan.com/klfe/mtob/prod/downloadConfig" },{PrintPlatEnums.小红书, "https://xhswaybill-printer-1251524319.cos.ap-shanghai.myqcloud.com/XHPrintTool/prod/win/xiaohongshu-win.exe" },{PrintPlatEnums.爱库存, "https://devdevnew-oss.aikucun.com/dayin/%E6%A2%A6%E9%A5%B7%E5%AE%98%E6%96%B9%E6%89%93%E5%8D%B0%E7%BB%84%E4%BB%B61.0.7.exe" },{PrintPlatEnums.视频号, "https://mmec-shop-1258344707.cos.ap-shanghai.myqcloud.com/shop/print/download/ChannelsShopPrintClient-setup-ia32.exe" },{PrintPlatEnums.得物, "https://h5static.dewu.com/print-app/client/win/%E5%BE%97%E7%89%A9%E6%89%93%E5%8D%B0%20Setup.exe" }
        };
        /// <summary>
        /// Holds the upgrade dialog opened by btnCheckSoft_Click; it is shown modally, so at most
        /// one is open at a time.
        /// </summary>
        private FrmUpgrade FrmUpgrade;
        /// <summary>
        /// Relative folder appended to the base directory after its trailing backslash is removed.
        /// For example, a base of "X:\Tool\" gives "X:\Tool/App_Data/Upgrade/". Downloaded packages
        /// are written there.
        /// </summary>
        public readonly string saveFilePath = "/App_Data/Upgrade/";
        /// <summary>
        /// Shared task manager singleton, started in FrmMain_Load and stopped on close or before an
        /// upgrade.
        /// </summary>
        private TaskManager.TaskManager taskManager = TaskManager.TaskManager.Ins;
        /// <summary>
        /// Local HTTP server started in FrmMain_Load and closed only in the full-shutdown branch of
        /// FrmMain_FormClosing.
        /// </summary>
        private MyHttpServer httpServer = new MyHttpServer();
        /// <summary>
        /// Win32 shell launch. StartPrintApp and DownloadPlatApp call it with the "open" verb, the
        /// executable name as the file and the install folder as the working directory, so the
        /// executable is resolved relative to that folder.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int ShellExecute(IntPtr hwnd , string lpszOp , string lpszFile ,
        string lpszParams , string lpszDir , int FsShowCmd);//ShellExecute用来启动一个应用程序
        /// <summary>
        /// Win32 window lookup by class or title.
        /// </summary>
        [DllImport("user32.dll" , SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName , string lpWindowName);
        /// <summary>
        /// 返回桌面窗口
        /// </summary>
        /// <returns>桌面窗口句柄</returns>
        [DllImport("user32.dll" , CharSet = CharSet.Auto , SetLastError = true)]
        public static extern IntPtr GetDesktopWindow();
        /// <summary>
        /// Only wires events here; all layout and process work waits for Load, when the form has
        /// its final Width.
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();
            // This static setting turns off WinForms' cross-thread check for every control. That
            // is why StartPrintApp, ExitPrintApp and the Find helpers can touch controls from
            // background threads without Invoke.
            CheckForIllegalCrossThreadCalls = false;
            // Subscribed here rather than in the designer, so FrmMain_Load runs after
            // InitializeComponent has created every control it looks up.
            this.Load += FrmMain_Load;
            this.FormClosing += FrmMain_FormClosing;
        }

        /// <summary>
        /// Decides between a real exit and hiding to the tray. Form.Close, called by the exit
        /// button, the tray exit item and the restart paths, arrives as UserClosing and takes the
        /// shutdown branch.
        /// </summary>
        private void FrmMain_FormClosing(object sender , FormClosingEventArgs e)
        {
            // Only these three reasons shut the program down. Any other reason, for example an
            // owner form closing, is cancelled and the window is just hidden.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.TaskManagerClosing || e.CloseReason == CloseReason.WindowsShutDown)
            {
                // Wrapped so that a failure while killing one component's processes does not stop
                // the form from closing.
                ServiceUtils.DoTryCatch("程序关闭" , () =>
                {
                    // Walks every enum name and parses it back, so components added to
                    // PrintPlatEnums are stopped automatically unless they are in the skip list
                    // below.
                    foreach (var print in Enum.GetNames(typeof(PrintPlatEnums)))
                    {
                        var plat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , print , true);
                        // These three members are skipped here and everywhere else the enum is
                        // walked; they have no icon, so ExitPrintApp would only log a
                        // missing-control message for them.
                        if (plat == PrintPlatEnums.renrinix || plat == PrintPlatEnums.万里牛自定义打印 || plat == PrintPlatEnums.菜鸟缓存打印)
                        {
                            continue;
                        }
                        ExitPrintApp(plat);
                    }
                    // The task manager is stopped only after the component processes are killed,
                    // and the HTTP server is closed last.
                    taskManager.Stop();
                    httpServer.close();
                } , null);
                // Explicitly lets the close go ahead in case a handler earlier in the chain set
                // Cancel.
                e.Cancel = false;
            }
            else
            {
                // Logged at error level so unexpected close requests can be traced, even though
                // the window only hides.
                LogHelper.WriteLog(LogLevel.Error , "CloseReason:" + e.CloseReason.ToString());
                // Cancelling keeps the process, tray icon, task manager and HTTP server alive.
                // Showing the window again goes through ShowMainForm.
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Clips the whole window, borders included, to a rounded rectangle built by
        /// GetRoundedRectPath.
        /// </summary>
        private void SetWindowRegion()      //设置窗体为圆角
        {
            // Scale relative to the 960-pixel design width. For example, a Width of 1920 gives
            // 2.0.
            var scale = (this.Width) / 960.0;
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            // The bottom 12 scaled pixels are cut off. At scale 1 a 700-pixel-high form keeps 688
            // pixels; at scale 2 it loses 24.
            Rectangle rect = new Rectangle(0 , 0 , this.Width , this.Height - Convert.ToInt32(12 * scale));
            // The 135 is used as the side of each corner box, so the visible corner radius is half
            // of it, about 67 pixels.
            path = GetRoundedRectPath(rect , 135);
            this.Region = new System.Drawing.Region(path);
        }
        /// <summary>
        /// Builds a closed path of four quarter arcs, one in each corner of rect, joined by the
        /// straight edges that GraphicsPath adds between figures' arcs.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath GetRoundedRectPath(Rectangle rect , int radius)        //获取一个矩形
        {
            // The radius argument is used directly as the arc box size, so a value of 20 gives
            // 10-pixel rounded corners.
            int diameter = radius;
            Rectangle arcRect = new Rectangle(rect.Location , new Size(diameter , diameter));
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

            // Top-left corner: the arc starts at 180 degrees (left) and sweeps 90 to the top.
            path.AddArc(arcRect , 180 , 90);
            // The corner box is moved in place for each arc: right edge, then bottom edge, then
            // back to the left, giving clockwise order.
            arcRect.X = rect.Right - diameter;
            path.AddArc(arcRect , 270 , 90);
            arcRect.Y = rect.Bottom - diameter;
            path.AddArc(arcRect , 0 , 90);
            arcRect.X = rect.Left;
            path.AddArc(arcRect , 90 , 90);
            // Closes the outline from the bottom-left arc back to the starting point, so the
            // region has no gap.
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Order matters here. Region and menus are set up first. LoadPrintConfig fills missing
        /// config entries before InitPrintPlat asks IsNeedDownload. InitPrintPlat creates the
        /// picture boxes that InitPrintAppStart finds by name.
        /// </summary>
        private void FrmMain_Load(object sender , EventArgs e)
        {
            #region 界面初始化
            // Uses this.Width, which is only final at Load time, for the scale.
            SetWindowRegion();
            InitMenu();
            InitTextColor();                //初始化字体颜色
            // Without this, a platform with no config entry makes IsNeedDownload return false, so
            // its icon would show as installed.
            LoadPrintConfig();              //加载打印程序组件配置
            // Must run before InitPrintAppStart and before the task manager starts, because both
            // look icons up with Controls.Find.
            InitPrintPlat();
            InitPrintPlatMenu();
            InitPrinterList();              //初始化打印设备
            // Launches the components saved for start-up; each launch runs on its own task and
            // returns at once.
            InitPrintAppStart();
            #endregion
            // The two plug-ins started: the connection tester that drives
            // TestPrintConnectionCallBack, and the print task manager.
            List<TaskManagerPlugInsEnum> plugIns = new List<TaskManagerPlugInsEnum>() { TaskManagerPlugInsEnum.TestPrintAppIsStart , TaskManagerPlugInsEnum.PrintTaskManager };
            // Subscribed before Start so the first connection report is not missed. The callback
            // reads the icon Tag that InitPrintPlatImage sets.
            taskManager.TestPrintAppIsStartTaskManager.onConnection += TestPrintConnectionCallBack;
            // Starts the plug-ins listed above; FrmMain_FormClosing and btnCheckSoft_Click stop
            // them again.
            taskManager.Start(plugIns);
            // Starts the local HTTP server with 8100; it runs until the shutdown branch of
            // FrmMain_FormClosing closes it.
            httpServer.Start(8100);

        }

        /// <summary>
        /// 初始化打印组件的开机启动功能
        /// </summary>
        private void InitPrintAppStart()
        {
            // The setting holds enum values as a comma-separated string such as "0,3".
            // BtnPrintJoinStartMenu_Click and JoinStartStripMenuItem_Click write it.
            var starts = EltaRia.Properties.Settings.Default.PowerOnPrintApps.Split(',');
            foreach (var item in starts)
            {
                // An empty setting splits into one empty string, and trailing commas give more;
                // both are skipped.
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                // Converts the stored number back to the enum. The picture box is looked up here,
                // on the UI thread, before the task starts.
                PrintPlatEnums platEnum = (PrintPlatEnums)item.ToInt32();
                PictureBox picControl = GetPrintPlatPictureBoxControl(platEnum);
                // Each component is launched on its own task, so one slow start does not delay the
                // others. StartPrintApp can block for up to about 65 seconds per component.
                Task task = new Task(() =>
                {
                    StartPrintApp(picControl , platEnum);
                });
                task.Start();
            }
        }
        #region 打印组件初始化区--开始
        #region 初始化右键菜单模块

        /// <summary>
        /// Builds a strip of six items wired to the same handlers that ucContextMenu1 raises. The
        /// two start-up items share JoinStartStripMenuItem_Click, which tells them apart by
        /// TextValue. The strip is owned by components, so it is disposed with the form.
        /// </summary>
        private ContextMenuStrip InitContextMenuStrip()
        {
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip(this.components);
            contextMenuStrip.ImageScalingSize = new Size(32 , 32);
            contextMenuStrip.Name = "PrintOperator";
            contextMenuStrip.Size = new Size(185 , 162);

            // Every item gets the same 184 by 58 size; only Name, Text and handler differ.
            ToolStripMenuItem CmsPrintAppStart = new ToolStripMenuItem();
            CmsPrintAppStart.Name = "CmsPrintAppStart";
            CmsPrintAppStart.Size = new System.Drawing.Size(184 , 58);
            CmsPrintAppStart.Text = "启动";
            CmsPrintAppStart.Click += new EventHandler(this.CmsPrintAppStart_Click);

            ToolStripMenuItem CmsNiMainExit = new ToolStripMenuItem();
            CmsNiMainExit.Name = "CmsNiMainExit";
            CmsNiMainExit.Size = new System.Drawing.Size(184 , 58);
            CmsNiMainExit.Text = "退出";
            CmsNiMainExit.Click += new EventHandler(this.CmsPrintAppExit_Click);

            ToolStripMenuItem CmsDownloadPrintApp = new ToolStripMenuItem();
            CmsDownloadPrintApp.Name = "CmsDownloadPrintApp";
            CmsDownloadPrintApp.Size = new Size(184 , 58);
            CmsDownloadPrintApp.Text = "重新下载";
            CmsDownloadPrintApp.Click += DownloadPrintApp_Click;

            ToolStripMenuItem CmsPrintAppReadLog = new ToolStripMenuItem();
            CmsPrintAppReadLog.Name = "CmsPrintAppReadLog";
            CmsPrintAppReadLog.Size = new System.Drawing.Size(184 , 58);
            CmsPrintAppReadLog.Text = "查看日志";
            CmsPrintAppReadLog.Click += new EventHandler(this.CmsPrintAppReadLog_Click);

            ToolStripMenuItem CmsJoinStart = new ToolStripMenuItem();
            CmsJoinStart.Name = "CmsJoinStart";
            CmsJoinStart.Size = new Size(184 , 58);
            CmsJoinStart.Text = "加入开机启动";
            CmsJoinStart.Click += new EventHandler(JoinStartStripMenuItem_Click);

            ToolStripMenuItem CmsCancelStart = new ToolStripMenuItem();
            CmsCancelStart.Name = "CmsCancelStart";
            CmsCancelStart.Size = new Size(184 , 58);
            CmsCancelStart.Text = "取消开机启动";
            CmsCancelStart.Click += new EventHandler(JoinStartStripMenuItem_Click);

            // Item order here is the order shown in the strip.
            contextMenuStrip.Items.AddRange(new ToolStripItem[] { CmsPrintAppStart, CmsNiMainExit, CmsDownloadPrintApp, CmsPrintAppReadLog, CmsJoinStart,CmsCancelStart});

            return contextMenuStrip;
        }

        /// <summary>
        /// 右键菜单设置开机启动
        /// </summary>
        private void JoinStartStripMenuItem_Click(object sender , EventArgs e)
        {

            // Sender is ucContextMenu1, whose Name was set to the icon's display name in
            // PictureBox_MouseClick. Parsing it as an enum assumes that display name matches a
            // PrintPlatEnums member name, ignoring case.
            this.HideMenu();
            var cms = sender as UCContextMenu;
            PrintPlatEnums platEnums = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , cms.Name , true);
            PictureBox appPicBox = GetPrintPlatPictureBoxControl(platEnums);

            // A component that is not installed and not already downloading is downloaded instead;
            // the start-up choice is not saved in that case.
            if (this.IsNeedDownload(platEnums) && this.dicDownloadStatus[platEnums] == false)
            {
                Thread thread = new Thread(() => { this.DownloadPlatApp(appPicBox , platEnums); });
                thread.IsBackground = true;
                thread.Start();
                return;
            }

            // Only checks that the platform has its attribute; the value itself is not used
            // further here.
            var joinModel = MyDescriptionAttribute.GetAttribute(platEnums);
            if (joinModel == null)
            {
                AddLog($"程序启动异常，未配置平台“{platEnums.ToString()}”的属性！！！");
                return;
            }

            // Join buttons are named with the enum's numeric value, for example
            // "btnPrintPlatJoinStart_3". The search is recursive inside pnPrintJoinMenu, and the
            // method stops quietly if no button is found.
            var members = this.pnPrintJoinMenu.Controls.Find("btnPrintPlatJoinStart_" + (int)platEnums , true);
            if (members == null || members.Length == 0)
            {
                return;
            }

            // Each join button's first child is the UCCheckBox added in InitPrintPlatMenu, so
            // Controls[0] assumes nothing else was added before it.
            var btnMember = members[0] as Button;
            var chkControl = btnMember.Controls[0] as UCCheckBox;
           
            // The menu raises both start-up events through this one handler. TextValue decides the
            // direction: "加入开机启动" ticks the box, anything else clears it.
            chkControl.Checked = (sender as UCContextMenu).TextValue== "加入开机启动";
            // Rebuilds the whole setting from every ticked box rather than editing one entry. This
            // keeps the stored list equal to what the panel shows.
            var starts = new List<string>();
            foreach (var item in this.pnPrintJoinMenu.Controls)
            {
                if (item is Button)
                {
                    var platStr = (item as Button).Text;
                    UCCheckBox print = (item as Button).Controls[0] as UCCheckBox;
                    if (print.Checked)
                    {
                        // Button Text is the enum name, set in InitPrintPlatMenu, so it parses
                        // straight back to the member.
                        PrintPlatEnums plat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , platStr , true);
                        if (plat == PrintPlatEnums.renrinix || plat == PrintPlatEnums.万里牛自定义打印 || plat == PrintPlatEnums.菜鸟缓存打印)
                        {
                            continue;
                        }
                        starts.Add(((int)plat).ToString());
                    }
                }
            }
            // For example, ticked members with values 0 and 3 give "0,3"; no ticks give an empty
            // string.
            var startApps = string.Join(",", starts);
            // Saving writes the user settings file, so InitPrintAppStart reads this list on the
            // next launch.
            EltaRia.Properties.Settings.Default.PowerOnPrintApps = startApps;
            EltaRia.Properties.Settings.Default.Save();

        }

        #endregion

        /// <summary>
        /// 启动打印组件
        /// </summary>
        private void CmsPrintAppStart_Click(object sender , EventArgs e)
        {
            // Hides every popup, including ucContextMenu1, before acting on the platform it named.
            this.HideMenu();
            var cms = sender as UCContextMenu;
            // 根据右键菜单的name 获取指定的picturebox
            PrintPlatEnums platEnums = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , cms.Name , true);
            // Looked up on the UI thread and handed to the worker thread, which only needs it for
            // the final image update.
            PictureBox appPicBox = GetPrintPlatPictureBoxControl(platEnums);
            // Same rule as the other menu handlers: a missing executable starts a download instead
            // of a launch, unless a download for that platform is already running.
            if (this.IsNeedDownload(platEnums) && this.dicDownloadStatus[platEnums] == false)
            {
                Thread thread = new Thread(() => { this.DownloadPlatApp(appPicBox , platEnums); });
                thread.IsBackground = true;
                thread.Start();
                return;
            }
            // StartPrintApp polls for up to a minute, so it runs on a background thread that will
            // not keep the process alive on exit.
            Thread strartThread = new Thread(() =>
            {
                StartPrintApp(appPicBox , platEnums);
            });
            strartThread.IsBackground = true;
            strartThread.Start();
        }
        /// <summary>
        /// 本地启动打印程序
        /// </summary>
        /// <param name="pictureBox"></param>
        /// <param name="platEnums">启动的打印企业组件</param>
        private void StartPrintApp(PictureBox pictureBox, PrintPlatEnums platEnums)
        {
            //获取打印程序的配置
            var appMsg = MyDescriptionAttribute.GetAttribute(platEnums);
            // A platform without its attribute cannot be launched, so the failure is only logged.
            if (appMsg == null)
            {
                AddLog($"程序启动异常，未配置平台“{platEnums.ToString()}”的属性！");
                return;
            }
            //是否有安装路径
            if (string.IsNullOrEmpty(appMsg.FilePath))
            {
                AddLog($"程序启动异常，未配置平台“{appMsg.DisplayName}”的对应的文件路径！");
                return;
            }//如果进程名称存在并且控件文件存在则开启声程程序
            // The attribute lists one or more process names separated by '|'. Any of them already
            // running counts as started.
            var appProcessNames = appMsg.AppProcessesNames;
            var processMsg = appProcessNames.Split('|');
            // Returns as soon as any listed process exists. An already running client is neither
            // relaunched nor redrawn here; TestPrintConnectionCallBack updates its icon.
            foreach (var item in processMsg)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    try
                    {
                        // Errors from the process query are swallowed, so a failed lookup for one
                        // name just moves on to the next.
                        var member = Process.GetProcessesByName(item);
                        if (member != null && member.Length > 0)
                        {
                            return;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            //是否已经启动打印组件客户端
            PrintConfigList = MemoryPrintConfig.LoadPrintConfig();
            // Reloaded from the store each time, so a folder changed by btnSearchPlatConfig_Click
            // or a download is picked up.
            var usePrintConfig = PrintConfigList.FirstOrDefault(z => z.PrintPlat == platEnums);
            

            // Path.Combine with one argument returns it unchanged. The default folder is the
            // current directory joined by plain concatenation with the attribute's FilePath, which
            // therefore needs its own leading separator.
            var filePath = Path.Combine(Environment.CurrentDirectory + appMsg.FilePath);
            // A config entry always wins over the default folder; LoadPrintConfig creates one for
            // every platform, so the default is rarely used.
            if (usePrintConfig != null)
            {
                filePath = usePrintConfig.FolderPath;
            }
            // Show-command 1 is SW_SHOWNORMAL. ShellExecute returns without waiting, so the loop
            // below waits for the process to appear.
            ShellExecute(IntPtr.Zero , "open" , appMsg.ExeName , "" , filePath , 1);

            // Polls up to 600 times with 100 ms sleeps, about 60 seconds, and checks only the
            // first name in the '|' list.
            for (int i = 0; i < 600; i++)
            {
                var member = Process.GetProcessesByName(appProcessNames.Split('|')[0]);
                if (member != null && member.Length > 0)
                {
                    break;
                }
                Thread.Sleep(100);
            }

            // After the process appears, the component's WebSocket port is probed, with 5000
            // passed as the wait, to tell whether it accepts connections.
            WebSocketClient webSocketClient = new WebSocketClient(appMsg.WsPort , "");
            var isStart = webSocketClient.JudgeIsConnected(5000);     //是否已经启动打印协议
            // Only a successful probe updates the icon and the log. A failed probe leaves both as
            // they were.
            if (isStart)
            {
                var append = GetPrintPlatPictureCheckBoxControl(platEnums);
                InitPrintPlatImage(pictureBox , append , platEnums , isStart);
                AddPrintStartLog(platEnums , isStart);
            }
        }

        /// <summary>
        /// 退出打印组件
        /// </summary>
        private void ExitPrintApp(PrintPlatEnums platEnums)
        {
            // Both the icon and its check mark must exist; the three skipped enum members have
            // neither and stop here.
            var pictureBox = GetPrintPlatPictureBoxControl(platEnums);
            var pictureCheck = GetPrintPlatPictureCheckBoxControl(platEnums);
            // On close this runs on the UI thread; from the menu handlers it runs on a worker
            // thread.
            if(pictureBox == null || pictureCheck == null)
            {
                AddLog($"程序启动异常，未配置平台“{platEnums.ToString()}”！！！");
                return;
            }
            //获取打印程序的配置
            var progrressNameMsg = MyDescriptionAttribute.GetAttribute(platEnums);
            if (progrressNameMsg==null)
            {
                AddLog($"程序启动异常，未配置平台“{platEnums.ToString()}”的属性！！！");
                return;
            }//是否有安装路径
            if (string.IsNullOrEmpty(progrressNameMsg.FilePath))
            {
                AddLog($"程序启动异常，未配置平台“{progrressNameMsg.DisplayName}”的对应的文件路径！！！");
                return;
            }
            //如果进程名称存在并且控件文件存在则开启声程程序
            var appProcessNames = progrressNameMsg.AppProcessesNames;
            // Every process under every listed name is killed, not just the first one found.
            var processMsg = appProcessNames.Split('|');
            foreach (var item in processMsg)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    try
                    {
                        var member = Process.GetProcessesByName(item);
                        if (member != null && member.Length > 0)
                        {
                            for (int i = 0; i < member.Length; i++)
                            {
                                // Kill does not wait for the process to end; files may still be
                                // locked briefly afterwards, for example when
                                // DownloadPrintApp_Click goes straight on to a new download.
                                member[i].Kill();
                            }
                        }
                    }
                    catch
                    {
                        // A failure on one name is logged and the loop continues with the next
                        // name.
                        AddLog($"【{platEnums.ToString()}】打印组件关闭失败！");
                    }
                }
            }
            // The icon is reset to the not-started state and the success line is written after the
            // loop, whatever happened inside it.
            InitPrintPlatImage(pictureBox , pictureCheck , platEnums , false);
            AddLog($"【{platEnums.ToString()}】打印组件关闭成功！");
        }

        /// <summary>
        /// 获取打印协议按钮操作对象
        /// </summary>
        /// <returns></returns>
        private PictureBox GetPrintPlatPictureBoxControl(PrintPlatEnums platEnum)
        {
            // Looks up the icon created in InitPrintPlat. It throws if the platform has no
            // attribute, because DisplayName is read without a null check.
            var name = MyDescriptionAttribute.GetAttribute(platEnum).DisplayName;
            // The recursive search is needed because the icons sit inside pnPrintPlat, not
            // directly on the form.
            var controls = this.pnPrintPlat.Controls.Find("pic_" + name, true);
            if (controls == null || controls.Length == 0)
            {
                return null;
            }
            else
            {
                return controls[0] as PictureBox;
            }
        }
        private PictureBox GetPrintPlatPictureCheckBoxControl(PrintPlatEnums platEnum)
        {
            // Same lookup as above, for the check mark created next to each icon's label.
            var name = MyDescriptionAttribute.GetAttribute(platEnum).DisplayName;
            var controls = pnPrintPlat.Controls.Find("picCheck_" + name, true);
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
        /// 松开启动打印日志
        /// </summary>
        /// <param name="platMsg"></param>
        /// <param name="isStart"></param>
        private void AddPrintStartLog(PrintPlatEnums plat, bool isStart)
        {
            // Turns the connection state into one of two fixed log lines; called from
            // StartPrintApp and TestPrintConnectionCallBack.
            if (isStart)
            {
                AddLog($"【{plat.ToString()}】打印组件启动成功！");
              
            }
            else
            {
                AddLog($"【{plat.ToString()}】打印组件连接异常！");
            }
        }
        /// <summary>
        /// 显示日志
        /// </summary>
        /// <param name="msg"></param>
        private void AddLog(string msg)
        {
            // Worker threads go through Invoke, which blocks the caller until the UI thread has
            // appended the line.
            if (this.lbLog.InvokeRequired)
            {
                // Invoke is on the form while InvokeRequired is checked on lbLog; both belong to
                // the same UI thread, so the answer is the same.
                this.Invoke(
                       new MethodInvoker(
                           () =>
                           {
                               if (!string.IsNullOrEmpty(this.lbLog.Text.Trim()))
                               {
                                   // Keeps a rolling window of lines. With n lines each ending in
                                   // a newline, Trim drops the last one, leaving n-1 separators.
                                   // At n=9 that is 8, so the oldest line is cut before appending,
                                   // and the label never holds more than 9 lines.
                                   if (Regex.Matches(this.lbLog.Text.Trim() , Environment.NewLine).Count > 7)
                                   {
                                       // Removes everything up to and including the first newline,
                                       // which is the oldest entry.
                                       this.lbLog.Text = this.lbLog.Text.Substring(this.lbLog.Text.IndexOf(Environment.NewLine)
                                           + Environment.NewLine.Length);
                                   }
                               }
                               this.lbLog.Text += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + msg;
                               this.lbLog.Text += Environment.NewLine;
                           }
                       )
                   );//跨线程刷新UI
            }
            else
            {
                // Same trimming as the Invoke branch, without the empty-text check, which makes no
                // difference because empty text has no separators.
                if (Regex.Matches(this.lbLog.Text.Trim() , Environment.NewLine).Count > 7)
                {
                    this.lbLog.Text = this.lbLog.Text.Substring(this.lbLog.Text.IndexOf(Environment.NewLine)
                        + Environment.NewLine.Length);
                }
                this.lbLog.Text += DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + msg;
                this.lbLog.Text += Environment.NewLine;
            }
        }
        /// <summary>
        /// 根据图片控件获取对应的平台 PrintPlatEnums 枚举
        /// </summary>
        /// <param name="appPicBox"></param>
        /// <returns></returns>
        private static PrintPlatEnums GetPrintPlatEnum(PictureBox appPicBox)
        {
            //修改成打印组件名称
            PrintPlatEnums platEnums = PrintPlatEnums.菜鸟;
            // Picture boxes are named "pic_" plus a display name, so the part after the first
            // underscore is parsed as the enum member.
            var names = appPicBox.Name.Split('_');
            if (names.Length>1)
            {
                // Parsing assumes the display name equals an enum member name, ignoring case. A
                // name without '_' keeps the default, the first platform member.
                platEnums = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , names[1] , true);
            }
            return platEnums;
        }
        /// <summary>
        /// 退出打印组件
        /// </summary>
        private void CmsPrintAppExit_Click(object sender , EventArgs e)
        {
            // Exit menu handler. Killing processes runs on a background thread so the UI stays
            // responsive while they stop.
            this.HideMenu();
            var cms = sender as UCContextMenu;
            PrintPlatEnums platEnums = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , cms.Name , true);
            var appPicBox = GetPrintPlatPictureBoxControl(platEnums);
            // Background thread, so a stop in progress does not keep the process alive when the
            // application exits.
            Thread exitThread = new Thread(() =>
            {
                ExitPrintApp(platEnums);
            });
            exitThread.IsBackground = true;
            exitThread.Start();
        }

        /// <summary>
        /// 删除并执行打印客户端安装
        /// </summary>
        private void DownloadPrintApp_Click(object sender , EventArgs e)
        {
            // Re-download handler: stops the running client, then downloads and installs it again.
            this.HideMenu();
            var cms = sender as UCContextMenu;
            PrintPlatEnums platEnums = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , cms.Name , true);
            var appPicBox = GetPrintPlatPictureBoxControl(platEnums);
            // Both steps share one thread, so the processes are killed before the new package is
            // written or unpacked.
            Thread downloadThread = new Thread(() =>
            {
                ExitPrintApp(platEnums);
                DownloadPlatApp(appPicBox , platEnums);
            });
            downloadThread.IsBackground = true;
            downloadThread.Start();
        }

        /// <summary>
        /// 下载并安装组件
        /// </summary>
        private void DownloadPlatApp(PictureBox picBox , PrintPlatEnums platEnum)
        {
            // Runs on a background thread. It refreshes URLs, downloads, then either runs an
            // installer and waits, or unpacks a zip in the background and launches the result.
            // Errors are logged and the download flag is always cleared.
            try
            {
                // Marks the platform as busy so icon clicks and menu actions do not start a second
                // download. PictureBox_MouseClick may already have set it.
                lock (____LOCK____)
                {
                    dicDownloadStatus[platEnum]=true;
                }
                // Fetches the remote XML on every download, so a changed installer URL takes
                // effect without a restart.
                this.InitDwonloadPlatUrl();
                //下载图片设置
                this.DownloadImageChange(picBox , platEnum);
                //下载准备
                //显示进度条
                this.ProBarShow(platEnum);
                //创建文件夹
                String folder = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') +this.saveFilePath});
                // CreateDirectory also creates missing parent folders.
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                //获取url中的文件名，并创建唯一的文件名
                String fileName = Path.GetFileName(new Uri(dicDownloadUrl[platEnum]).AbsolutePath);
                // The folder ends with "/", so plain concatenation is enough. A URL path such as
                // "/a/setup.exe" saves as "setup.exe". Uri.AbsolutePath keeps percent escapes, so
                // an encoded name is saved with its "%XX" sequences.
                String savePath = folder+fileName;
                // Path.Combine with a single element returns it as is; the name is kept only to
                // match the other paths.
                var saveFilePath = Path.Combine(new string[] { savePath });
                //开始下载
                AddLog($"【{platEnum.ToString()}】开始下载组件安装包...");
                // The response and the two streams below are in using blocks, so they are released
                // even if the copy throws.
                using (var response=HttpUtils.GetResponse(dicDownloadUrl[platEnum] , null , 300000 , null , null))
                {
                    //打印下载进度
                    var total = response.ContentLength;
                    int value = 0;
                    using (var stream = response.GetResponseStream())
                    {
                        // Copies in 10 KB chunks; the same size is passed to Read below.
                        byte[] buff = new byte[10240];
                        using (FileStream fs = File.Open(saveFilePath , FileMode.Create))
                        {
                            int read = 0;
                            // Read returns 0 only at the end of the stream.
                            while ((read = stream.Read(buff , 0 , 10240)) != 0)
                            {
                                fs.Write(buff , 0 , read);
                                value = value + read;
                                //计算进度
                                double percent = ((double)value * 100 / (double)total);
                                //刷新进度条，长度未知（-1）时不刷新
                                if (total > 0)
                                {
                                    // Worked example: 5 MB read of a 20 MB body gives 25. A server
                                    // that sends no length reports -1, so the bar is not moved.
                                    this.RefreashPro(platEnum , Convert.ToInt32(percent));
                                }
                            }
                        }
                    }
                }
                AddLog($"【{platEnum.ToString()}】组件安装包下载完成...");
                this.ProBarHide(platEnum);

                // Reloaded so the zip branch below edits and saves an up-to-date list.
                PrintConfigList = MemoryPrintConfig.LoadPrintConfig();
                // Anything not ending in ".zip", ignoring case, is run as an installer, including
                // a name with no extension taken from a URL without one.
                if (Path.GetExtension(saveFilePath).ToLower() != ".zip")           //运行exe安装文件
                {
                    AddLog($"【{platEnum.ToString()}】开始执行安装！");
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = saveFilePath;
                    using (Process pro = Process.Start(info))
                    {
                        if (pro != null)
                        {
                            // Blocks this worker thread until the installer exits; the exit code
                            // is read but not checked.
                            pro.WaitForExit();
                            int i = pro.ExitCode;
                        }
                    }
                    AddLog($"【{platEnum.ToString()}】安装完成！");
                }
                else
                {
                    //异步运行当前方法
                    new Action(() => {
                        // The zip branch runs on a separate delegate invocation. This method
                        // returns first, so its finally clears the download flag while extraction
                        // may still be running.
                        bool isTry = false;
                        // Up to five attempts two seconds apart, for example while a just-killed
                        // client still holds files open. Each failure is written to the on-screen
                        // log.
                        for (int count = 0; count < 5; count++)
                        {
                            try
                            {
                                AddLog($"【{platEnum.ToString()}】正在安装升级包...");

                                // Unpacks into the application base directory, so the archive's
                                // own folder layout decides where the executable lands. The true
                                // argument is passed unchanged to the unzip helper.
                                ZIPUtils.UnZIPFile(saveFilePath , Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory }) , null , true);
                                AddLog($"【{platEnum.ToString()}】安装完成！");
                                isTry = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                AddLog($"{ex.ToString()}");
                            }
                            Thread.Sleep(2000);
                        }
                        // Launch and config update happen only after a successful extraction.
                        if (isTry)
                        {
                            var attribute = MyDescriptionAttribute.GetAttribute(platEnum);
                            if (attribute!=null)
                            {
                                AddLog($"【{platEnum.ToString()}】正在启动程序！");
                                // Uses the list loaded before the branch split, so the saved list
                                // reflects the store as of the end of the download.
                                var usePrintConfig = PrintConfigList.FirstOrDefault(z => z.PrintPlat == platEnum);
                                var filePath = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + attribute.FilePath });
                                
                                if (usePrintConfig != null)
                                {
                                    // Points the platform's config at the unpacked folder and
                                    // persists it. With no entry nothing is saved, but the launch
                                    // still uses the unpacked folder.
                                    usePrintConfig.FolderPath = filePath;
                                    MemoryPrintConfig.SavePrintConfig(PrintConfigList);
                                }
                                // Launched by executable name with the unpacked folder as working
                                // directory, the same way StartPrintApp does it.
                                ShellExecute(IntPtr.Zero , "open" , attribute.ExeName , "" , filePath , 1);
                                EltaRia.Properties.Settings.Default.Save();
                                var append = GetPrintPlatPictureCheckBoxControl(platEnum);
                                this.InitPrintPlatImage(picBox , append , platEnum , false);
                            }
                        }
                        
                    }).BeginInvoke(null , null);
                }
            }
            catch (Exception ex)
            {
                // Network, file and parse errors end up here, in the file log only; the progress
                // bar may stay visible.
                LogHelper.WriteLog(LogLevel.Error , ex.ToString());
            }
            finally
            {
                // Runs however the method ends, so the platform can be downloaded again after a
                // failure.
                lock (____LOCK____)
                {
                    dicDownloadStatus[platEnum]=false;
                }
            }
           
        }

        /// <summary>
        /// Overrides entries in dicDownloadUrl from the remote XML. Only non-empty fields replace
        /// the defaults, and any failure keeps the current values and logs the error.
        /// </summary>
        private void InitDwonloadPlatUrl()
        {
          try
            {
                // Blocks the calling worker thread for the HTTP call, with 60000 passed as the
                // wait, then deserializes the body as SoftUpgradeClient.
                var xmlResult = XmlUtils.AutoDeXML<SoftUpgradeClient>(HttpUtils.GetData(FrmMain.ossSoftVersionUrl , 60000 , null , System.Text.Encoding.UTF8));
                // Each of the twelve checks below follows the same pattern: a non-empty field
                // replaces one platform's URL, an empty or missing one leaves it as it was.
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.cnUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.菜鸟] = xmlResult.cnUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.jdUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.京东] = xmlResult.jdUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.pddUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.拼多多] = xmlResult.pddUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.dyUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.抖音] = xmlResult.dyUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.ksUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.快手] = xmlResult.ksUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.wphUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.唯品会] = xmlResult.wphUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.hwUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.华为] = xmlResult.hwUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.mtUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.美团] = xmlResult.mtUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.xhsUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.小红书] = xmlResult.xhsUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.akcUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.爱库存] = xmlResult.akcUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.sphUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.视频号] = xmlResult.sphUrl;
                     
                }
                if (xmlResult != null && !string.IsNullOrEmpty(xmlResult.dwUrl))
                {
                    this.dicDownloadUrl[PrintPlatEnums.得物] = xmlResult.dwUrl;
                     
                }
            }
          catch(Exception ex)
            {
                // A failed fetch does not stop the download; DownloadPlatApp goes on with the URLs
                // it already has.
                LogHelper.WriteLog(LogLevel.Error , ex.ToString());
            }
           
        }

        /// <summary>
        /// 显示进度条
        /// </summary>
        /// <param name="platEnum"></param>
        private void ProBarShow(PrintPlatEnums platEnum)
        {
            // BeginInvoke queues the change on the UI thread and returns at once, so the download
            // loop is never blocked by painting.
            this.BeginInvoke(new Action(() =>
            {
                // Progress bars are named with the enum member name ("pb_" plus ToString()),
                // unlike the icons, which use the display name.
                var member = this.pnPrintPlat.Controls.Find("pb_" + platEnum.ToString() , true);
                if (member != null && member.Length > 0)
                {
                    (member[0] as ProgressBar).Show();
                }
            }));
        }
        /// <summary>
        /// 刷新进度
        /// </summary>
        /// <param name="platEnum"></param>
        /// <param name="percent"></param>
        private void RefreashPro(PrintPlatEnums platEnum, int percent)
        {
            // Called for every 10 KB chunk; each call queues a separate UI update.
            this.BeginInvoke(new Action(() =>
            {
                var member = this.pnPrintPlat.Controls.Find("pb_" + platEnum.ToString() , true);
                if (member != null && member.Length > 0)
                {
                    (member[0] as ProgressBar).Value = percent;
                }
            }));
        }
        /// <summary>
        /// 隐藏进度条
        /// </summary>
        /// <param name="platEnum"></param>
        private void ProBarHide(PrintPlatEnums platEnum)
        {
            // Queued after any pending progress updates, so the bar is hidden after its last value
            // is applied.
            this.BeginInvoke(new Action(() =>
            {
                var member = this.pnPrintPlat.Controls.Find("pb_" + platEnum.ToString() , true);
                if (member != null && member.Length > 0)
                {
                    (member[0] as ProgressBar).Hide();
                }
            }));
        }

        /// <summary>
        /// 查看日志
        /// </summary>
        private void CmsPrintAppReadLog_Click(object sender , EventArgs e)
        {
            // Opens the component's log folder in Explorer for the platform named by
            // ucContextMenu1.
            this.HideMenu();
            var cms = sender as UCContextMenu;
            PrintPlatEnums platEnums = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , cms.Name , true);
            var appPicBox = GetPrintPlatPictureBoxControl(platEnums);
            this.OpenPrintLog(platEnums);
        }
        /// <summary>
        /// 打开日志目录
        /// </summary>
        /// <param name="printPlat"></param>
        private void OpenPrintLog(PrintPlatEnums printPlat)
        {
            // Picks the log folder in layers: a default from the attribute, then one based on the
            // config folder, then fixed locations for two platforms.
            var platMsg = MyDescriptionAttribute.GetAttribute(printPlat);
            if (platMsg == null)
            {
                AddLog($"程序启动异常，未配置平台“{printPlat.ToString()}”的属性！！！");
                return;
            }//是否有安装路径
            // A platform without a LogFilePath stops here, even if one of the fixed cases below
            // would apply.
            if (string.IsNullOrEmpty(platMsg.LogFilePath))
            {
                AddLog($"程序启动异常，未配置平台“{platMsg.DisplayName}”的对应的日志文件路径！！！");
                return;
            }
            // Default: base directory without its trailing backslash plus the attribute's
            // LogFilePath, used when no config entry exists.
            string filePath = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + platMsg.LogFilePath});
            //拿配置文件
            PrintConfigList = MemoryPrintConfig.LoadPrintConfig();
            var usePrintConfig = PrintConfigList.FirstOrDefault(z => z.PrintPlat == printPlat);
            if (usePrintConfig != null)
            {
                // This platform's logs sit next to the install folder, not inside it. For example,
                // "X:\Apps\Tool\bin\" is trimmed to "X:\Apps\Tool\bin", cut at the last backslash
                // to "X:\Apps\Tool", giving "X:\Apps\Tool\logs\". A folder with no backslash makes
                // Substring throw.
                if (printPlat == PrintPlatEnums.美团)
                {
                    //特殊处理文件目录，加入 /logs
                    var memberLastIndex = usePrintConfig.FolderPath.TrimEnd('\\').LastIndexOf('\\');
                    filePath = Path.Combine(new string[] { usePrintConfig.FolderPath.Substring(0 , memberLastIndex) + "\\logs\\" });

                }
                else if (printPlat == PrintPlatEnums.华为)
                {
                    // This platform keeps a "logs" folder directly inside its install folder.
                    filePath = Path.Combine(new string[] { usePrintConfig.FolderPath.TrimEnd('\\') + "\\logs\\" });
                }
                else
                {
                    // All other platforms use a "log" folder inside the install folder.
                    filePath = Path.Combine(new string[] { usePrintConfig.FolderPath.TrimEnd('\\') + "\\log\\" });
                }
            }
            // These two cases run after the config-based choice and replace it. Their logs live in
            // per-user folders, not in the install folder.
            if (printPlat == PrintPlatEnums.拼多多)
            {
                // Joined by plain concatenation, so LogFilePath must start with a separator.
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + platMsg.LogFilePath;
            }
            else if (printPlat == PrintPlatEnums.小红书)
            {
                
                    // Fixed folder under the user profile; LogFilePath is not used for this
                    // platform.
                    filePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\xiaohongshu\\logs\\" ;
            }
            // Mono splits the arguments as a shell does, which drops a '\': the path goes with the system's separator.
            Process.Start("explorer.exe" , filePath.Replace('\\' , Path.DirectorySeparatorChar));
        }
        #endregion
        /// <summary>
        /// 初始化菜单栏
        /// </summary>
        private void InitMenu()
        {
            // Gives each popup panel rounded corners with 20 passed as the radius. The two
            // platform sub-menus are rounded again after InitPrintPlatMenu resizes them, and the
            // printer menus after InitPrinterControls resizes them.
            RoundControl.SetPanelRoundRectRgn(this.pnMenu , 20);
            RoundControl.SetPanelRoundRectRgn(this.pnDevices , 20);
            RoundControl.SetPanelRoundRectRgn(this.pnMore , 20);
            RoundControl.SetPanelRoundRectRgn(this.pnPrintConfigMenu , 20);
            RoundControl.SetPanelRoundRectRgn(this.pnPrintPropertyMenu , 20);
            RoundControl.SetPanelRoundRectRgn(this.pnPrintJoinMenu , 20);
            RoundControl.SetPanelRoundRectRgn(this.pnPrintLogMenu , 20);
            // All popups start hidden; each one is shown by its own heading or button.
            this.HideMenu();
        }
        /// <summary>
        /// Computed on every read. HexToColor(100, "#152E60") gives alpha 254 with red 21, green 46
        /// and blue 96.
        /// </summary>
        public static Color textColor
        {
            get
            {
                return FrmMain.HexToColor(100 , "#152E60");
            }
        }
        /// <summary>
        /// 初始化字体颜色
        /// </summary>
        private void InitTextColor()
        {
            // Applies the shared text color to every static menu control. Controls created at run
            // time set it themselves in InitPrintPlat and InitPrintPlatMenu.
            this.lbDevices.ForeColor = textColor;
            this.lbMenu.ForeColor = textColor;
            this.lbMore.ForeColor = textColor;
            this.btnRestart.ForeColor = textColor;
            this.btnExits.ForeColor = textColor;
            this.btnPrinterConfig.ForeColor = textColor;
            this.btnPrinterProperty.ForeColor = textColor;
            this.btnPrintJoinStart.ForeColor = textColor;
            this.btnPrintLog.ForeColor = textColor;
            this.btnPrintRefresh.ForeColor = textColor;
            this.btnJoinStartAppOn.ForeColor = textColor;
            btnCheckSoft.ForeColor = textColor;
            this.btnAboutUs.ForeColor = textColor;
            this.btnSysConfig.ForeColor = FrmMain.textColor;
            this.btnLog.ForeColor = textColor;
            this.btnSearchPlatConfig.ForeColor = textColor;
            this.label4.ForeColor = textColor;
            this.lbLog.ForeColor = textColor;
        }
        /// <summary>
        /// 隐藏菜单栏
        /// </summary>
        private void HideMenu()
        {
            // Closes every popup level at once. Nearly every click handler calls this first, so at
            // most one popup is open afterwards.
            this.pnMenu.Hide();
            this.pnDevices.Hide();
            this.pnMore.Hide();

            // Hiding the icon menu here is what ends the menu after its handlers run.
            this.ucContextMenu1.Hide();//关闭右键菜单栏

            this.pnPrintConfigMenu.Hide();
            this.pnPrintPropertyMenu.Hide();
            this.pnPrintJoinMenu.Hide();
            this.pnPrintLogMenu.Hide();//隐藏次级菜单栏
            // pnDR is hidden with the rest, even though this file never shows it.
            this.pnDR.Hide();
        }
        /// <summary>
        /// 补全打印组件客户端配置，并远程获取配置
        /// </summary>
        private void LoadPrintConfig()
        {
            // Adds a config entry for each platform that has none and saves only if something was
            // added. Existing entries are kept even when their folder is stale;
            // btnSearchPlatConfig_Click repairs those.
            this.PrintConfigList = MemoryPrintConfig.LoadPrintConfig();
            //检查配置组件配置是否与枚举类型匹配
            var isUse = false;
            // Walks enum names and parses each back, skipping the same three members as elsewhere.
            foreach (var name in Enum.GetNames(typeof(PrintPlatEnums)))
            {
                var plat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , name , true);
                if (plat == PrintPlatEnums.renrinix || plat == PrintPlatEnums.万里牛自定义打印 || plat == PrintPlatEnums.菜鸟缓存打印)
                {
                    continue;
                }
                // FindIndex returns -1 when the platform has no entry yet.
                var platIndex = this.PrintConfigList.FindIndex(z => z.PrintPlat == plat);
                // New entries get a folder in this order: where the client is running or
                // registered, otherwise base directory plus the attribute's FilePath.
                if (platIndex < 0)    //自动补充配置
                {
                    var attribute = MyDescriptionAttribute.GetAttribute(plat);
                    isUse = true;
                    // Concatenated before Path.Combine, so FilePath must begin with a separator to
                    // form a valid path.
                    var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\')+attribute.FilePath);
                    //工作中无人配置包，获取存在的文件路径
                    var tempFilePath = GetProcessFolderPath(attribute.AppProcessesNames.Split('|')[0] , attribute.ExeName , attribute.RunKey);
                    if (!string.IsNullOrEmpty(tempFilePath))
                    {
                        filePath = tempFilePath;
                    }
                    this.PrintConfigList.Add(new PrintConfig() { PrintPlat = plat , FolderPath = filePath });
                }
            }
            // Persists only when at least one entry was added, so a complete config is not
            // rewritten on every start.
            if (isUse)
            {
                MemoryPrintConfig.SavePrintConfig(PrintConfigList);
            }

        }

        /// <summary>
        /// Searches for a client's install folder and returns the first hit, or "" when nothing is
        /// found or any step throws. Order: running process, App Paths under HKLM then HKCU, then
        /// Run entries under HKLM WOW6432Node and HKCU.
        /// </summary>
        private string GetProcessFolderPath(String processName , String exeName , String runKey)
        {
            try
            {
                // Only the first process with that name is used.
                Process[] processes = Process.GetProcessesByName(processName);
                if (processes.Length > 0)
                {
                    // The null-conditional chain handles a missing module; reading MainModule of a
                    // process that cannot be inspected throws, which ends the whole search with
                    // "".
                    if (!string.IsNullOrEmpty(processes[0]?.MainModule?.FileName))
                    {
                        return Path.GetDirectoryName(processes[0].MainModule.FileName);
                    }
                }
                // The App Paths key is opened read-only, with exeName as its final segment.
                string fileBasePath = "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\App Paths\\\\";
                // An empty value name reads the key's default value, which holds the executable
                // path.
                string key_ = "";
                //查询本地计算机硬盘所有存储路径
                RegistryKey key;

                // Machine-wide registration is checked before the per-user one.
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(fileBasePath + exeName , false);
                if (key != null)
                {
                    var value = key.GetValue(key_);
                    // GetValueKind throws when the default value does not exist, so a key without
                    // one ends the search with "" instead of trying the next source.
                    var kind = key.GetValueKind(key_);
                    if (kind == RegistryValueKind.String)
                    {
                        // Quotes are removed before taking the directory. For example,
                        // "\"X:\A\b.exe\"" becomes "X:\A\b.exe", giving "X:\A".
                        return Path.GetDirectoryName(value.ToString().Replace("\"" , ""));
                    }
                }
                // Per-user App Paths entry, read the same way as the machine one.
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(fileBasePath + exeName , false);
                if (key != null)
                {
                    var value = key.GetValue(key_);
                    var kind = key.GetValueKind(key_);
                    if (kind == RegistryValueKind.String)
                    {
                        return Path.GetDirectoryName(value.ToString().Replace("\"" , ""));
                    }
                }


                // CreateSubKey opens the key with write access, or creates it. Without rights to
                // HKLM it throws, and the search ends with "".
                key = Registry.LocalMachine.CreateSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run");
                if (key != null)
                {
                    // The Run value is looked up by the attribute's RunKey rather than by the
                    // executable name.
                    var value = key.GetValue(runKey);
                    if (value != null)
                    {
                        return Path.GetDirectoryName(value.ToString().Replace("\"" , ""));
                    }
                }

                // Per-user Run key; CreateSubKey also creates it when missing.
                key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                if (key != null)
                {
                    var value = key.GetValue(runKey);
                    if (value != null)
                    {
                        return Path.GetDirectoryName(value.ToString().Replace("\"" , ""));
                    }
                }

            }
            catch
            {
                // Any exception in the chain gives "", which callers treat as not found and
                // replace with the default folder.
                return "";
            }
            return "";
        }

        /// <summary>
        /// 初始化菜鸟，京东，唯品会，拼多多，抖音，快手，华为，美团，小红书，爱库存，视频号
        /// </summary>
        private void InitPrintPlat()
        {
            // Scale from the 960-pixel design width; every position and size below is multiplied
            // by it.
            var scale = (this.Width) / 960.0;
            var keys = Enum.GetNames(typeof(PrintPlatEnums));
            // The index i counts all enum names, including skipped ones, so each skipped member
            // leaves its grid cell empty.
            for (int i = 0; i < keys.Count(); i++)
            {
                var key = keys[i];
                var platEnum = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , key , true);
                // The same three members skipped everywhere get no icon, label or progress bar.
                if (platEnum == PrintPlatEnums.renrinix || platEnum == PrintPlatEnums.万里牛自定义打印 || platEnum == PrintPlatEnums.菜鸟缓存打印)
                {
                    continue;
                }
                var valueAttrMsg = MyDescriptionAttribute.GetAttribute(platEnum);
                //判断是是否需要安装
                var isNeedDownload = IsNeedDownload(platEnum);
                // Each platform gets an icon, a name label, a check mark over the label and a
                // progress bar inside the icon.
                PictureBox print = new PictureBox();
                // Six columns 115 pixels apart from x=122, rows 115 apart from y=33. At scale 1,
                // i=7 is column 1, row 1, at (237, 148).
                print.Location = new System.Drawing.Point((int)((122 + (i % 6) * 115) * scale), (int)((33 + (i / 6) * 115) * scale));
                print.Margin = new System.Windows.Forms.Padding(6);
                // The name prefix "pic_" is what GetPrintPlatEnum and
                // GetPrintPlatPictureBoxControl rely on.
                print.Name = "pic_" + valueAttrMsg.DisplayName;
                print.Size = new System.Drawing.Size((int)(72 * scale), (int)(72 * scale));
                print.BackColor = System.Drawing.Color.White;
                print.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                print.BackColor = System.Drawing.Color.Transparent;
                print.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
                print.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                print.TabIndex = 18;
                print.MouseClick += PictureBox_MouseClick;
                print.MouseHover += PictureBox_MouseHover;
                print.MouseLeave += PictureBox_MouseLeave;
                Label lbPrintName = new Label();
                lbPrintName.Name = "lb_" + valueAttrMsg.DisplayName;
                // Labels sit 79 scaled pixels below the top of their icon, at y=112 for the first
                // row.
                lbPrintName.Location = new System.Drawing.Point((int)((122 + (i % 6) * 115) * scale), (int)((112 + (i / 6) * 115) * scale));
                lbPrintName.Padding = new System.Windows.Forms.Padding(12, 0, 0, 0);
                lbPrintName.Text = valueAttrMsg.DisplayName;
                lbPrintName.ForeColor = textColor;
                lbPrintName.Size = new System.Drawing.Size((int)(70 * scale), (int)(18 * scale));
                lbPrintName.Width = Convert.ToInt32(70 * scale);
                lbPrintName.TextAlign = ContentAlignment.MiddleCenter;
                PictureBox printCheck = new PictureBox();
                // The check mark shares the label's top-left corner, so it appears at the left of
                // the name; InitPrintPlatImage shows it only while the component is connected.
                printCheck.Location = new System.Drawing.Point((int)((122 + (i % 6) * 115) * scale), (int)((112 + (i / 6) * 115) * scale));
                printCheck.Name = "picCheck_" + valueAttrMsg.DisplayName;
                printCheck.Size = new System.Drawing.Size((int)(18 * scale), (int)(18 * scale));
                printCheck.BackColor = System.Drawing.Color.White;
                printCheck.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                printCheck.BackColor = System.Drawing.Color.Transparent;
                printCheck.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
                printCheck.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                printCheck.TabIndex = 18;
                // The check mark image is fixed; only its visibility changes.
                printCheck.Image = Properties.Resources.printcheck;
                printCheck.Hide();
                ProgressBar pb = new ProgressBar();
                pb.BackColor = Color.White;
                pb.Value = 0;
                pb.ForeColor = Color.Transparent;
                // The bar is as wide as the icon and 6 scaled pixels high.
                pb.Size = new System.Drawing.Size((int)(72 * scale) , (int)(6 * scale));
                // Position is relative to the icon, because the bar is added to the icon's own
                // Controls, so it sits across the icon's middle.
                pb.Location = new System.Drawing.Point((int)(0 * scale) , (int)(33 * scale));
                // Named with the enum member name, which ProBarShow, RefreashPro and ProBarHide
                // search for.
                pb.Name = "pb_" + platEnum.ToString();
                pb.BringToFront();
                pb.TabIndex = 99;
                pb.Hide();
                print.Controls.Add(pb);
                // Called before the controls are added; its work is queued with BeginInvoke and
                // runs later on the UI thread.
                this.InitPrintPlatImage(print , printCheck , platEnum , false , isNeedDownload);
                this.pnPrintPlat.Controls.Add(print);
                this.pnPrintPlat.Controls.Add(printCheck);
                this.pnPrintPlat.Controls.Add(lbPrintName);
            }
            // Keeps the icon menu above pnPrintPlat in pnMain's z-order, so it is not drawn under
            // the new icons.
            ucContextMenu1.BringToFront();
        }

        /// <summary>
        /// Restores the normal image when the pointer leaves, except for components not yet
        /// installed, which keep their download image.
        /// </summary>
        private void PictureBox_MouseLeave(object sender, EventArgs e)
        {
            PictureBox pic = sender as PictureBox;
            PrintPlatEnums printPlat = FrmMain.GetPrintPlatEnum(pic);
            // IsNeedDownload reloads the config from the store, so every hover and leave reads it
            // again.
            if (this.IsNeedDownload(printPlat))
            {
                return;
            }
            this.PlatHover(pic , printPlat , false);
        }

        private void PictureBox_MouseHover(object sender, EventArgs e)
        {
            PictureBox pic = sender as PictureBox;
            PrintPlatEnums printPlat = FrmMain.GetPrintPlatEnum(pic);
            if (this.IsNeedDownload(printPlat))
            {
                return;
            }
            this.PlatHover(pic , printPlat , true);
        }

        /// <summary>
        /// 开始下载
        /// </summary>
        /// <param name="pictureBox"></param>
        /// <param name="printPlat"></param>
        private void DownloadImageChange(PictureBox pictureBox , PrintPlatEnums printPlat)
        {
            // Queued with BeginInvoke because DownloadPlatApp calls this from a worker thread.
            this.BeginInvoke(new Action(() =>
            {
                // Switches the icon to its downloading image. Platforms without a case keep their
                // current image.
                switch (printPlat)
                {
                    case PrintPlatEnums.菜鸟:
                        pictureBox.Image = Properties.Resources.cn_h;
                        break;
                    case PrintPlatEnums.京东:
                        pictureBox.Image = Properties.Resources.jd_h;
                        break;
                    case PrintPlatEnums.拼多多:
                        pictureBox.Image = Properties.Resources.pdd_h;
                        break;
                    case PrintPlatEnums.抖音:
                        pictureBox.Image = Properties.Resources.dy_h;
                        break;
                    case PrintPlatEnums.快手:
                        pictureBox.Image = Properties.Resources.ks_h;
                        break;
                    case PrintPlatEnums.唯品会:
                        pictureBox.Image = Properties.Resources.wph_h;
                        break;
                    case PrintPlatEnums.华为:
                        pictureBox.Image = Properties.Resources.huawei2;
                        break;
                    case PrintPlatEnums.美团:
                        pictureBox.Image = Properties.Resources.mt_h;
                        break;
                    case PrintPlatEnums.小红书:
                        pictureBox.Image = Properties.Resources.xhs_h;
                        break;
                    case PrintPlatEnums.爱库存:
                        pictureBox.Image = Properties.Resources.akc_h;
                        break;
                    case PrintPlatEnums.视频号:
                        pictureBox.Image = Properties.Resources.sph_h;
                        break;
                    // Unknown members fall through without change.
                    default:
                        break;
                }
            }));
        }
        /// <summary>
        /// 触发事件状态
        /// </summary>
        /// <param name="pictureBox"></param>
        /// <param name="printPlat"></param>
        /// <param name="isHover">是否触发</param>
        private void PlatHover(PictureBox pictureBox , PrintPlatEnums printPlat , bool isHover)
        {
            // Switches between the hover image and the normal image. Queued with BeginInvoke like
            // the other image updates.
            this.BeginInvoke(new Action(() =>
            {
                switch (printPlat)
                {
                    case PrintPlatEnums.菜鸟:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.cn_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.cn_o;
                        }
                        break;
                    case PrintPlatEnums.京东:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.jd_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.jd_o;
                        }
                        break;
                    case PrintPlatEnums.拼多多:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.pdd_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.pdd_o;
                        }
                        break;
                    case PrintPlatEnums.抖音:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.dy_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.dy_o;
                        }
                        break;
                    case PrintPlatEnums.快手:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.ks_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.ks_o;
                        }
                        break;
                    case PrintPlatEnums.唯品会:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.wph_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.wph_o;
                        }
                        break;
                    // This platform uses differently named resources; its normal image is the same
                    // one InitPrintPlatImage uses.
                    case PrintPlatEnums.华为:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.hw_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.huawei1;
                        }
                        break;
                    case PrintPlatEnums.美团:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.mt_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.mt_o;
                        }
                        break;
                    case PrintPlatEnums.小红书:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.xhs_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.xhs_o;
                        }
                        break;
                    case PrintPlatEnums.爱库存:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.akc_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.akc_o;
                        }
                        break;
                    case PrintPlatEnums.视频号:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.sph_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.sph_o;
                        }
                        break;
                    case PrintPlatEnums.得物:
                        if (isHover)
                        {
                            pictureBox.Image = Properties.Resources.dw_s;
                        }
                        else
                        {
                            pictureBox.Image = Properties.Resources.dw_o;
                        }
                        break;
                    default:
                        break;
                }
            }));
        }


        /// <summary>
        /// 鼠标事件，单机触发右键菜单弹出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PictureBox_MouseClick(object sender , MouseEventArgs e)
        {
            // Both left and right clicks act the same; other buttons are ignored.
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                this.HideMenu();
                var appPicBox = sender as PictureBox;
                // The platform comes from the icon name, so renaming icons would break this
                // lookup.
                PrintPlatEnums platEnums = GetPrintPlatEnum(appPicBox);
                //是否已经下载了组件并且在下载，并且正在下载
                if (IsNeedDownload(platEnums) && dicDownloadStatus[platEnums]==false)    
                {
                    //在启动下载线程前置下载状态，避免连续点击启动两次下载
                    lock (____LOCK____)
                    {
                        // The flag is set before the thread starts, so a second click before the
                        // thread runs sees a download in progress.
                        dicDownloadStatus[platEnums]=true;
                    }
                    // A background thread, so a running download does not keep the process alive
                    // on exit.
                    Thread downloadThread = new Thread(() =>
                    {
                        this.DownloadPlatApp(appPicBox , platEnums);
                    });
                    downloadThread.IsBackground = true;
                    downloadThread.Start();
                    return;
                }
                // Converts the click point to pnMain coordinates by adding the offsets of
                // pnPrintPlat and the icon. With pnPrintPlat at (39,209), an icon at (122,33) and
                // a click at (10,20), the menu opens at (171,262).
                var pt = new Point(this.pnPrintPlat.Left + appPicBox.Left + e.Location.X , this.pnPrintPlat.Top + appPicBox.Top + e.Location.Y);
                ucContextMenu1.BringToFront();
                // The handlers behind ucContextMenu1's events parse this Name back into the enum,
                // so it carries the platform to whichever action is chosen.
                ucContextMenu1.Name =appPicBox.Name.Replace("pic_", "");
                ucContextMenu1.PanelName = appPicBox.Name.Replace("pic_" , "");
                // Set before Show so the menu appears in place rather than at its previous
                // location.
                ucContextMenu1.Location = pt;
                ucContextMenu1.Show();
            }
        }

        /// <summary>
        /// 初始化启动菜单栏
        /// </summary>
        private void InitPrintPlatMenu()
        {
            // Scale is read on the UI thread before the task starts; the task only queues two
            // batches of UI work.
            var width = this.Width;
            var scale = width / 960.0;        //比例
            //获取配置文件干掉 renrinix、万里牛自定义打印、菜鸟缓存打印
            Task.Run(() => 
            {
                var keys = Enum.GetNames(typeof(PrintPlatEnums));
                // Both batches run on the UI thread in the order they were queued: first sizes,
                // then buttons.
                this.BeginInvoke(new Action(() =>
                {
                    // Counts enum names minus the three skipped members.
                    var count = keys.Count(z => z != PrintPlatEnums.renrinix.ToString() && z != PrintPlatEnums.万里牛自定义打印.ToString() && z != PrintPlatEnums.菜鸟缓存打印.ToString());
                    // Height is 36 scaled pixels per row plus 10. With 12 platforms at scale 1
                    // that is 442 pixels.
                    this.pnPrintJoinMenu.Size = new Size(Convert.ToInt32(150 * scale), Convert.ToInt32(36 * scale * count + 10 * scale));
                    this.pnPrintJoinMenu.Refresh();
                    this.pnPrintLogMenu.Size = new Size(Convert.ToInt32(150 * scale), Convert.ToInt32(36 * scale * count + 10 * scale));
                    this.pnPrintLogMenu.Refresh();
                    RoundControl.SetPanelRoundRectRgn(this.pnPrintJoinMenu , 20);
                    RoundControl.SetPanelRoundRectRgn(this.pnPrintLogMenu , 20);
                }));
                // The buttons for both platform sub-menus are built in one pass.
                this.BeginInvoke(new Action(() =>
                {
                    for (int i = 0; i < keys.Count(); i++)
                    {
                        var key = keys[i];
                        // i counts every enum name, so skipped members leave blank 36-pixel rows
                        // in both sub-menus.
                        var platEnum = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , key , true);
                        // Skipped members get no buttons, so JoinStartStripMenuItem_Click and
                        // btnPrintJoinStart_Click never see them.
                        if (platEnum == PrintPlatEnums.renrinix || platEnum == PrintPlatEnums.万里牛自定义打印 || platEnum == PrintPlatEnums.菜鸟缓存打印)
                        {
                            continue;
                        }
                        var valueAttrMsg = MyDescriptionAttribute.GetAttribute(platEnum);
                        #region 控制菜单
                        Button PrintPlatMenu = new Button();
                        PrintPlatMenu.Height = Convert.ToInt32(37 * scale);
                        PrintPlatMenu.Width = Convert.ToInt32(150 * scale);
                        // Named with the numeric enum value, which JoinStartStripMenuItem_Click
                        // searches for.
                        PrintPlatMenu.Name = "btnPrintPlatJoinStart_" + (int)platEnum;
                        // Text is the enum member name; the click handlers parse it back, so it
                        // must stay unchanged.
                        PrintPlatMenu.Text = platEnum.ToString();
                        PrintPlatMenu.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                        PrintPlatMenu.FlatAppearance.BorderSize = 0;
                        PrintPlatMenu.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                        PrintPlatMenu.Font = new System.Drawing.Font("微软雅黑" , 9F , System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point , ((byte)(134)));
                        PrintPlatMenu.ForeColor = textColor;
                        // Buttons are 37 pixels tall but 36 apart, so neighbours overlap by one
                        // scaled pixel; the 5-pixel offset matches the extra 10 in the panel
                        // height.
                        PrintPlatMenu.Location = new System.Drawing.Point(0 , Convert.ToInt32(i * 36 * scale + 5 * scale));
                        PrintPlatMenu.Padding = new System.Windows.Forms.Padding(40 , 0 , 0 , 0);
                        PrintPlatMenu.TextAlign = ContentAlignment.MiddleLeft;
                        PrintPlatMenu.ForeColor = textColor;
                        PrintPlatMenu.TabIndex = 1;
                        PrintPlatMenu.UseVisualStyleBackColor = true;
                        // The whole button toggles the start-up choice; the check box inside it
                        // only shows the state.
                        PrintPlatMenu.Click += new System.EventHandler(this.BtnPrintJoinStartMenu_Click);
                        var select = false;
                        // Exact match on the split parts, so "1" does not match a stored "11".
                        if (EltaRia.Properties.Settings.Default.PowerOnPrintApps.Split(',').Contains(((int)platEnum).ToString()))
                        {
                            select = true;
                        }
                        var print = new UCCheckBox();
                        print.Checked = select;
                        // Named with the numeric value, which BtnPrintJoinStartMenu_Click searches
                        // for.
                        print.Name = "chkPrintConfig_" + (int)platEnum;
                        print.Text = "";
                        print.Size = new Size(Convert.ToInt32(20 * scale) , Convert.ToInt32(20 * scale));
                        print.Margin = new Padding(1 , 1 , 1 , 1);
                        print.Location = new System.Drawing.Point(Convert.ToInt32(10 * scale) , Convert.ToInt32(10 * scale));
                        // Disabled so clicks reach the button and its handler, not the box.
                        print.Enabled = false;
                        PrintPlatMenu.Controls.Add(print);
                        this.pnPrintJoinMenu.Controls.Add(PrintPlatMenu);
                        #endregion
                        // The log sub-menu gets one button per platform at the same positions.
                        Button PrintPlatLogMenu = new Button();
                        PrintPlatLogMenu.Height = Convert.ToInt32(37 * scale);
                        PrintPlatLogMenu.Width = Convert.ToInt32(150 * scale);
                        // Shares the "btnPrintConfig_" prefix with the printer buttons, but those
                        // live in pnPrintConfigMenu, so Find inside each panel does not mix them
                        // up.
                        PrintPlatLogMenu.Name = "btnPrintConfig_" + (int)platEnum;
                        PrintPlatLogMenu.Text = platEnum.ToString();
                        PrintPlatLogMenu.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                        PrintPlatLogMenu.FlatAppearance.BorderSize = 0;
                        PrintPlatLogMenu.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                        PrintPlatLogMenu.Font = new System.Drawing.Font("微软雅黑" , 9F , System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point , ((byte)(134)));
                        PrintPlatLogMenu.Location = new System.Drawing.Point(0 , Convert.ToInt32(i * 36 * scale + 5 * scale));
                        PrintPlatLogMenu.Padding = new System.Windows.Forms.Padding(20 , 0 , 0 , 0);
                        PrintPlatLogMenu.TextAlign = ContentAlignment.MiddleLeft;
                        PrintPlatLogMenu.ForeColor = textColor;
                        PrintPlatLogMenu.TabIndex = 1;
                        PrintPlatLogMenu.ForeColor = textColor;
                        PrintPlatLogMenu.UseVisualStyleBackColor = true;
                        PrintPlatLogMenu.Click += new System.EventHandler(this.BtnPrintLogMenu_Click);
                        this.pnPrintLogMenu.Controls.Add(PrintPlatLogMenu);
                    }
                }));
            });
        }
        /// <summary>
        /// 颜色函数
        /// </summary>
        /// <param name="itemOpacity">透明度</param>
        /// <param name="strHxColor"></param>
        /// <returns></returns>
        public static Color HexToColor(int itemOpacity, string strHxColor)
        {
            // Parses "#RRGGBB" into a Color with the given opacity percent. Any failure returns
            // opaque black.
            try
            {
                // Maps a 0–100 percent to 0–254 with integer division. For example, 100 gives 254
                // and 50 gives 127. Values above about 100 exceed 255 and make FromArgb throw,
                // which lands in the catch.
                itemOpacity = (itemOpacity * 254) / 100;
                // Empty input gives black with the requested opacity.
                if (string.IsNullOrEmpty(strHxColor) || strHxColor.Length == 0)
                {
                    return Color.FromArgb(itemOpacity , 0 , 0 , 0);
                }
                else
                {
                    // Characters 1–2, 3–4 and 5–6 are the red, green and blue hex pairs, so the
                    // leading '#' is required. A shorter string throws and falls into the catch.
                    return Color.FromArgb(
                    itemOpacity ,
                        int.Parse(strHxColor.Substring(1 , 2) , System.Globalization.NumberStyles.AllowHexSpecifier) ,
                        int.Parse(strHxColor.Substring(3 , 2) , System.Globalization.NumberStyles.AllowHexSpecifier) ,
                        int.Parse(strHxColor.Substring(5 , 2) , System.Globalization.NumberStyles.AllowHexSpecifier)
                    );
                }
            }
            catch
            {
                // The three-argument overload is fully opaque, so failures give solid black, not
                // the requested opacity.
                return Color.FromArgb(0 , 0 , 0);
            }
        }
        /// <summary>
        /// 开机启动菜单 按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPrintJoinStartMenu_Click(object sender , EventArgs e)
        {
            // Accepts clicks from the button or from its check box, and works out the owning
            // button either way.
            Button btn = null;
            var name = string.Empty;
            // When the box is the sender, its Parent is the button that holds it.
            if (sender is UCCheckBox)
            {
                btn = ((UCCheckBox)sender).Parent as Button;
            }
            else
            {
                btn = sender as Button;
            }
            name = btn.Text.Trim();
            var plat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , name , true);
            // Finds the button's own check box by the numeric-value name set in InitPrintPlatMenu
            // and flips it.
            var chkmember = btn.Controls.Find("chkPrintConfig_" + (int)plat , true);
            if (chkmember != null && chkmember.Length > 0)
            {
                if ((chkmember[0] as UCCheckBox) is UCCheckBox)
                {
                    (chkmember[0] as UCCheckBox).Checked = !(chkmember[0] as UCCheckBox).Checked;
                }
            }

            // Rebuilds the setting from all ticked boxes, as JoinStartStripMenuItem_Click does, so
            // both paths store the same format.
            var starts = new List<string>();
            foreach (var item in this.pnPrintJoinMenu.Controls)
            {
                if (item is Button)
                {
                    var platStr = (item as Button).Text;
                    UCCheckBox print = (item as Button).Controls[0] as UCCheckBox;
                    if (print.Checked)
                    {
                        PrintPlatEnums checkedPlat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , platStr , true);
                        if (checkedPlat == PrintPlatEnums.renrinix || checkedPlat == PrintPlatEnums.万里牛自定义打印 || checkedPlat == PrintPlatEnums.菜鸟缓存打印)
                        {
                            continue;
                        }
                        starts.Add(((int)checkedPlat).ToString());
                    }
                }
            }
            // For example, ticked members 2 and 5 give "2,5". The setting is saved at once,
            // without any confirmation.
            var startApps = string.Join(",", starts);
            EltaRia.Properties.Settings.Default.PowerOnPrintApps = startApps;
            EltaRia.Properties.Settings.Default.Save();
        }
        /// <summary>
        /// 打印组件次级菜单 按钮事件的单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPrintLogMenu_Click(object sender , EventArgs e)
        {
            // The button Text is the enum name set in InitPrintPlatMenu.
            var name = (sender as Button).Text.Trim();
            var plat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , name , true);
            this.OpenPrintLog(plat);
        }

        /// <summary>
        /// 根据打印协议状态初始化图片
        /// </summary>
        private void InitPrintPlatImage(PictureBox pictureBox, PictureBox picCheck, PrintPlatEnums printPlat, bool isStart, bool isNeedDownload = false)
        {
            // Queued with BeginInvoke because callers run on worker threads; the work happens
            // later on the UI thread.
            this.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The check mark shows only for an installed component that is connected.
                    if (isNeedDownload)
                    {
                        picCheck.Hide();
                    }
                    else
                    {
                        if (isStart)
                        { 
                            picCheck.Show(); 
                        }
                        else
                        {
                            picCheck.Hide();
                        }
                    }
                    // A missing component gets its download image; an installed one gets the
                    // normal image whether or not it is started, because the started state shows
                    // only through the check mark.
                    switch (printPlat)
                    {
                        case PrintPlatEnums.菜鸟:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.cn_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.cn_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.cn_o;
                                }
                            }
                            // Tag keeps the last state drawn, which TestPrintConnectionCallBack
                            // compares against to detect changes.
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.京东:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.jd_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.jd_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.jd_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.拼多多:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.pdd_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.pdd_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.pdd_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.抖音:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.dy_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.dy_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.dy_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.快手:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.ks_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.ks_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.ks_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.唯品会:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.wph_d;
                            }
                            else
                            {
                                if(isStart)
                                {
                                    pictureBox.Image = Properties.Resources.wph_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.wph_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.华为:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.huawei3;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.huawei1;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.huawei1;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.美团:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.mt_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.mt_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.mt_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.小红书:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.xhs_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.xhs_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.xhs_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.爱库存:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.akc_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.akc_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.akc_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.视频号:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.sph_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.sph_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.sph_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        case PrintPlatEnums.得物:
                            if (isNeedDownload)
                            {
                                pictureBox.Image = Properties.Resources.dw_d;
                            }
                            else
                            {
                                if (isStart)
                                {
                                    pictureBox.Image = Properties.Resources.dw_o;
                                }
                                else
                                {
                                    pictureBox.Image = Properties.Resources.dw_o;
                                }
                            }
                            pictureBox.Tag = isStart;
                            break;
                        // An unlisted member leaves the image and Tag unchanged.
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.Error , ex.ToString());
                }
            }));
        }

        
       

        /// <summary>
        /// Called by the connection tester plug-in for each platform it checks. It redraws and logs
        /// only when the state differs from what the icon last showed.
        /// </summary>
        private void TestPrintConnectionCallBack(PrintPlatEnums platEnums, bool isStart)
        {
            // Platforms without an icon, such as the three skipped members, are ignored.
            PictureBox pictureBox = GetPrintPlatPictureBoxControl(platEnums);
            if (pictureBox == null)
            {
                return;
            }
            // Tag is set by InitPrintPlatImage, which InitPrintPlat queues for every icon; the
            // cast expects that to have happened.
            if ((bool)pictureBox.Tag != isStart)
            {
                PictureBox pictureCheck = GetPrintPlatPictureCheckBoxControl(platEnums);
                InitPrintPlatImage(pictureBox , pictureCheck , platEnums , isStart);
                AddPrintStartLog(platEnums , isStart);
            }
        }

        /// <summary>
        /// 判断是否安装了指定的打印组件
        /// </summary>
        /// <param name="platEnum"></param>
        private bool IsNeedDownload(PrintPlatEnums platEnum)
        {
            // Reloads the config on every call. Hover, leave, click and menu handlers all use
            // this.
            PrintConfigList = MemoryPrintConfig.LoadPrintConfig();
            //修改成打印组件名称
            var printMsg = MyDescriptionAttribute.GetAttribute(platEnum);
            // No attribute means false, so the icon is treated as installed and no download
            // starts.
            if (printMsg == null)
            {
                return false;
            }
            // No config entry also means false; LoadPrintConfig adds entries at start-up so this
            // case is rare.
            var usePrintConfig = PrintConfigList.FirstOrDefault(z => z.PrintPlat == platEnum);
            if (usePrintConfig == null)
            {
                return false;
            }
            // For example, a FolderPath of "X:\Tool\" and ExeName "a.exe" give "X:\Tool\a.exe";
            // trimming first avoids a double backslash.
            var exePath = usePrintConfig.FolderPath.TrimEnd('\\') + "\\"+printMsg.ExeName;
            //判断是否需要下载
            return !System.IO.File.Exists(Path.Combine(new String[] { exePath }));
        }

        /// <summary>
        /// The label and its arrow icon both use this handler.
        /// </summary>
        private void lbMenu_Click(object sender , EventArgs e)
        {
            HideMenu();
            this.pnMenu.BringToFront();
            this.pnMenu.Show();
        }
        /// <summary>
        /// Starts a background download if the component is missing and none is already running;
        /// otherwise does nothing.
        /// </summary>
        private void PictureBox_DoubleClick(object sender , EventArgs e)
        {
            var appPicBox = sender as PictureBox;
            PrintPlatEnums platEnums = GetPrintPlatEnum(appPicBox);
            // Unlike PictureBox_MouseClick, the download flag is not set before the thread starts;
            // DownloadPlatApp sets it itself.
            if (this.IsNeedDownload(platEnums))
            {
                if (dicDownloadStatus[platEnums] == false)
                {
                    Thread thread = new Thread(() =>
                     {
                         this.DownloadPlatApp(appPicBox , platEnums);
                     });
                    thread.IsBackground = true;
                    thread.Start();
                }
                return;
            }
            
        }

        private void lbDevices_Click(object sender , EventArgs e)
        {
            HideMenu();
            this.pnDevices.BringToFront();
            this.pnDevices.Show();
        }

        private void lbMore_Click(object sender , EventArgs e)
        {
            HideMenu();
            this.pnMore.BringToFront();
            this.pnMore.Show();
        }

        private void pnMain_Click(object sender , EventArgs e)
        {
            HideMenu();
        }
        /// <summary>
        /// True between mouse down and mouse up on pnMain while the window is being dragged.
        /// </summary>
        private bool mouseFlag = false;
        /// <summary>
        /// Where the press happened inside pnMain; kept so the window does not jump under the
        /// cursor.
        /// </summary>
        private Point point;
        /// <summary>
        /// Moves the window with the pointer while the button is held.
        /// </summary>
        private void pnMain_MouseMove(object sender , MouseEventArgs e)
        {
            if (mouseFlag)
            {
                var mouseSet = Control.MousePosition;
                // Screen position minus the press offset. Pressed at (100,50) with the cursor at
                // screen (600,400), the window moves to (500,350).
                mouseSet.Offset(-point.X , -point.Y);
                Location = mouseSet;
            }
        }

        private void pnMain_MouseUp(object sender , MouseEventArgs e)
        {
            mouseFlag = false;
        }

        /// <summary>
        /// Starts a drag from anywhere on pnMain's background.
        /// </summary>
        private void pnMain_MouseDown(object sender , MouseEventArgs e)
        {
            mouseFlag = true;
            // e.Location is relative to pnMain, which sits at the form's origin.
            point = e.Location;
        }


        /// <summary>
        /// Closes the printer sub-menus, rebuilds both printer lists and confirms with a message
        /// box.
        /// </summary>
        private void btnPrintRefresh_Click(object sender , EventArgs e)
        {
            this.pnPrintLogMenu.Hide();
            this.pnPrintJoinMenu.Hide();
            this.pnPrintConfigMenu.Hide();
            this.pnPrintPropertyMenu.Hide();
            this.pnDevices.Hide();
            // InitPrinterList clears the panels synchronously, but the new buttons arrive later
            // through BeginInvoke, after the message box is shown.
            this.InitPrinterList();
            MessageBox.Show("打印机列表已刷新" , "温馨提示");
        }

        /// <summary>
        /// Rebuilds the printer-config and preference sub-menus from the installed printers.
        /// </summary>
        private void InitPrinterList()
        {
            // Old buttons are removed first. With no printers the panels stay empty and keep their
            // previous size.
            this.pnPrintConfigMenu.Controls.Clear();
            this.pnPrintPropertyMenu.Controls.Clear();
            var printList = PrinterHelper.GetPrintList();
            // Only builds controls when at least one printer exists.
            if (printList.Count > 0)
            {
                this.InitPrinterControls(printList);
            }
        }

        /// <summary>
        /// Both printer sub-menus get one button per printer, queued on the UI thread in two
        /// batches: sizes, then buttons.
        /// </summary>
        private void InitPrinterControls(List<string> printList)
        {
            var width = this.Width;
            var scale = width / 960.0;        //比例
            // The task only posts work back with BeginInvoke; all control changes happen on the UI
            // thread.
            Task.Run(() => {
                this.BeginInvoke(new Action(() =>
                {
                // Height is 36 scaled pixels per printer plus 10. Three printers at scale 1 give
                // 118; the panels are 200 scaled pixels wide.
                this.pnPrintConfigMenu.Height = Convert.ToInt32(36 * scale * printList.Count + 10 * scale);
                this.pnPrintConfigMenu.Width = Convert.ToInt32(200 * scale);
                this.pnPrintPropertyMenu.Height = Convert.ToInt32(36 * scale * printList.Count + 10 * scale);
                this.pnPrintPropertyMenu.Width = Convert.ToInt32(200 * scale);
                    RoundControl.SetPanelRoundRectRgn(this.pnPrintConfigMenu , 20);
                    RoundControl.SetPanelRoundRectRgn(this.pnPrintPropertyMenu , 20);
                }));
                this.BeginInvoke(new Action(() =>
                {
                    // Buttons are named by list index, so a refresh that changes the printer order
                    // changes their names too.
                    for (int i = 0; i < printList.Count; i++)
                    {
                        #region 首选项菜单
                        Button PrintProperty = new Button();
                        PrintProperty.Height = Convert.ToInt32(37 * scale);
                        PrintProperty.Width = Convert.ToInt32(200 * scale);
                        // Property buttons open the preference dialog for the printer named in the
                        // button text.
                        PrintProperty.Name = "btnPrintProperty_" + i;
                        PrintProperty.Text = printList[i];
                        PrintProperty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        PrintProperty.FlatAppearance.BorderSize = 0;
                        PrintProperty.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                        PrintProperty.Font = new System.Drawing.Font("微软雅黑" , 9F , System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point , ((byte)(134)));
                        // Buttons are 37 pixels tall, spaced 35 apart from y=5, so neighbours
                        // overlap by two scaled pixels. Three printers sit at 5, 40 and 75.
                        PrintProperty.Location = new System.Drawing.Point(0 , Convert.ToInt32(i * 35 * scale + 5 * scale));
                        PrintProperty.Padding = new System.Windows.Forms.Padding(20 , 0 , 0 , 0);
                        PrintProperty.TextAlign = ContentAlignment.MiddleLeft;
                        PrintProperty.TabIndex = 1;
                        PrintProperty.UseVisualStyleBackColor = true;
                        PrintProperty.Click += new System.EventHandler(this.BtnPrintPropertyMenu_Click);
                        this.pnPrintPropertyMenu.Controls.Add(PrintProperty);
                        #endregion

                        Button PrintConfig = new Button();
                        PrintConfig.Height = Convert.ToInt32(37 * scale);
                        PrintConfig.Width = Convert.ToInt32(200 * scale);
                        PrintConfig.Name = "btnPrintConfig_" + i;
                        PrintConfig.Text = printList[i];
                        PrintConfig.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        PrintConfig.FlatAppearance.BorderSize = 0;
                        PrintConfig.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                        PrintConfig.Font = new System.Drawing.Font("微软雅黑" , 9F , System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point , ((byte)(134)));
                        PrintConfig.Location = new System.Drawing.Point(0 , Convert.ToInt32(i * 35 * scale + 5 * scale));
                        PrintConfig.Padding = new System.Windows.Forms.Padding(20 , 0 , 0 , 0);
                        PrintConfig.TextAlign = ContentAlignment.MiddleLeft;
                        PrintConfig.TabIndex = 1;
                        PrintConfig.UseVisualStyleBackColor = true;
                        // Config buttons open the printer through PrinterHelper.
                        PrintConfig.Click += new System.EventHandler(this.BtnPrintConfigMenu_Click);
                        this.pnPrintConfigMenu.Controls.Add(PrintConfig);
                    }
                }));
                
            });
        }

        /// <summary>
        /// Opens the chosen printer by its name, taken from the button text, with this form's
        /// handle passed as the owner.
        /// </summary>
        private void BtnPrintConfigMenu_Click(object sender , EventArgs e)
        {
            Button btn = sender as Button;
            var desktopHandle = GetDesktopWindow();
            // The desktop handle fetched above is not passed; this form's Handle is.
            PrinterHelper.OpenPrinter(btn.Text , this.Handle);
        }

        /// <summary>
        /// Shows the preference dialog modally; the main window waits until it closes.
        /// </summary>
        private void BtnPrintPropertyMenu_Click(object sender , EventArgs e)
        {
            // The printer name comes from the button text set in InitPrinterControls.
            Form form = new FrmPrintSetting((sender as Button).Text);
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowDialog();
        }

        /// <summary>
        /// Each of these four handlers hides the sibling sub-menus and shows one; BringToFront
        /// matters because the sub-menus overlap at the same x position.
        /// </summary>
        private void btnPrinterProperty_Click(object sender , EventArgs e)
        {
            this.pnPrintLogMenu.Hide();
            this.pnPrintJoinMenu.Hide();
            this.pnPrintConfigMenu.Hide();
            // pnDevices stays open so the user can switch to another sub-menu.
            this.pnPrintPropertyMenu.BringToFront();
            this.pnPrintPropertyMenu.Show();
        }

        private void btnPrintLog_Click(object sender , EventArgs e)
        {
            this.pnPrintPropertyMenu.Hide();
            this.pnPrintJoinMenu.Hide();
            this.pnPrintConfigMenu.Hide();
            this.pnPrintLogMenu.BringToFront();
            this.pnPrintLogMenu.Show();
        }

        private void btnPrinterConfig_Click(object sender , EventArgs e)
        {
            this.pnPrintPropertyMenu.Hide();
            this.pnPrintJoinMenu.Hide();
            this.pnPrintLogMenu.Hide();
            this.pnPrintConfigMenu.BringToFront();
            this.pnPrintConfigMenu.Show();
        }

        private void btnPrintJoinStart_Click(object sender , EventArgs e)
        {
            this.pnPrintPropertyMenu.Hide();
            this.pnPrintConfigMenu.Hide();
            this.pnPrintLogMenu.Hide();
            this.pnPrintJoinMenu.BringToFront();
            this.pnPrintJoinMenu.Show();

            //初始化配置菜单栏
            var records = EltaRia.Properties.Settings.Default.PowerOnPrintApps?.Split(',')?.ToList();
            // Refreshes every check box from the saved setting whenever the panel opens, so boxes
            // match the stored list even after another path changed it.
            foreach (var item in this.pnPrintJoinMenu.Controls)
            {
                if (item is Button)
                {
                    var platStr = (item as Button).Text;
                    var plat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , platStr , true);
                    var print = (item as Button).Controls[0] as UCCheckBox;
                    // records is null only when the setting itself is null; then every box is
                    // cleared.
                    if (records!=null)
                    {
                        if (records.Contains(((int)plat).ToString()))
                        {
                            print.Checked = true;
                        }
                        else
                        {
                            print.Checked = false;
                        }
                    }
                    else
                    {
                        print.Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Compares the installed version with the remote XML and, after confirmation, stops all
        /// components and opens the upgrade dialog. Any error, including a failed download or an
        /// unparsable version, is shown in a message box.
        /// </summary>
        private void btnCheckSoft_Click(object sender , EventArgs e)
        {
            try
            {
                this.HideMenu();
                // Runs on the UI thread, so the window does not respond until the fetch returns,
                // with 60000 passed as the wait.
                var xmlResult = XmlUtils.AutoDeXML<SoftUpgradeClient>(HttpUtils.GetData(FrmMain.ossSoftVersionUrl , 60000 , null , System.Text.Encoding.UTF8));
                // Version comparison is numeric per part. For example, "2.0.1" is lower than
                // "2.1", so the user is offered the update; equal or newer shows the up-to-date
                // message.
                if (Version.Parse(EltaRia.Properties.Settings.Default.Version) >= Version.Parse(xmlResult.Version))
                {
                    MessageBox.Show("已经是最新版本" + EltaRia.Properties.Settings.Default.Version , "温馨提示" , MessageBoxButtons.OK);
                }
                else
                {
                    // Only an OK answer goes on; Cancel leaves everything running.
                    if (MessageBox.Show("当前版本：" + EltaRia.Properties.Settings.Default.Version + "，最新版本：" + xmlResult.Version + "，是否确认更新" , "温馨提示" , MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        // Stops the components the same way as the shutdown branch of
                        // FrmMain_FormClosing, with the same skip list and error wrapping.
                        ServiceUtils.DoTryCatch("程序关闭" , () =>
                        {
                            foreach (var print in Enum.GetNames(typeof(PrintPlatEnums)))
                            {
                                var plat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , print , true);
                                if (plat == PrintPlatEnums.renrinix || plat == PrintPlatEnums.万里牛自定义打印 || plat == PrintPlatEnums.菜鸟缓存打印)
                                {
                                    continue;
                                }
                                ExitPrintApp(plat);
                            }
                            // The task manager is stopped here; the HTTP server is left running.
                            this.taskManager.Stop();
                        } , null);

                        // The package location and new version both come from the same XML read
                        // above.
                        var downloadUrl = xmlResult.FilePath;
                        this.FrmUpgrade = new FrmUpgrade(downloadUrl , xmlResult.Version);
                        this.FrmUpgrade.StartPosition = FormStartPosition.CenterScreen;
                        this.FrmUpgrade.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString() , "温馨提示");
            }
        }

        /// <summary>
        /// 开机启动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnJoinStartAppOn_Click(object sender , EventArgs e)
        {
            // Toggles the program's own start-up entry and switches the button caption to match.
            this.HideMenu();
            var btn = sender as Button;
            // The caption alone decides the direction. It flips even if RunWhenStart fails; the
            // failure is only in the file log.
            if (btn.Text == "加入开机启动")
            {
                this.RunWhenStart(true);
                btn.Text = "取消开机启动";
            }
            else
            {
                this.RunWhenStart(false);
                btn.Text = "加入开机启动";
            }
        }

        /// <summary>
        /// 开机启动
        /// </summary>
        /// <param name="Started"></param>
        /// <returns></returns>
        private bool RunWhenStart(bool started)
        {
            bool success = false;
            //定义运行程序名(此名会写入注册表)
            string applicationname = Application.ProductName;
            // Both branches write the machine-wide WOW6432Node Run key, so they need write access
            // to HKLM; without it the error is logged and false is returned.
            if (started == true)
            {
                // The value name is Application.ProductName and the data is the full path of the
                // running executable.
                string path = Application.ExecutablePath;  //获取程序文件
                RegistryKey rk = Registry.LocalMachine;
                try
                {
                    // CreateSubKey opens the key, or creates it if missing, with write access.
                    RegistryKey rk2 = rk.CreateSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run");
                    string temp = (string)rk2.GetValue(applicationname);
                    // Writes only when the value is missing or points to another path, so repeated
                    // clicks do not rewrite it.
                    if (temp == null || !path.Equals(temp))
                    {
                        rk2.SetValue(applicationname , path);
                    }
                    rk2.Close();
                    rk.Close();
                    success = true;
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog(LogLevel.Error , e.ToString());
                }
            }
            else
            {
                string path = Application.ExecutablePath;  //获取程序文件
                RegistryKey rk = Registry.LocalMachine;
                try
                {
                    RegistryKey rk2 = rk.CreateSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run");
                    string temp = (string)rk2.GetValue(applicationname);
                    // The false argument means a value that does not exist is not treated as an
                    // error.
                    rk2.DeleteValue(applicationname , false);
                    rk2.Close();
                    rk.Close();
                    success = true;
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog(LogLevel.Error , e.ToString());
                }
            }
            // True only when the registry work finished without an exception.
            return success;
        }

        /// <summary>
        /// 判断是否开机启动
        /// </summary>
        /// <returns></returns>
        private bool IsRunStart()
        {
            // True only when the Run value exists and equals the current executable path exactly;
            // any error returns false.
            bool temp = false;
            try
            {
                string applicationname = Application.ProductName;
                string path = Application.ExecutablePath;  //获取程序文件
                                                           //判断注册表是否启动
                RegistryKey rk = Registry.LocalMachine;
                // Opened with CreateSubKey, so merely checking can create the key when it is
                // missing.
                RegistryKey rk2 = rk.CreateSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run");
                string rvalue = (string)rk2.GetValue(applicationname);
                if (rvalue != null)
                {
                    // Case-sensitive comparison, so the same path with different letter case
                    // counts as not registered.
                    if (path.Equals(rvalue))
                    {
                        temp = true;
                    }
                }
                rk2.Close();
                rk.Close();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error , ex.ToString());
                return false;
            }
            return temp;
        }

        /// <summary>
        /// 关于我们
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAboutUs_Click(object sender , EventArgs e)
        {
            // Opens the company page through the shell's default handler.
            this.HideMenu();
            string url = "https://www.print-assistant.example/company/introduction/index.html";
            try
            {
                // Any launch failure, such as no registered handler, is swallowed.
                Process.Start(url ?? "");
            }
            catch
            {

            }
        }

        /// <summary>
        /// 查看日志
        /// </summary>
        private void btnLog_Click(object sender , EventArgs e)
        {
            // Opens this program's own "log" folder under the base directory in Explorer.
            this.HideMenu();
            // Plain concatenation works because BaseDirectory normally ends with a separator.
            string filePath = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory + "log" });
            Process.Start("explorer.exe" , filePath);
        }

        /// <summary>
        /// 显示主菜单
        /// </summary>
        private void ShowMainForm()
        {
            // Brings the window back from the tray, centred in the working area of its current
            // screen.
            this.StartPosition = FormStartPosition.CenterScreen;
            this.WindowState = FormWindowState.Normal;

            // Working area excludes the taskbar. A 1920×1040 area and a 960×690 window give (480,
            // 175).
            int x = (Screen.GetWorkingArea(this).Width - this.Width) / 2;//工作区域宽度
            int y = (Screen.GetWorkingArea(this).Height - this.Height) / 2;//工作区域高度
            // Activate runs before the window is moved and shown.
            this.Activate();
            this.Location = new System.Drawing.Point(x , y);
            this.Show();
            this.Refresh();
            this.Invalidate();
        }

        /// <summary>
        /// 获取任务栏右键菜单显示显示主界面
        /// </summary>
        private void ShowMainToolStripMenuItem_Click(object sender , EventArgs e)
        {
            // Tray menu item to show the window; the tray double-click does the same.
            this.ShowMainForm();
        }

        /// <summary>
        /// 重启
        /// </summary>
        private void RestartStripMenuItem_Click(object sender , EventArgs e)
        {
            //关闭窗口
            this.Close();
            // Close first goes through FrmMain_FormClosing as a user close, stopping components
            // and servers; ExitThread then ends this thread's message loop.
            Application.ExitThread(); //关闭本线程
            // Runs after the message loop has been told to end, so the new instance starts only
            // after the old window is gone.
            Restart();
        }
        /// <summary>
        /// Waits two seconds on the calling thread, then starts the same executable from a new
        /// thread.
        /// </summary>
        private void Restart()
        {
            // A new Thread is a foreground thread by default, so the process stays alive until the
            // new instance has been launched.
            Thread runThread = new Thread(new ParameterizedThreadStart(run));
            object returnInfor = Application.ExecutablePath; //把exe文件路径给轻量级线程
            // The pause gives the closing instance time to release its resources before the new
            // one starts.
            System.Threading.Thread.Sleep(2000);
            // The executable path is passed as the thread argument.
            runThread.Start(returnInfor); //启动轻量级线程
        }
        //开启一个轻量级线程来启动进程
        void run(object obj)
        {
            // Starts the executable with default settings and without waiting for it.
            Process p = new Process();
            p.StartInfo.FileName = obj.ToString();
            p.Start();
        }

        /// <summary>
        /// 打印配置检索
        /// </summary>
        private void btnSearchPlatConfig_Click(object sender , EventArgs e)
        {
            // Repairs the platform config: adds missing entries and re-detects folders whose
            // executable is gone, then always saves and reports completion.
            this.HideMenu();
            // Starts from the stored list, not from the cached field.
            PrintConfigList = MemoryPrintConfig.LoadPrintConfig();
            //检查配置组件配置是否与枚举类型匹配
            foreach (var name in Enum.GetNames(typeof(PrintPlatEnums)))
            {
                var plat = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums) , name , true);
                if (plat == PrintPlatEnums.renrinix || plat == PrintPlatEnums.万里牛自定义打印 || plat == PrintPlatEnums.菜鸟缓存打印)
                {
                    continue;
                }
                // FindIndex gives -1 for a platform with no entry yet.
                var platIndex = PrintConfigList.FindIndex(z => z.PrintPlat == plat);
                var attribute = MyDescriptionAttribute.GetAttribute(plat);
                // Unlike LoadPrintConfig, an existing entry is also rebuilt when FolderPath plus
                // ExeName does not exist on disk. The || short-circuits, so the index is never -1
                // when it is used.
                if (platIndex < 0 || !System.IO.File.Exists(PrintConfigList[platIndex].FolderPath.TrimEnd('\\') + "\\" + attribute.ExeName))
                {//补充配置
                    // The default folder is base directory plus FilePath, replaced by a detected
                    // folder when GetProcessFolderPath finds one.
                    var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + attribute.FilePath);
                    //工作中无人配置包，获取存在的文件路径
                    var tempFilePath = GetProcessFolderPath(attribute.AppProcessesNames.Split('|')[0] , attribute.ExeName , attribute.RunKey);
                    if (!string.IsNullOrEmpty(tempFilePath))
                    {
                        filePath = tempFilePath;
                    }
                    // New platforms get a new entry; existing ones only have their folder
                    // replaced.
                    if (platIndex < 0)
                    {
                        PrintConfigList.Add(new PrintConfig() { PrintPlat = plat , FolderPath = filePath });
                    }
                    else
                    {
                        PrintConfigList[platIndex].FolderPath = filePath;
                    }
                }
            }
            // Saved even when nothing changed.
            MemoryPrintConfig.SavePrintConfig(PrintConfigList);
            MessageBox.Show("检索完成" , "温馨提示");
        }

        /// <summary>
        /// 重启
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRestart_Click(object sender , EventArgs e)
        {
            // Only the start menu is hidden, because the window closes right after.
            this.pnMenu.Hide();
            //关闭窗口
            this.Close();
            Application.ExitThread(); //关闭本线程
            // Same sequence as RestartStripMenuItem_Click: close with cleanup, end the message
            // loop, relaunch.
            Restart();
        }
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExits_Click(object sender , EventArgs e)
        {
            // A user close, so FrmMain_FormClosing stops all components and servers before the
            // process exits.
            this.Close();
        }

        /// <summary>
        /// A click on the background closes any open popup.
        /// </summary>
        private void pnPrintPlat_Click(object sender , EventArgs e)
        {
            HideMenu();
        }

        /// <summary>
        /// A click on the log area closes any open popup as well.
        /// </summary>
        private void panel2_Click(object sender , EventArgs e)
        {
            HideMenu();
        }
        /// <summary>
        /// 通知栏右键 退出菜单按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void picClose_Click(object sender , EventArgs e)
        {
            // The close image only hides the window to the tray; components and servers keep
            // running.
            HideMenu();
            this.Hide();
        }

        /// <summary>
        /// Double-clicking the tray icon brings the window back.
        /// </summary>
        private void Icon_MouseDoubleClick(object sender , MouseEventArgs e)
        {
            this.ShowMainForm();
        }

        private void 退出ToolStripMenuItem_Click(object sender , EventArgs e)
        {
            // The tray exit item triggers the full shutdown branch of FrmMain_FormClosing.
            this.Close();
        }

        private void lbLog_Click(object sender , EventArgs e)
        {
            HideMenu();
        }

        /// <summary>
        /// Opens the system settings dialog modally and centred.
        /// </summary>
        private void btnSysConfig_Click(object sender , EventArgs e)
        {
            this.HideMenu();
            // No result is read back from the dialog.
            Form form = new FrmSystemConfig();
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowDialog();
        }

        /// <summary>
        /// Each heading's label and its arrow icon share ChangeMenuColor, so hovering either one
        /// highlights both.
        /// </summary>
        private void lbMore_MouseHover(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbMore , this.pBMore , true);
        }

        private void lbMore_MouseLeave(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbMore , this.pBMore , false);
        }

        private void pBMore_MouseHover(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbMore , this.pBMore , true);
        }

        private void pBMore_MouseLeave(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbMore , this.pBMore , false);
        }

        private void lbDevices_MouseHover(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbDevices , this.pBDevices , true);
        }

        private void lbDevices_MouseLeave(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbDevices , this.pBDevices , false);
        }

        private void pBDevices_MouseHover(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbDevices , this.pBDevices , true);
        }

        private void pBDevices_MouseLeave(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbDevices , this.pBDevices , false);
        }

        private void lbMenu_MouseHover(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbMenu , this.pBMenu , true);
        }

        private void lbMenu_MouseLeave(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbMenu , this.pBMenu , false);
        }

        private void pBMenu_MouseHover(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbMenu , this.pBMenu , true);
        }

        private void pBMenu_MouseLeave(object sender , EventArgs e)
        {
            this.ChangeMenuColor(this.lbMenu , this.pBMenu , false);
        }

        /// <summary>
        /// 修改菜单栏颜色
        /// </summary>
        /// <param name="lb"></param>
        /// <param name="pic"></param>
        /// <param name="isHover"></param>
        private void ChangeMenuColor(Label lb , PictureBox pic , bool isHover)
        {
            // Hover uses HexToColor(100, "#6FFFEF"), which is alpha 254 with red 111, green 255
            // and blue 239, plus the highlighted arrow image.
            if (isHover)
            {
                lb.ForeColor = HexToColor(100 , "#6FFFEF");
                pic.Image = Properties.Resources.moreClick;
            }
            else
            {
                // Leaving restores the shared text color and the normal arrow image.
                lb.ForeColor = textColor;
                pic.Image = Properties.Resources.more;
            }
        }
    }
}
