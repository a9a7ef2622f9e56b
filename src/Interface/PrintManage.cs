/*
 * Routes print, completion-check, result-query and printer-configuration requests to a
 * per-platform IPrint implementation, and launches the external print components those
 * implementations talk to. GetPrintManager is the single entry point for every request method. It
 * builds the implementation for an enum value and keeps it in a static cache only once a
 * connection check passes; otherwise it throws, so the next call tries again. The cache and its
 * lock are static, so all PrintManage instances share the same implementations, and Dispose on any
 * instance affects them all. StartPrintApp works apart from the cache, probing and launching
 * component executables in parallel tasks.
 */
using EltaRia.Core;
using EltaRia.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SuperSocket.Common;
using SuperSocket.SocketBase;
using SuperWebSocket;
using System.IO;
using System.Diagnostics;

namespace EltaRia.Interface
{
    /// <summary>
    /// Every instance works against the same static cache of connected implementations.
    /// </summary>
    public class PrintManage
    {
        /// <summary>
        /// Guards printManagers for lookup, creation and disposal. Creation and its connection
        /// checks run while the lock is held, so a slow or failed connect for one platform blocks
        /// requests for all platforms until it finishes.
        /// </summary>
        private static readonly Object __LOCK__ = new Object();
        /// <summary>
        /// Holds only implementations that passed a connection check. A platform whose component
        /// was unreachable is absent and is rebuilt on its next request.
        /// </summary>
        private static Dictionary<PrintPlatEnums, IPrint> printManagers = new Dictionary<PrintPlatEnums, IPrint>();
        private Dictionary<int, string> dicPlatPath = new Dictionary<int, string>();

        public PrintManage() { }

        private static IPrint GetPrintManager(PrintPlatEnums printPlat)
        {
            lock (__LOCK__)
            {
                // A cache hit returns the existing instance without checking its connection again.
                if (printManagers.ContainsKey(printPlat))
                {
                    return printManagers[printPlat];
                }

                IPrint printManager = null;
                switch (printPlat)
                {
                    case PrintPlatEnums.菜鸟:
                        printManager = new CaiNiaoPrint();
                        break;
                    case PrintPlatEnums.京东:
                        printManager = new JdPrint();
                        break;
                    case PrintPlatEnums.拼多多:
                        printManager = new PddPrint();
                        break;
                    case PrintPlatEnums.抖音:
                        printManager = new DyPrint();
                        break;
                    case PrintPlatEnums.快手:
                        printManager = new KsPrint();
                        break;
                    case PrintPlatEnums.唯品会:
                        printManager = new WphPrint();
                        break;
                    case PrintPlatEnums.华为:
                        printManager = new HuaweiPrint();
                        break;
                    case PrintPlatEnums.小红书:
                        printManager = new XhsPrint();
                        break;
                    case PrintPlatEnums.美团:
                        printManager = new MtPrint();
                        break;
                    case PrintPlatEnums.爱库存:
                        printManager = new AkcPrint();
                        break;
                    case PrintPlatEnums.视频号:
                        printManager = new SphPrint();
                        break;
                    case PrintPlatEnums.得物:
                        printManager = new DwPrint();
                        break;
                    case PrintPlatEnums.菜鸟缓存打印:
                        printManager = new CaiNiaoPrintV2();
                        break;
                    case PrintPlatEnums.万里牛自定义打印:
                        printManager = new HpCustomPrint();
                        break;
                    case PrintPlatEnums.renrinix:
                        printManager = new GalvelinPrint();
                        break;
                    // Any enum value without a case throws here before anything is cached, so a
                    // new platform needs a case in this switch.
                    default:
                        throw new Exception(string.Format("当前平台{0}暂未实现打印功能", printPlat.ToString()));
                }
                //先测试是否连接组件
                if (printManager.IsConnect(3000))
                {
                    printManagers.Add(printPlat, printManager);
                }
                else
                {
                    // After a failed first check the component is restarted, and this result is
                    // kept for the final decision below.
                    var result = printManager.RestartPlatApp();
                    // For these two platforms the loop waits for the restarted component with up
                    // to two more checks and a 500 ms pause after each miss. It only waits; the
                    // check below still decides. For example, a connection on the first loop check
                    // breaks at once with no sleep.
                    if (printPlat == PrintPlatEnums.快手 || printPlat == PrintPlatEnums.唯品会)
                    {
                        for (var i = 0; i < 2; i++)
                        {
                            if (printManager.IsConnect(3000))
                            {
                                break;
                            }
                            Thread.Sleep(500);
                        }
                    }                    
                    // Caching needs both a successful restart and a connection. Otherwise the
                    // exception leaves the cache unchanged, and a later request repeats the whole
                    // restart attempt.
                    if (result && printManager.IsConnect(3000))
                    {
                        printManagers.Add(printPlat, printManager);
                    }
                    else
                    {
                        throw new Exception(string.Format("平台{0}打印组件连接异常，请通过万里牛组件界面右键启动该组件！", printPlat.ToString()));
                    }
                }

                return printManager;
            }
        }

