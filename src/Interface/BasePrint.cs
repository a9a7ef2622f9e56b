/*
 * Shared base for platform printers. It takes the platform's port and launch details from its
 * description attribute and can relaunch the platform app. Its try/catch wrappers log failures
 * instead of rethrowing them. It also holds an in-memory store of print statuses, bucketed by
 * minute and keyed by request state. AddMemeryPrintResult writes that store and prunes buckets
 * older than three minutes; JudgePrintComplete polls it for a state until a status appears, the
 * connection drops, or timeOut runs out.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EltaRia.Interface
{
    /// <summary>
    /// BasePrint
    /// </summary>
    public class BasePrint
    {

        /// <summary>
        /// 超时时间
        /// </summary>
        public int timeOut = Settings.Default.TimeOunt;

        /// <summary>
        /// 数据字典
        /// </summary>
        private Dictionary<string, Dictionary<string, PrintResultStatus>> _dicPrintResult;
        /// <summary>
        /// Created lazily under ______Lock______. The outer key is a minute stamp "ddHHmm" and the
        /// inner key a request state. The setter takes no lock.
        /// </summary>
        public Dictionary<string, Dictionary<string, PrintResultStatus>> dicPrintResult
        {
            get
            {
                lock (______Lock______)
                {
                    if (_dicPrintResult == null)
                    {
                        _dicPrintResult = new Dictionary<string, Dictionary<string, PrintResultStatus>>();
                    }
                    return _dicPrintResult;
                }
            }
            set
            {
                _dicPrintResult = value;
            }
        }

        /// <summary>
        /// Guards the status store. Monitor locks are re-entrant, so the getter can lock it again
        /// from inside AddMemeryPrintResult and JudgePrintComplete.
        /// </summary>
        private object ______Lock______ = new object();

        public BasePrint()
        {
        }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public virtual bool IsConnected { get; }

        /// <summary>
        /// 打印平台
        /// </summary>
        public virtual PrintPlatEnums PrintPlat
        {
            get
            {
                // Base default platform; AkcPrint overrides it, and PlatPort and RestartPlatApp
                // read it.
                return PrintPlatEnums.唯品会;
            }
        }

        /// <summary>
        /// ws端口
        /// </summary>
        public virtual int PlatPort
        {
            get
            {
                // Used only when the platform enum value has no description attribute.
                int port = 12233;
                var plat = MyDescriptionAttribute.GetAttribute(PrintPlat);
                if (plat != null)
                {
                    return plat.WsPort;
                }
                return port;
            }
        }

        /// <summary>
        /// 重启平台程序
        /// </summary>
        /// <returns></returns>
        public bool RestartPlatApp()
        {
            var configList = MemoryPrintConfig.LoadPrintConfig();

            var plat = MyDescriptionAttribute.GetAttribute(PrintPlat);
            if (plat == null || string.IsNullOrEmpty(plat.FilePath))
            {
                return false;
            }

            // Default location: the application folder without its trailing backslash, followed by
            // the attribute's FilePath. A saved config entry for this platform replaces it.
            var folder = (AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + plat.FilePath);

            var index = configList.FindIndex(z => z.PrintPlat == PrintPlat);
            if (index >= 0)
            {
                folder = configList[index].FolderPath;
            }

            CoreUtils.ShellExecute(folder, plat.ExeName);

            // Only the first '|'-separated name is checked; if it is empty, the method returns
            // false after launching.
            var exeNames = plat.AppProcessesNames.Split('|');

            if (!string.IsNullOrEmpty(exeNames[0]))
            {
                // Up to 100 checks, 100 ms apart (about 10 seconds), for a process with that name.
                // A process of that name that was already running also counts.
                for (int i = 0; i < 100; i++)
                {
                    var list = Process.GetProcessesByName(exeNames[0]);
                    if (list.Length > 0)
                    {
                        return true;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            return false;
        }


        /// <summary>
        /// 处理try
        /// </summary>
        /// <param name="request"></param>
        /// <param name="caption"></param>
        /// <param name="fun"></param>
        /// <param name="funError"></param>
        public static void DoTryCatch(BaseRequest request, string caption, Action fun, Action<Exception> funError = null)
        {
            try
            {
                fun();
            }
            catch (Exception ex)
            {
                // The error callback runs before logging and the exception is not rethrown, so
                // callers learn of failure only through funError.
                funError?.Invoke(ex);
                LogHelper.WriteLog(LogLevel.Error, request.printPlat.ToString() + ": " + caption + ":" + ex.ToString());
            }
        }

        /// <summary>
        /// 处理消息try
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="receiveMessage"></param>
        /// <param name="fun"></param>
        public static void DealMessageTryCatch(string caption, string receiveMessage, Action fun)
        {
            try
            {
                // The raw message is logged before fun runs, so it is on record even when handling
                // throws; exceptions are logged and swallowed.
                LogHelper.WriteLog(LogLevel.Info, caption + ":" + receiveMessage);
                fun();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, caption + ":" + ex.ToString());
            }
        }

        /// <summary>
        /// 添加通知的运单打印结果
        /// </summary>
        /// <param name="response"></param>
        public void AddMemeryPrintResult(NotifyPrintResponse response)
        {
            lock (______Lock______)
            {
                // Buckets are per minute. On day 07 at 14:05 the key is "071405" and the kept keys
                // are 071405, 071404, 071403 and 071402, so an older key such as 071401 is dropped
                // on this call. AddMinutes carries the earlier minutes across midnight.
                var key = DateTime.Now.ToString("ddHHmm");
                //!!!字典add方法默认多线程不安全的
                var list = new List<string>();
                list.Add(DateTime.Now.ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-1).ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-2).ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-3).ToString("ddHHmm"));

                if (_dicPrintResult != null && _dicPrintResult.Keys.Count > 0)
                {
                    var keyList = _dicPrintResult.Keys.ToList();
                    for (var i = keyList.Count - 1; i >= 0; i--)
                    {
                        var k = keyList[i];
                        if (!list.Contains(k))
                        {
                            _dicPrintResult.Remove(k);
                        }
                    }
                }

                // Calling the getter first creates the store if needed, so the field access after
                // it cannot see null. An empty store or a new minute falls to the else branch,
                // which opens a bucket.
                if (dicPrintResult != null && _dicPrintResult.Keys.Count > 0 && dicPrintResult.ContainsKey(key))
                {
                    if (dicPrintResult[key] == null)
                    {
                        dicPrintResult[key] = new Dictionary<string, PrintResultStatus>();
                    }
                    if (dicPrintResult[key].ContainsKey(response.state))
                    {
                        // The status is taken from the notification as it is, so a later 打印完成
                        // replaces an earlier 渲染中 for the same state.
                        dicPrintResult[key][response.state] = response.status;//打印完成
                    }
                    else
                    {
                        dicPrintResult[key].Add(response.state, response.status);//渲染中
                    }
                }
                else
                {
                    dicPrintResult.Add(key, new Dictionary<string, PrintResultStatus>() { { response.state, response.status } });
                }
            }
        }


        /// <summary>
        /// 添加通知的运单打印结果
        /// </summary>
        public void AddMemeryPrintResult(PrintResponse response)
        {
            lock (______Lock______)
            {
                var key = DateTime.Now.ToString("ddHHmm");
                //!!!字典add方法默认多线程不安全的
                var list = new List<string>();
                list.Add(DateTime.Now.ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-1).ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-2).ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-3).ToString("ddHHmm"));


                if (_dicPrintResult != null && _dicPrintResult.Keys.Count > 0)
                {
                    var keyList = _dicPrintResult.Keys.ToList();
                    for (var i = keyList.Count - 1; i >= 0; i--)
                    {
                        var k = keyList[i];
                        if (!list.Contains(k))
                        {
                            _dicPrintResult.Remove(k);
                        }
                    }
                }


                // The field is tested directly here; when it is null, the getter in the else
                // branch creates it before Add.
                if (_dicPrintResult != null && _dicPrintResult.Keys.Count > 0 && dicPrintResult.ContainsKey(key))
                {
                    if (dicPrintResult[key] == null)
                    {
                        dicPrintResult[key] = new Dictionary<string, PrintResultStatus>();
                    }
                    if (dicPrintResult[key].ContainsKey(response.state))
                    {
                        // 打印失败 stays: a later accepted PrintResponse for the same state does not
                        // turn it back into 渲染中.
                        if (dicPrintResult[key][response.state] != PrintResultStatus.打印失败)
                            dicPrintResult[key][response.state] = response.isSuccess ? PrintResultStatus.渲染中 : PrintResultStatus.打印失败;
                    }
                    else
                    {
                        dicPrintResult[key].Add(response.state, response.isSuccess ? PrintResultStatus.渲染中 : PrintResultStatus.打印失败);
                    }
                }
                else
                {
                    dicPrintResult.Add(key, new Dictionary<string, PrintResultStatus>() { { response.state, response.isSuccess ? PrintResultStatus.渲染中 : PrintResultStatus.打印失败 } });
                }

                // The sleep happens while the lock is held, so each call delays other writers and
                // JudgePrintComplete by 20 ms.
                System.Threading.Thread.Sleep(20);
            }
        }



        /// <summary>
        /// 判断子任务是否已打印完成
        /// </summary>
        /// <returns></returns>
        public PrintResultStatus JudgePrintComplete(string state)
        {
            // timeOut / 10 tries with 10 ms sleeps: a timeOut of 3000 gives 300 tries, about three
            // seconds. Below 10, no try is made and 打印失败 is returned at once.
            var tryTime = timeOut / 10;

            for (int i = 0; i < tryTime; i++)
            {
                // The base IsConnected is a getter-only auto-property that is never assigned, so
                // it reads false unless overridden; a platform without an override always gets
                // 连接断开.
                if (!IsConnected)
                {
                    return PrintResultStatus.连接断开;
                }

                var list = new List<string>();
                list.Add(DateTime.Now.ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-1).ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-2).ToString("ddHHmm"));
                list.Add(DateTime.Now.AddMinutes(-3).ToString("ddHHmm"));

                // Buckets are searched newest first, and the first one that holds the state
                // decides the result.
                foreach (var key in list)
                {
                    lock (______Lock______)
                    {
                        if (dicPrintResult.ContainsKey(key) && dicPrintResult[key].ContainsKey(state))
                        {
                            var result = dicPrintResult[key][state];
                            // These three statuses are consumed, so the next call for the same
                            // state waits for a new entry. Any other status is returned and left
                            // in place.
                            if (result == PrintResultStatus.打印失败
                            || result == PrintResultStatus.打印完成
                            || result == PrintResultStatus.渲染中)
                            {
                                dicPrintResult[key].Remove(state);
                                return result;
                            }
                            else
                            {
                                return result;
                            }
                        }
                    }
                }

                System.Threading.Thread.Sleep(10);
            }

            // Reached when no bucket held the state within the tries; running out of time counts
            // as failure.
            return PrintResultStatus.打印失败;
        }
    }
}
