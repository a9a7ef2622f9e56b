/*
 * Declares property-only classes for DouyinCommand replies, each deriving from the nested
 * BaseResponse that carries only cmd. NotifyPrintResult keeps the preview fields and the
 * per-document results in one class, and its LogisiticsResult adds successCount and failCount
 * integers. GetTaskStatusResponse groups results by task in the same way as the CainiaoCommand
 * one.
 */
using System.Collections.Generic;

namespace EltaRia.Data
{
    public class DouyinCommand
    {

        public class BaseResponse
        {
            public string cmd { get; set; }


        }

        public class PrintResponse : BaseResponse
        {
            /// <summary>
            /// status is a string, and unlike the CainiaoCommand PrintResponse this one has no msg
            /// property.
            /// </summary>
            public string requestID { get; set; }
            public string taskID { get; set; }
            public string status { get; set; }
        }

        public class NotifyPrintResult : BaseResponse
        {
            public string previewURL { get; set; }

            public List<string> previewImage { get; set; }

            public string msg { get; set; }

            public string printer { set; get; }

            public string taskID { set; get; }

            public string requestID { set; get; }

            public string taskStatus { set; get; }

            public List<LogisiticsResult> printStatus { set; get; }

            public class LogisiticsResult
            {
                /// <summary>
                /// 发货单ID
                /// </summary>
                public string documentID { set; get; }

                /// <summary>
                /// successCount and failCount are int and default to 0 when unset, so a 0 cannot
                /// tell a missing count from a real zero.
                /// </summary>
                public int successCount { set; get; }

                public int failCount { set; get; }

                public string status { set; get; }

                public string msg { set; get; }

                public string detail { set; get; }
            }
        }

        /// <summary>
        /// 查询打印任务结果返回类
        /// </summary>
        public class GetTaskStatusResponse : BaseResponse
        {
            /// <summary>
            /// Unlike the CainiaoCommand version, this reply has no top-level status or msg; only
            /// the detailStatus entries carry them.
            /// </summary>
            public string requestID { get; set; }
            public List<PrintResult> printStatus { get; set; }

            public class PrintResult
            {
                public string taskID { get; set; }
                public List<LogisiticsResult> detailStatus { get; set; }
            }
            public class LogisiticsResult
            {
                /// <summary>
                /// 发货单ID
                /// </summary>
                public string documentID { get; set; }
                /// <summary>
                /// success,warn,error
                /// </summary>
                public string status { get; set; }
                public string msg { get; set; }
                public string printer { get; set; }
            }
        }


    }
}
