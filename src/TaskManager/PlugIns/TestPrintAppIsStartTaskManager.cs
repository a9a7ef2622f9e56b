/*
 * Periodically checks whether the client program of each print platform is running and records
 * where its executable lives. IsNeedWork gates Work by counting timer ticks. Work starts one task
 * per platform, skipping three, and waits up to five seconds for them. Each task looks up the
 * platform's process from its MyDescriptionAttribute. If found, it stores the executable's folder
 * in the shared PrintConfig list under a lock and saves the list, then raises onConnection with
 * the platform and whether a process was found.
 */
using EltaRia.Core;
using EltaRia.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EltaRia.TaskManager.PlugIns
{
    /// <summary>
    /// 探测各打印平台客户端是否启动
    /// </summary>
    public class TestPrintAppIsStartTaskManager : BaseTaskManager
    {
        /// <summary>
        /// The constructor body runs after the field initializers, so runFrequency ends up 6, not
        /// 1.
        /// </summary>
        public TestPrintAppIsStartTaskManager()
        {
            this.runFrequency = 6;
            dicContinueFailed = new Dictionary<int, int>();
        }

        /// <summary>
        /// Counts every call, even those refused while a run is in progress. It returns true once
        /// calls times timerPeriod reach runFrequency, then resets; with timerPeriod 2, the third
        /// call gives 3 × 2 = 6.
        /// </summary>
        public override bool IsNeedWork(int timerPeriod)
        {
            numTotalRun++;

            if (isInProgress)
                return false;

            if (numTotalRun * timerPeriod < runFrequency)
                return false;

            numTotalRun = 0;

            return true;
        }

        /// <summary>
        /// Serialises changes to, and saves of, the shared config list across the parallel tasks.
        /// </summary>
        private readonly object __LOCK__ = new object();
        /// <summary>
        /// 两次运行的时间
        /// </summary>
        private int runFrequency = 1;

        public override void Work()
        {
            DoWork("探测服务是否正常", () =>
            {
                List<PrintConfig> PrintConfigList = MemoryPrintConfig.LoadPrintConfig();

                List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();
                // 最外层循环所有的平台
                foreach (string platEnumStr in Enum.GetNames(typeof(PrintPlatEnums)))
                {
                    PrintPlatEnums printPlatType = (PrintPlatEnums)Enum.Parse(typeof(PrintPlatEnums), platEnumStr, true);

                    if ( printPlatType == PrintPlatEnums.renrinix
                        || printPlatType == PrintPlatEnums.万里牛自定义打印
                        || printPlatType == PrintPlatEnums.菜鸟缓存打印 )
                        continue;

                    // The platform travels as the task's state; printPlatType, a per-iteration
                    // foreach variable, holds the same value.
                    System.Threading.Tasks.Task task = new System.Threading.Tasks.Task((platObj) => {
                        try
                        {

                            if (beAbort) return;
                          

                            PrintPlatEnums platEnum = (PrintPlatEnums)platObj;

                            Process process = GetPrintProcess(platEnum);

                            int matchindex = PrintConfigList.FindIndex((x) => { return x.PrintPlat == printPlatType; });

                            if (process != null)
                            {
                                try
                                {
                                    // MainModule can throw for processes this one may not inspect;
                                    // the catch below logs that, and onConnection is still raised
                                    // with true.
                                    String filename = process?.MainModule?.FileName;
                                    if (!string.IsNullOrEmpty(filename))
                                    {
                                        //各平台的探测并行运行，共用的配置列表依次修改和保存
                                        lock (__LOCK__)
                                        {
                                            // Updates the platform's existing entry or appends
                                            // one, then saves the whole list each time.
                                            if (matchindex >= 0)
                                            {
                                                PrintConfigList[matchindex].FolderPath = Path.GetDirectoryName(filename);
                                            }
                                            else if (matchindex < 0)
                                            {
                                                PrintConfigList.Add(new PrintConfig()
                                                {
                                                    PrintPlat = platEnum,
                                                    FolderPath = Path.GetDirectoryName(filename)
                                                });
                                            }

                                            MemoryPrintConfig.SavePrintConfig(PrintConfigList);
                                        }
                                    }




                                }
                                catch (Exception ex)
                                {
                                    string message = "探测【" + platEnum.ToString() + "】" + ex.ToString();
                                    LogHelper.WriteLog(LogLevel.Error, message);
                                }
                            }

                            onConnection?.Invoke(platEnum, process != null);
                            process?.Dispose();

                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(LogLevel.Error, "探测【" + platObj + "】" + ex.ToString());
                        }

                    }, printPlatType);
                    tasks.Add(task);

                    task.Start();


                }

                // Waits at most 5000 ms; tasks still running then continue while Work returns.
                System.Threading.Tasks.Task.WaitAll(tasks.ToArray(), 5000);

            }, null);
        }

        /// <summary>
        /// Returns the first process matching AppProcessesNames, or null when the attribute or name
        /// is missing or nothing runs. With names separated by '|', only the first is tried: "a|b"
        /// looks up only a.
        /// </summary>
        private Process GetPrintProcess(PrintPlatEnums platEnums)
        {
            MyDescriptionAttribute description = MyDescriptionAttribute.GetAttribute(platEnums);

            if (description == null)
                return null;

            if (string.IsNullOrEmpty(description.AppProcessesNames))
                return null;

            if (description.AppProcessesNames.IndexOf('|') >= 0)
            {
                string[] mods = description.AppProcessesNames.Split('|');

                string modName = mods[0];

                if (!string.IsNullOrEmpty(modName))
                {
                    Process[] processes = Process.GetProcessesByName(modName);

                    if (processes.Length > 0)
                    {
                        return processes[0];
                    }
                }

            }
            else
            {
                string procName = description.AppProcessesNames;

                if (!string.IsNullOrEmpty(procName))
                {
                    Process[] processes = Process.GetProcessesByName(procName);

                    if (processes.Length > 0)
                    {
                        return processes[0];
                    }
                }
            }
            return null;
        }

        public event ConnectedHandler onConnection;
        private Dictionary<int, int> dicContinueFailed;
    }
}
