/*
 * Declares PddCommand reply classes: a BaseResponse holding cmd, a PrintResponse, and
 * NotifyPrintResult, which derives from BaseResponse and carries per-document results in
 * printStatus.
 */
using System.Collections.Generic;

namespace EltaRia.Data
{
    /// <summary>
    /// 拼多多打印指令请求、返回类
    /// </summary>
    public class PddCommand
    {
        /// <summary>
        /// 返回基类
        /// </summary>
        public class BaseResponse
        {
            public string cmd { get; set; }
        }

        /// <summary>
        /// 拼多多打印指令返回
        /// </summary>
        public class PrintResponse
        {

        }

        /// <summary>
        /// 拼多多打印结果通知
        /// </summary>
        public class NotifyPrintResult : BaseResponse
        {
            public string printer { set; get; }
            public string taskID { set; get; }
            public string msg { set; get; }
            public string taskStatus { set; get; }
            public string previewURL { set; get; }
            /// <summary>
            /// printStatus lists PrintDetailResult entries, each holding documentID, status, msg
            /// and detail as strings.
            /// </summary>
            public List<PrintDetailResult> printStatus { set; get; }
            public class PrintDetailResult
            {
                public string documentID { set; get; }
                public string status { set; get; }
                public string msg { set; get; }
                /// <summary>
                /// 面单详细信息对应面单信息key和value
                /// </summary>
                public string detail { set; get; }
            }
        }
    }
}
