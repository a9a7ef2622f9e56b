/*
 * Plain data record for one print log entry: the company, storage, trade and express number, when
 * the log was written, printed and completed, the outcome with its failure reason, the platform
 * and the operator code.
 */
using System;

namespace EltaRia.TaskManager.PlugIns
{
    public class LogInfo
    {
        public string companyId { get; set; }
        public string storageId { get; set; }
        public string tradeId { get; set; }
        public string expressNo { get; set; }

        /// <summary>
        /// 日志的日期
        /// </summary>
        public DateTime date { get; set; }

        /// <summary>
        /// 完成打印的时间
        /// </summary>
        public DateTime completetime { get; set; }

        /// <summary>
        /// 日志发起打印的时间
        /// </summary>
        public DateTime printtime { get; set; }

        public int hour { get; set; }
        public bool success { get; set; }

        /// <summary>
        /// 打印失败原因
        /// </summary>
        public string failMessage { get; set; }

        /// <summary>
        /// 打印平台
        /// </summary>
        public int plat { get; set; }

        /// <summary>
        /// 操作员代码
        /// </summary>
        public string operator_id { get; set; }
    }
}
