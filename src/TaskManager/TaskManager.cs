/*
 * Singleton (Ins) that drives plug-in jobs from one timer. Start builds the job list from the
 * requested plug-ins, using properties that create each job once under a lock. It then clears each
 * job's stop flag and starts a one-second timer. On each tick the callback walks the list and, for
 * every job whose IsNeedWork returns true, runs Work asynchronously. Stop disposes the timer, asks
 * every job to stop, then polls IsStop for up to about 20 s before dropping the list. beAbort,
 * isInProgress and dataTaskManager are shared between the timer thread and Start/Stop.
 */
using EltaRia.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EltaRia.TaskManager.PlugIns;

namespace EltaRia.TaskManager
{
    /// <summary>
    /// 任务管理
    /// </summary>
    public class TaskManager
    {
        /// <summary>
        /// Non-null only between a successful Start and Stop, so Start uses it as the "already
        /// running" test.
        /// </summary>
        private Timer timerBase = null;

        private readonly object __LOCK__ = new object();
        private readonly object __LOCKTaskManager__ = new object();
        /// <summary>
        /// Set by Stop so that a tick already in progress leaves its loop before reaching the
        /// remaining jobs.
        /// </summary>
        private bool beAbort = false;
        /// <summary>
        /// Rebuilt by each Start and set to null by Stop. The timer callback skips any tick while
        /// it is null.
        /// </summary>
        private IList<ITaskManager> dataTaskManager;
        //基础任务定时器
        private const int timerPeriod = 1000;
        //是否在执行
        protected bool isInProgress = false;

        #region 私有变量
        /// <summary>
        ///  检测打印程序的状态
        /// </summary>
        private TestPrintAppIsStartTaskManager testPrintAppIsStartTaskManager;
        /// <summary>
        ///  打印程序
        /// </summary>
        private PrintTaskManager printTaskManager;
        #endregion

        #region 公开属性
        /// <summary>
        /// 检测打印程序的状态
        /// </summary>
        public TestPrintAppIsStartTaskManager TestPrintAppIsStartTaskManager
        {
            get
            {
                // Double-checked creation: the outer test avoids the lock once the job exists, and
                // the inner test stops two racing callers from each creating one.
                if (testPrintAppIsStartTaskManager == null)
                {
                    lock (__LOCK__)
                    {
                        if (testPrintAppIsStartTaskManager == null)
                        {
                            testPrintAppIsStartTaskManager = new TestPrintAppIsStartTaskManager();
                        }
                    }
                }
                return testPrintAppIsStartTaskManager;
            }
            // A job assigned here before Start is the instance Start adds to the list.
            set { testPrintAppIsStartTaskManager = value; }
        }
        /// <summary>
        /// 打印程序
        /// </summary>
        public PrintTaskManager PrintTaskManager
        {
            get
            {
                if (printTaskManager == null)
                {
                    lock (__LOCK__)
                    {
                        if (printTaskManager == null)
                        {
                            printTaskManager = new PrintTaskManager();
                        }
                    }
                }
                return printTaskManager;
            }
            set { printTaskManager = value; }
        }
        #endregion

