/*
 * Base class for jobs run by the TaskManager timer. By default IsNeedWork returns false and Work
 * does nothing. Derived jobs run their work through DoWork, which refuses a second run while one
 * is active and records the running thread in thdWorker. Stop-time work goes through
 * CreateStopThread, which records its background thread in thdOnStop. IsStop reports stopped only
 * when both fields are null, so it relies on the finally blocks of those two methods clearing
 * them.
 */
using EltaRia.Core;
using System;
using System.Threading;

namespace EltaRia.TaskManager
{
    /// <summary>
    /// 任务管理基类
    /// </summary>
    public class BaseTaskManager : ITaskManager
    {
        //处理工作线程
        protected Thread thdWorker;

        //停止线程
        protected Thread thdOnStop;

        //是否正在处理
        protected bool isInProgress;

        //检测的总次数
        protected int numTotalRun;

        //程序退出标识
        protected bool beAbort;
        /// <summary>
        /// By default no work is ever due, so a job that does not override this is never started by
        /// the timer.
        /// </summary>
        public virtual bool IsNeedWork(int timerPeriod)
        {
            return false;
        }
        public virtual void Work()
        {

        }
        /// <summary>
        /// This only raises the flag. Derived work has to check beAbort and end by itself before
        /// IsStop can turn true.
        /// </summary>
        public virtual void BeginStop()
        {
            beAbort = true;
        }
        /// <summary>
        /// 重新启动：清除上次停止留下的退出标识
        /// </summary>
        public virtual void BeginStart()
        {
            beAbort = false;
        }
        //是否已经停止
        public virtual bool IsStop()
        {
            // The TaskManager polls this after BeginStop and treats the job as finished once no
            // work thread and no stop thread are recorded.
            return thdWorker == null && thdOnStop == null;
        }
        /// <summary>
        /// 执行工作任务
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="funWork"></param>
        protected void DoWork(string caption, Action funWork,Action<Exception> funError = null,Action funFinaly = null,bool isSendSMSOnException = false)
        {
            // A call made while an earlier run has not yet reached its finally block returns at
            // once, without running funWork or funFinaly.
            if (isInProgress)
            {
                return;
            }
            try
            {
                isInProgress = true;
                // Records the calling thread, because funWork runs synchronously on it rather than
                // on a new thread.
                thdWorker = Thread.CurrentThread;
                funWork();
            }
            catch (ThreadAbortException)
            { }
            catch(Exception ex)
            {
                // Any other exception is logged as a warning and handed to funError. It is not
                // rethrown, so the caller never sees it.
                LogHelper.WriteLog(LogLevel.Warning, ex.ToString());
                if (funError != null)
                {
                    funError(ex);
                }
            }
            finally
            {
                // The flags are reset on every exit path, so a failed run does not block later
                // runs or keep IsStop false.
                isInProgress = false;
                thdWorker = null;
                if (funFinaly != null)
                {
                    funFinaly();
                }
            }
        }
        /// <summary>
        /// 启动停止线程
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="work"></param>
        protected void CreateStopThread(string caption, System.Action work)
        {
            // The work is wrapped so that a failure is logged with its caption and thdOnStop is
            // cleared even when the work throws.
            Action actOnStop = new Action(() =>
            {
                try
                {
                    work();
                }
                catch (ThreadAbortException)
                { }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogLevel.Error, "[StopThread]" + caption + "出错：" + ex.ToString());
                }
                finally
                {
                    thdOnStop = null;
                }
            });
            // Assigned before Start, so IsStop already sees a running stop thread before the work
            // begins. As a background thread, it does not keep the process alive.
            thdOnStop = new Thread(new ThreadStart(actOnStop));
            thdOnStop.IsBackground = true;
            thdOnStop.Start();
        }
    }
}
