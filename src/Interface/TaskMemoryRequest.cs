using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EltaRia.Interface
{
    /// <summary>
    /// Tracks one print-component interaction by its state id, so completion is judged across all
    /// of its logistics labels.
    /// </summary>
    public class TaskMemoryRequest
    {
        /// <summary>
        /// 打印组件交互状态Id
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime createTime { get; set; }

        /// <summary>
        /// 是否完成
        /// </summary>
        public bool isComplete
        {
            get
            {
                // An empty logistics list counts as complete, because All returns true when there
                // are no items. A null list throws here.
                return this.logistics.All(z => z.isComplete == true);
            }
        }

        /// <summary>
        /// 物流结果
        /// </summary>
        public List<LogisticsResult> logistics { get; set; }


        public class LogisticsResult
        {
            /// <summary>
            /// 物流单号
            /// </summary>
            public string logisticsNo { get; set; }


            /// <summary>
            /// 是否成功
            /// </summary>
            public bool isSuccess { get; set; }

            /// <summary>
            /// 是否完成
            /// </summary>
            public bool isComplete { get; set; }

            /// <summary>
            /// 消息
            /// </summary>
            public string message { get; set; }


            /// <summary>
            /// 打印状态
            /// </summary>
            public Core.PrintStatus status { get; set; }
        }
    }
}