        /// <summary>
        /// 启动程序
        /// </summary>
        /// <returns></returns>
        public void Start(IList<TaskManagerPlugInsEnum> plugIns)
        {
            // A second Start while running is ignored, even if it passes a different plug-in list.
            if (timerBase != null)
            {
                return;
            }
            ServiceUtils.DoTryCatch(
                "启动TaskManager",
                () =>
                {
                    CreateTaskManagerDirectory();
                    dataTaskManager = new List<ITaskManager>();

                    beAbort = false;
                    // TestPrintAppIsStart is added before PrintTaskManager, so each tick checks it
                    // first. Naming a plug-in twice still adds it once.
                    if (plugIns.Contains(TaskManagerPlugInsEnum.TestPrintAppIsStart))
                    {
                        dataTaskManager.Add(TestPrintAppIsStartTaskManager);
                    }
                    if (plugIns.Contains(TaskManagerPlugInsEnum.PrintTaskManager))
                    {
                        dataTaskManager.Add(PrintTaskManager);
                    }
                    // A job stopped by an earlier Stop runs again.
                    foreach (var item in dataTaskManager)
                    {
                        item.BeginStart();
                    }
                    // Both the due time and the period are 1000 ms, so the first tick comes about
                    // one second after Start.
                    timerBase = new Timer(new TimerCallback(timerBaseCallback), null, timerPeriod, timerPeriod);

                }
                , ex =>
                {
                    LogHelper.WriteLog(LogLevel.Error, ex.ToString());
                }
                );
        }
        /// <summary>
        /// 停止程序
        /// </summary>
        public void Stop()
        {
            ServiceUtils.DoTryCatch(
                "停止TaskManager",
                () =>
                {
                    // Calling Stop without a prior Start, or calling it twice, does nothing.
                    if (timerBase == null)
                    {
                        return;
                    }

                    beAbort = true;

                    // The timer is disposed before the jobs are told to stop, so no new tick can
                    // launch their work again.
                    timerBase.Dispose();
                    timerBase = null;

                    foreach (var item in dataTaskManager)
                    {
                        item.BeginStop();
                    }
                    // Waits at most 200 × 100 ms = 20 s. If a job still reports running after
                    // that, the list is dropped anyway.
                    for (int i = 0; i < 200; i++)
                    {
                        bool isAllStopped = true;
                        foreach (var item in dataTaskManager)
                        {
                            if (!item.IsStop())
                            {
                                isAllStopped = false;
                            }
                        }
                        if (isAllStopped)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    // Only the list is discarded. The job instances stay cached in the properties,
                    // so the next Start reuses them after BeginStart.
                    dataTaskManager.Clear();
                    dataTaskManager = null;
                }
                , ex =>
                {

                }
                );
        }

        /// <summary>
        /// 定时任务管理
        /// </summary>
        /// <param name="state"></param>
        private void timerBaseCallback(object state)
        {
            // Timer callbacks can overlap, so a tick is skipped while the previous one is still
            // walking the list, or when there are no jobs.
            if (isInProgress || dataTaskManager == null)
            {
                return;
            }
            try
            {
                isInProgress = true;

                foreach (var taskManager in dataTaskManager)
                {
                    if (beAbort)
                    {
                        return;
                    }

                    // Every job is asked with the constant 1 on each tick.
                    if (taskManager.IsNeedWork(1))
                    {
                        Action<ITaskManager> actDoWork = new Action<ITaskManager>(_____taskManager =>
                        {
                            _____taskManager.Work();
                        });
                        // Work runs on another thread while the loop moves on without waiting, so
                        // a long job does not hold up the jobs after it.
                        actDoWork.BeginInvoke(taskManager, null, null);
                    }
                    // Leaves a 20 ms gap between jobs. With two jobs a tick takes about 40 ms,
                    // well inside the 1000 ms period.
                    Thread.Sleep(20);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, ex.ToString());
            }
            finally
            {
                isInProgress = false;
            }
        }

        /// <summary>
        /// Always returns the same instance. The constructor is public, though, so other instances
        /// can still be created.
        /// </summary>
        public static TaskManager Ins
        {
            get
            {
                return Nested.ins;
            }
        }
        class Nested
        {
            // Explicit static constructor to tell C# compiler  
            // not to mark type as beforefieldinit  
            static Nested()
            {
            }
            /// <summary>
            /// Created the first time Ins is read. The runtime runs type initialization once, so
            /// all callers share this instance.
            /// </summary>
            internal static readonly TaskManager ins = new TaskManager();
        }
        public TaskManager()
        {
        }

        /// <summary>
        /// 创建任务目录
        /// </summary>
        private void CreateTaskManagerDirectory()
        {
            // BaseDirectory is joined by plain string concatenation. CreateDirectory also creates
            // App_Data if it is missing, and an existing folder is left untouched.
            string strCheckTaskManagerPath = AppDomain.CurrentDomain.BaseDirectory + "\\App_Data\\TaskManager";
            if (!System.IO.Directory.Exists(strCheckTaskManagerPath))
            {
                System.IO.Directory.CreateDirectory(strCheckTaskManagerPath);
            }
        }
    }
}
