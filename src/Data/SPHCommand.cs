/*
 * Declares SPHCommand reply and request classes. Its BaseResponse names the command field command
 * rather than cmd, and adds a requestID that every class deriving from it inherits. PrintResponse
 * and NotifyPrintResult share the same fields, each with its own nested LogisticsResult.
 * SetPrinterConfigRequest keeps the offsets, forceNoPageMargins and the paper width and height as
 * strings.
 */
using System.Collections.Generic;

namespace EltaRia.Data
{
    /// <summary>
    /// 打印指令请求、返回类
    /// </summary>
    public class SPHCommand
    {
        /// <summary>
        /// 返回基类
        /// </summary>
        public class BaseResponse
        {
            public string command { get; set; }
            public string requestID { get; set; }
        }
        /// <summary>
        /// 打印指令返回
        /// </summary>
        public class PrintResponse : BaseResponse
        {
            public List<LogisticsResult> results { get; set; }

            public class LogisticsResult
            {
                public string taskID { get; set; }
                /// <summary>
                /// success is a real bool that defaults to false when unset, with failureReason as
                /// free text beside it.
                /// </summary>
                public bool success { get; set; }
                public string failureReason { get; set; }
                public string ewaybillOrderID { get; set; }
            }
        }

        /// <summary>
        /// 打印结果通知
        /// </summary>
        public class NotifyPrintResult : BaseResponse
        {
            public List<LogisticsResult> results { set; get; }

            public class LogisticsResult
            {
                public string taskID { get; set; }

                public bool success { get; set; }

                public string failureReason { get; set; }

                public string ewaybillOrderID { get; set; }

            }

        }

        /// <summary>
        /// SPH打印机 返回类
        /// </summary>
        public class SetPrinterConfigResponse : BaseResponse
        {
            /// <summary>
            /// Adds status and msg to the inherited command and requestID.
            /// </summary>
            public string status { get; set; }
            public string msg { get; set; }
        }

        /// <summary>
        /// 设置打印机参数
        /// </summary>
        public class SetPrinterConfigRequest
        {
            public string cmd { get; set; }
            public string requestID { get; set; }
            public string version { get; set; }
            public PrinterConfig printer { set; get; }
            public class PrinterConfig
            {
                public string name { set; get; }
                public bool needTopLogo { set; get; }
                public bool needBottomLogo { set; get; }
                public string horizontalOffset { set; get; }
                public string verticalOffset { set; get; }
                /// <summary>
                /// forceNoPageMargins is a string here, whereas the CainiaoCommand PrinterConfig
                /// uses a bool.
                /// </summary>
                public string forceNoPageMargins { set; get; }
                /// <summary>
                /// 纸张尺寸
                /// </summary>
                public PaperInfo paperSize { set; get; }
                public class PaperInfo
                {
                    /// <summary>
                    /// Paper width and height are strings, unlike the float pair in CainiaoCommand.
                    /// </summary>
                    public string width { set; get; }
                    public string height { set; get; }
                }
            }
        }
    }

}
