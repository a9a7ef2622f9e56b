/*
 * Declares XHSCommand reply and request classes, closely following the shapes in CainiaoCommand.
 * Every reply derives from the nested BaseResponse, which holds only cmd. GetTaskStatusResponse
 * groups per-document results under each task, while NotifyPrintResult lists them directly. Unlike
 * CainiaoCommand, its printer settings keep forceNoPageMargins and the paper size as strings.
 */
using System.Collections.Generic;

namespace EltaRia.Data
{
    /// <summary>
    /// 小红书打印指令请求、返回类
    /// </summary>
    public class XHSCommand
    {
        /// <summary>
        /// 返回基类
        /// </summary>
        public class BaseResponse
        {
            public string cmd { get; set; }
        }

        /// <summary>
        /// 小红书打印指令返回
        /// </summary>
        public class PrintResponse : BaseResponse
        {
            /// <summary>
            /// All four fields are strings, status included, so success is judged by comparing
            /// text.
            /// </summary>
            public string requestID { get; set; }
            public string taskID { get; set; }
            public string status { get; set; }
            public string msg { get; set; }

            /// <summary>
            /// 云打印模式专用
            /// </summary>
            public string previewURL { get; set; }

            /// <summary>
            /// previewImage and previewURL are set independently of each other, and both stay null
            /// until assigned.
            /// </summary>
            public List<string> previewImage { get; set; }
        }

        /// <summary>
        /// 查询小红书打印任务结果返回类
        /// </summary>
        public class GetTaskStatusResponse : BaseResponse
        {
            public string requestID { get; set; }
            /// <summary>
            /// Each PrintResult pairs a taskID with a detailStatus list; unlike the CainiaoCommand
            /// reply, there is no top-level status or msg.
            /// </summary>
            public List<PrintResult> printStatus { get; set; }

            public class PrintResult
            {
                public string taskID { get; set; }
                public List<LogisiticsResult> detailStatus { get; set; }
            }
            /// <summary>
            /// This LogisiticsResult has printer but no detail, while the one in NotifyPrintResult
            /// below has detail but no printer; the two are separate types.
            /// </summary>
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

        /// <summary>
        /// 小红书打印结果通知
        /// </summary>
        public class NotifyPrintResult : BaseResponse
        {
            public string printer { set; get; }
            public string taskID { set; get; }
            public string taskStatus { set; get; }
            /// <summary>
            /// printStatus is a list, and unlike the CainiaoCommand class this NotifyPrintResult
            /// has no msg.
            /// </summary>
            public List<LogisiticsResult> printStatus { set; get; }
            public class LogisiticsResult
            {
                /// <summary>
                /// 发货单ID
                /// </summary>
                public string documentID { set; get; }

                public string status { set; get; }

                public string msg { set; get; }
                /// <summary>
                /// 面单详细信息对应面单信息key和value
                /// </summary>
                public string detail { set; get; }
            }
        }
        /// <summary>
        /// 指定打印机 返回类
        /// </summary>
        public class SetPrinterConfigResponse : BaseResponse
        {
            /// <summary>
            /// Adds requestID, status and msg to the inherited cmd, all three as strings.
            /// </summary>
            public string requestID { get; set; }
            public string status { get; set; }
            public string msg { get; set; }
        }

        /// <summary>
        /// 设置打印机参数
        /// </summary>
        public class SetPrinterConfigRequest
        {
            /// <summary>
            /// Separate from EltaRia.Data.SetPrinterConfigRequest and from the CainiaoCommand one;
            /// it declares cmd, requestID and version itself.
            /// </summary>
            public string cmd { get; set; }
            public string requestID { get; set; }
            public string version { get; set; }

            public PrinterConfig printer { set; get; }
            public class PrinterConfig
            {
                public string name { set; get; }
                /// <summary>
                /// The two logo flags are the only bools in this PrinterConfig, and they default to
                /// false.
                /// </summary>
                public bool needTopLogo { set; get; }
                public bool needBottomLogo { set; get; }
                public string horizontalOffset { set; get; }
                public string verticalOffset { set; get; }
                /// <summary>
                /// forceNoPageMargins is a string here, not the bool used by the CainiaoCommand
                /// PrinterConfig.
                /// </summary>
                public string forceNoPageMargins { set; get; }
                /// <summary>
                /// 纸张尺寸
                /// </summary>
                public PaperInfo paperSize { set; get; }
                public class PaperInfo
                {
                    /// <summary>
                    /// width and height are strings, so a float-based PaperInfo from CainiaoCommand
                    /// cannot be assigned here, and each class nests its own PaperInfo in any case.
                    /// </summary>
                    public string width { set; get; }
                    public string height { set; get; }
                }
            }
        }
    }

}
