/*
 * Keeps a per-printer FIFO queue of pending print jobs and defines the request classes those jobs
 * carry. PrintCache holds a static dictionary from printer name to a queue of PrintInfo, each
 * pairing a PrintRequest with a WebSocketSession. Every PrintCache method takes the same lock, so
 * enqueue, dequeue, peek, clear and remove never interleave. Jobs are keyed by
 * request.task.printer, so the name passed to Dequeue or Peek must match it exactly. PrintRequest
 * and PrintsRequest derive from BaseRequest, adding task data for one job or a list of jobs.
 */
using System.Collections.Generic;
using System.Linq;
using EltaRia.Core;
using SuperWebSocket;

namespace EltaRia.Data
{
    /// <summary>
    /// 打印方式缓存
    /// </summary>
    public class PrintCache
    {
        /// <summary>
        /// Every PrintCache method locks this one object, so a read or change of PrintQueue made
        /// elsewhere is serialized with them only if it locks this object too.
        /// </summary>
        public static object ____Lock____ = new object();
        /// <summary>
        /// 打印队列
        /// </summary>
        public static Dictionary<string, Queue<PrintInfo>> PrintQueue { get; set; } = new Dictionary<string, Queue<PrintInfo>>();

        /// <summary>
        /// 入打印队列
        /// </summary>
        /// <param name="session"></param>
        /// <param name="request"></param>
        public static void Enqueue(WebSocketSession session, PrintRequest request)
        {
            lock (____Lock____)
            {
                // A request without a task is dropped silently, and a task whose printer is null
                // makes the dictionary lookup throw ArgumentNullException.
                if (PrintQueue != null && request.task != null)
                {
                    // Keys use the default string comparer, so printer names that differ only in
                    // case get separate queues.
                    if (PrintQueue.ContainsKey(request.task.printer))
                    {
                        PrintQueue[request.task.printer].Enqueue(new PrintInfo { PrintRequest = request, Session = session });
                    }
                    else
                    {
                        // For the first job of a printer, the queue is created and stored before
                        // the job is added, so later calls find it under the same key.
                        PrintQueue.Add(request.task.printer, new Queue<PrintInfo>());
                        PrintQueue[request.task.printer].Enqueue(new PrintInfo { PrintRequest = request, Session = session });
                    }
                }
            }
        }