        /// <summary>
        /// Disposes every cached implementation under the lock but does not remove the entries from
        /// the dictionary.
        /// </summary>
        public void Dispose()
        {
            lock (__LOCK__)
            {
                foreach (var key in printManagers.Keys)
                {
                    printManagers[key].Dispose();
                }
            }
        }

        /// <summary>
        /// Like the other request methods, this can throw from GetPrintManager before anything is
        /// sent, when the component cannot be reached or restarted.
        /// </summary>
        public PrintResponse Print(WebSocketSession session, PrintPlatEnums printPlat, PrintRequest request)
        {
            var printManager = GetPrintManager(printPlat);

            return printManager.Print(session, request);
        }

        public PrintResultStatus JudgePrintComplete(PrintPlatEnums printPlat, PrintRequest request)
        {
            var printManager = GetPrintManager(printPlat);

            // Only the request's state id is passed on; the rest of the request is not used here.
            return printManager.JudgePrintComplete(request.state);
        }

        public GetPrintResponse GetPrint(WebSocketSession session, PrintPlatEnums printPlat, GetPrintRequest request)
        {
            var printManager = GetPrintManager(printPlat);

            return printManager.GetPrintResult(session, request);
        }

        /// <summary>
        /// 设置打印机配置
        /// </summary>
        /// <param name="printPlat"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public SetPrinterConfigResponse SetPrinterConfig(WebSocketSession session, PrintPlatEnums printPlat, SetPrinterConfigRequest request)
        {
            // These two platform values are remapped before lookup, so their printer settings go
            // through another platform's implementation, whose component must then be reachable.
            if (printPlat == PrintPlatEnums.唯品会 || printPlat == PrintPlatEnums.万里牛自定义打印)
            {
                printPlat = PrintPlatEnums.菜鸟;
            }
            var printManager = GetPrintManager(printPlat);

            return printManager.SetPrinterConfig(session, request);
        }

