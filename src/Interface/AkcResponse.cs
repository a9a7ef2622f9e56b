/*
 * Shape of a platform reply: a result code and message, plus the pushed-back waybill number and
 * the request and task identifiers.
 */
using System;

namespace EltaRia.Interface
{
    /// <summary>
    /// 爱库存响应
    /// </summary>
    public class AkcResponse
    {
        public string code { get; set; }
        public String message { get; set; }
        public Result pushBackMessage { get; set; }
        public class Result
        {
            public String logisticsNo { get; set; }
            public String requestId { get; set; }
            public String taskId { get; set; }
        }
    }

}