        /// <summary>
        /// 出打印队列
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        public static PrintInfo Dequeue(string printer)
        {
            // Returns null both when the printer was never queued and when its queue is empty.
            // Otherwise it removes the oldest job: after enqueuing A then B, the first call yields
            // A.
            lock (____Lock____)
            {
                if (PrintQueue.ContainsKey(printer) && PrintQueue[printer].Count > 0)
                {
                    return PrintQueue[printer].Dequeue();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 通过索引位置读取
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        public static PrintInfo Peek(string printer)
        {
            // Follows the same null rules as Dequeue, but the oldest job stays queued, so two Peek
            // calls in a row return the same PrintInfo.
            lock (____Lock____)
            {
                if (PrintQueue.ContainsKey(printer) && PrintQueue[printer].Count > 0)
                {
                    return PrintQueue[printer].Peek();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 清理指定打印机的队列
        /// </summary>
        /// <param name="printer"></param>
        public static void Clear(string printer)
        {
            // Empties the queue but keeps the printer's key, so QueueList afterwards returns an
            // empty array rather than null.
            lock (____Lock____)
            {
                if (PrintQueue.ContainsKey(printer))
                {
                    PrintQueue[printer].Clear();
                }
            }
        }

        /// <summary>
        /// 通过打印机名称清理打印机队列
        /// </summary>
        /// <param name="printer"></param>
        public static void Remove(string printer)
        {
            // Drops the key itself, so QueueList returns null for this printer until a later
            // Enqueue creates a fresh queue.
            lock (____Lock____)
            {
                if (PrintQueue.ContainsKey(printer))
                {
                    PrintQueue.Remove(printer);
                }
            }
        }

        /// <summary>
        /// 获取当前队列打印队列，同时会清空当前队列
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        public static PrintInfo[] QueueList(string printer)
        {
            // Copying and clearing happen under one lock, so a job enqueued in between is neither
            // lost nor returned twice; the array keeps queue order, oldest first.
            lock (____Lock____)
            {
                if (PrintQueue.ContainsKey(printer))
                {
                    var result = PrintQueue[printer].ToArray();
                    PrintQueue[printer].Clear();
                    return result;
                }
                else
                {
                    // null means the printer has no queue at all, while a known printer with no
                    // jobs yields an empty array.
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// 打印信息体：所有打印信息，包含websocket的Session对象
    /// </summary>
    public class PrintInfo
    {
        /// <summary>
        /// 打印数据
        /// </summary>
        public PrintRequest PrintRequest { get; set; }

        /// <summary>
        /// 当前websocket Session对象
        /// </summary>
        public WebSocketSession Session { get; set; }
    }

    /// <summary>
    /// 基础请求数据
    /// </summary>
    public class BaseRequest
    {
        /// <summary>
        /// 当前类使用指令
        /// </summary>
        public string cmd { get; set; }

        /// <summary>
        /// 多个打印任务的分组id
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// 平台
        /// </summary>
        public PrintPlatEnums printPlat { get; set; }
        /// <summary>
        /// 版本号
        /// </summary>
        public string version { get; set; }
    }

    /// <summary>
    /// 消息请求基类
    /// </summary>
    public class PrintRequest : BaseRequest
    {
        public PrintRequest()
        {
        }

        /// <summary>
        /// 1等待任务完成 0不等
        /// </summary>
        public int isWaitTaskComplete { get; set; }

        /// <summary>
        /// 打印机配置
        /// </summary>
        public SetPrinterConfigRequest configRequest { get; set; }

        /// <summary>
        /// 请求数据
        /// </summary>
        public TaskRequest task { get; set; }

        /// <summary>
        /// companyId and operatorId also appear on NotifyPrintResponse in PrintResponse.cs.
        /// </summary>
        public string companyId { get; set; }

        public string operatorId { get; set; }

        /// <summary>
        /// 打印数据基类
        /// </summary>
        public class TaskRequest
        {
            public TaskRequest()
            {
            }
            /// <summary>
            /// 打印机名称
            /// </summary>
            public string printer { get; set; }

            /// <summary>
            /// 打印渠道 C: 菜鸟打印渠道 T:淘宝打印渠道
            /// </summary>
            public string channel { get; set; }

            /// <summary>
            /// 是否为预览打印,即不真正打印只生成模板。这个设定预览模板会不真正实际真正打印，但是会有记录，如果要实现预览并且打印请自己先自己结构预览模板
            /// </summary>
            public bool preview { get; set; }

            /// <summary>
            /// 是否缩放
            /// </summary>
            public bool isScale { get; set; }

            /// <summary>
            /// 是否旋转180度
            /// </summary>
            public bool isRotate { get; set; }


            /// <summary>
            /// 调用平台的AppKey
            /// </summary>
            public string platAppId { get; set; }

            public string templateUrl { get; set; }

            /// <summary>
            /// 多个物流单的起始编号
            /// </summary>
            public int firstDocumentNumber { get; set; }

            /// <summary>
            /// 物流单的总单数
            /// </summary>
            public int totalDocumentCount { get; set; }

            /// <summary>
            /// 多个物流单的打印数据
            /// </summary>
            public List<LogisticsInfo> logistics { get; set; }

            /// <summary>
            /// Each entry in logistics holds its own tradeId, billId, storageId, logisticsNo,
            /// printDataJson, pdfUrl and type as strings.
            /// </summary>
            public class LogisticsInfo
            {
                /// <summary>
                /// 订单编号
                /// </summary>
                public string tradeId { get; set; }

                /// <summary>
                /// 面单ID
                /// </summary>
                public string billId { get; set; }

                public string storageId { get; set; }

                /// <summary>
                /// 物流单号
                /// </summary>
                public string logisticsNo { get; set; }

                /// <summary>
                /// 打印数据
                /// </summary>
                public string printDataJson { get; set; }

                /// <summary>
                /// 打印url
                /// </summary>
                public string pdfUrl { get; set; }

                /// <summary>
                /// 打印类型 AMPSHOP 企客度 LCOAL 本地直打 TAOBAO 是淘宝
                /// </summary>
                public string type { get; set; }
            }
        }
    }

    /// <summary>
    /// 消息请求基类
    /// </summary>
    public class PrintsRequest : BaseRequest
    {
        /// <summary>
        /// Batches several PrintRequest objects; each inner request also keeps its own cmd, state
        /// and isWaitTaskComplete alongside the outer ones.
        /// </summary>
        public PrintsRequest()
        {
        }

        /// <summary>
        /// 1等待任务完成 0不等
        /// </summary>
        public int isWaitTaskComplete { get; set; }

        /// <summary>
        /// 请求数据
        /// </summary>
        public List<PrintRequest> printRequests { get; set; }
    }
}
