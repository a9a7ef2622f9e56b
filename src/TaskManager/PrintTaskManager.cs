/*
 * Each timer tick starts the WebSocket server once, then starts one long-running task for every
 * printer that has a queued job. Each task works its printer's queue in order. busyPrinters,
 * guarded by its own lock, keeps at most one task per printer, and a task removes its printer when
 * its loop ends. A job stays at the head of PrintCache until it has been handled, so the order is
 * Peek, process, then Dequeue.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EltaRia.TaskManager
{
    /// <summary>
    /// 打印任务：运行时提供 ERP 调用的 WebSocket 服务，并按打印机依次处理打印队列
    /// </summary>
    public class PrintTaskManager : BaseTaskManager
    {
        /// <summary>
        /// Created on the first Work call and set back to null by the stop thread.
        /// </summary>
        private WebSocketManager webSocketManager;
        private readonly PrintManage printManage = new PrintManage();
        /// <summary>
        /// 正在处理队列的打印机
        /// </summary>
        private readonly HashSet<string> busyPrinters = new HashSet<string>();

        public override bool IsNeedWork(int timerPeriod)
        {
            return !beAbort && !isInProgress;
        }

        public override void Work()
        {
            DoWork("打印队列", () =>
            {
                if (webSocketManager == null)
                {
                    webSocketManager = new WebSocketManager();
                    webSocketManager.Start();
                }
                string[] printers;
                // Keys are copied under the cache lock, so the loop does not walk a dictionary
                // that other threads are changing.
                lock (PrintCache.____Lock____)
                {
                    printers = PrintCache.PrintQueue.Keys.ToArray();
                }
                foreach (var printer in printers)
                {
                    lock (busyPrinters)
                    {
                        // Add returns false when the printer already has a running task, so a
                        // second task is never started for it. Printers with an empty queue are
                        // skipped.
                        if (PrintCache.Peek(printer) == null || !busyPrinters.Add(printer))
                        {
                            continue;
                        }
                    }
                    // LongRunning asks for a dedicated thread, because a queue task can block for
                    // a long time waiting for print completion.
                    Task.Factory.StartNew(() => PrintQueue(printer), TaskCreationOptions.LongRunning);
                }
            });
        }

        /// <summary>
        /// 依次打印一台打印机的任务，需要等待的任务等打印完成后再打印下一个
        /// </summary>
        private void PrintQueue(string printer)
        {
            try
            {
                Data.PrintInfo info;
                // The job is only peeked here and is dequeued after it is handled, so it stays at
                // the head while printing.
                while (!beAbort && (info = PrintCache.Peek(printer)) != null)
                {
                    var request = info.PrintRequest;
                    PrintResponse response = null;
                    ServiceUtils.DoTryCatch("打印", () =>
                    {
                        response = printManage.Print(info.Session, request.printPlat, request);
                    }, ex =>
                    {
                        response = new PrintResponse
                        {
                            cmd = "print",
                            state = request.state,
                            printPlat = request.printPlat,
                            isSuccess = false,
                            message = ex.ToString()
                        };
                    });
                    // Only failed results are sent back here, and only to a session that is still
                    // connected.
                    if (response != null && info.Session != null && info.Session.Connected && !response.isSuccess)
                    {
                        // A failure message containing 重复 is given code 205.
                        if (response.message.Contains("重复"))
                        {
                            response.code = "205";
                        }
                        info.Session.Send(JsonUtils.ToJson(response));
                    }
                    // When the request asks to wait (isWaitTaskComplete == 1) and printing
                    // succeeded, the next job starts only after JudgePrintComplete returns.
                    if (request.isWaitTaskComplete == 1 && response != null && response.isSuccess)
                    {
                        ServiceUtils.DoTryCatch("等待打印完成", () => printManage.JudgePrintComplete(request.printPlat, request));
                    }
                    // The job is removed whether it failed or succeeded, so a failing job does not
                    // block the queue.
                    PrintCache.Dequeue(printer);
                }
            }
            finally
            {
                // Freeing the printer in finally lets a later tick start a new task even after an
                // exception. A job queued after the loop ended is picked up on that tick.
                lock (busyPrinters)
                {
                    busyPrinters.Remove(printer);
                }
            }
        }

        public override void BeginStop()
        {
            base.BeginStop();
            CreateStopThread("停止打印服务", () =>
            {
                webSocketManager?.Stop();
                webSocketManager = null;
            });
        }

        public override bool IsStop()
        {
            // Stopped only when the base parts have stopped and every printer task has exited.
            lock (busyPrinters)
            {
                return base.IsStop() && busyPrinters.Count == 0;
            }
        }
    }
}