        //启动打印软件
        public string StartPrintApp(List<PrintPlatEnums> printPlats)
        {
            // Loaded once and only read by all tasks below.
            var PrintConfigList = MemoryPrintConfig.LoadPrintConfig();

            string error = string.Empty;
            var startTask = new Func<object, bool>(obj => 
            {
                PrintPlatEnums printPlat = (PrintPlatEnums)obj;
                var myDescriptionAtt = MyDescriptionAttribute.GetAttribute(printPlat);

                // A platform with no attribute or no file path counts as a failed start.
                if (myDescriptionAtt == null || string.IsNullOrEmpty(myDescriptionAtt.FilePath))
                {
                    return false;
                }

                // The base directory loses its trailing backslash and FilePath is appended as is,
                // with no separator added. A configured FolderPath replaces this value.
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + myDescriptionAtt.FilePath);

                //获取配置的打印组件路径，如果配置了优先以配置的为准
                int index = PrintConfigList.FindIndex(z => z.PrintPlat == printPlat);

                if (index >= 0)
                {
                    filePath = PrintConfigList[index].FolderPath;
                }

                // AppProcessesNames is a '|'-separated list. The first entry is the process to
                // look for, except for one platform, which uses the second.
                string appName = myDescriptionAtt.AppProcessesNames.Split('|')[0];
                if (printPlat == PrintPlatEnums.快手)
                {
                    appName = myDescriptionAtt.AppProcessesNames.Split('|')[1];
                }
                //判断打印组件进程名，如果有则表示已启动
                if (!string.IsNullOrEmpty(appName) &&
                    Process.GetProcessesByName(appName).Length > 0)
                {
                    // A running process with that name counts as started, without checking the
                    // connection.
                    return true;
                }
                //先判断是否启动了打印组件，如果已经启动了则无需处理
                if (printPlat == PrintPlatEnums.快手)
                {
                    // The probe path differs by platform: one uses "/ks/printer", one uses
                    // "/websocket", and the rest use the root.
                    WebSocketClient webSocketClient = new WebSocketClient(myDescriptionAtt.WsPort, "/ks/printer");
                    if (webSocketClient.JudgeIsConnected(3000))
                    {
                        return true;
                    }
                }
                else if (printPlat == PrintPlatEnums.美团)
                {
                    WebSocketClient webSocketClient = new WebSocketClient(myDescriptionAtt.WsPort, "/websocket");
                    if (webSocketClient.JudgeIsConnected(3000))
                    {
                        return true;
                    }
                }
                else
                {
                    WebSocketClient webSocketClient = new WebSocketClient(myDescriptionAtt.WsPort, "");
                    if (webSocketClient.JudgeIsConnected(3000))
                    {
                        return true;
                    }
                }

                // The executable is looked for as folder, backslash and ExeName, so a folder
                // "D:\Print\" and exe "x.exe" give "D:\Print\x.exe".
                if (!File.Exists(filePath.TrimEnd('\\') + "\\" + myDescriptionAtt.ExeName))
                {
                    return false;
                }

                CoreUtils.ShellExecute(filePath, myDescriptionAtt.ExeName);

                // The fixed 3 s wait gives the launched component time before the final probe,
                // which always uses the root path.
                Thread.Sleep(3000);

                WebSocketClient webSocketClient2 = new WebSocketClient(myDescriptionAtt.WsPort, "");
                return webSocketClient2.JudgeIsConnected(3000);
            });
            List<Task<bool>> taskList = new List<Task<bool>>();
            foreach (PrintPlatEnums platEnum in printPlats)
            {
                // One task per requested platform is started at once, so platforms are probed and
                // launched in parallel. The list keeps the order of printPlats, which the error
                // loop relies on.
                Task<bool> task = new Task<bool>(startTask, platEnum);
                taskList.Add(task);
                task.Start();
            }
            //等待所有任务完成
            Task.WaitAll(taskList.ToArray());
            // Result i belongs to printPlats[i]. Each failure appends a bracketed message with no
            // separator, so an empty return means every platform started or was already running.
            // An exception thrown inside a task surfaces from WaitAll as an AggregateException
            // instead.
            for (var i = 0; i < taskList.Count;i++)
            {
                if (taskList[i].Result==false)
                {
                    error += "【"+printPlats[i].ToString()+"】打印组件启动异常，请手动启动控件";
                }
            }
            return error;
        }

        /// <summary>
        /// Despite its name, this overload only reports whether the platform's component answers
        /// within timeOut. It still builds and caches the implementation first, and throws if that
        /// fails.
        /// </summary>
        public bool Print(PrintPlatEnums printPlat, int timeOut)
        {
            IPrint printManager = GetPrintManager(printPlat);

            return printManager.IsConnect(timeOut);
        }
    }
}
