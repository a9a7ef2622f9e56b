/*
 * Declares property-only classes for CainiaoCommand replies and one request, with no logic of
 * their own. The five classes deriving from the nested BaseResponse get their cmd property from
 * it, and each nests its own result types. Same-named types such as LogisiticsResult in different
 * classes are therefore distinct and cannot be assigned to one another. NotifyPrintResult and
 * NotifyPrintResultV2 differ only in whether printStatus is a list or a single object.
 * SetPrinterConfigRequest nests a PrinterConfig whose paper size is held as a float width and
 * height.
 */
using System.Collections.Generic;

namespace EltaRia.Data
{
    /// <summary>
    /// 菜鸟打印指令请求、返回类
    /// </summary>
    public class CainiaoCommand
    {
        /// <summary>
        /// 返回基类
        /// </summary>
        public class BaseResponse
        {
            /// <summary>
            /// Nested types below that derive from BaseResponse bind to this nested class, not to
            /// EltaRia.Data.BaseResponse, because the enclosing class's member is found first.
            /// </summary>
            public string cmd { get; set; }
        }
        /// <summary>
        /// 打印指令返回
        /// </summary>
        public class PrintResponse : BaseResponse
        {
            /// <summary>
            /// status is text rather than a bool, so any success check on it is a string
            /// comparison.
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

            /// <summary>
            /// responses nests one level further, since each Result carries its own list of urls.
            /// </summary>
            public List<Result> responses { get; set; }

            public class Result
            {
                public List<string> urls { get; set; }
            }
        }

        /// <summary>
        /// 查询打印任务结果返回类
        /// </summary>
        public class GetTaskStatusResponse : BaseResponse
        {
            public string msg { get; set; }
            public string status { get; set; }
            public string requestID { get; set; }
            /// <summary>
            /// printStatus groups results by task: each PrintResult pairs a taskID with a
            /// detailStatus list whose entries each carry a documentID.
            /// </summary>
            public List<PrintResult> printStatus { get; set; }

            public class PrintResult
            {
                public string taskID { get; set; }
                public List<LogisiticsResult> detailStatus { get; set; }
            }
            /// <summary>
            /// This LogisiticsResult is a separate type from the one in NotifyPrintResult and lacks
            /// the detail property that one has.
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
        /// 菜鸟打印结果通知 请求、返回类
        /// </summary>
        public class NotifyPrintResult : BaseResponse
        {
            public string printer { set; get; }
            public string taskID { set; get; }
            public string taskStatus { set; get; }

            public string msg { set; get; }

            /// <summary>
            /// printStatus is a list here but a single object in NotifyPrintResultV2, so code
            /// reading both has to handle each shape separately.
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

                public string detail { set; get; }

                public string printer { get; set; }
            }
        }

        /// <summary>
        /// 菜鸟打印结果通知 请求、返回类
        /// </summary>
        public class NotifyPrintResultV2 : BaseResponse
        {
            public string printer { set; get; }
            public string taskID { set; get; }
            public string taskStatus { set; get; }
            public string msg { set; get; }

            /// <summary>
            /// This is a single LogisiticsResult rather than a list; its nested type has the same
            /// five properties as NotifyPrintResult's but is a different type.
            /// </summary>
            public LogisiticsResult printStatus { set; get; }

            public class LogisiticsResult
            {
                /// <summary>
                /// 发货单ID
                /// </summary>
                public string documentID { set; get; }

                public string status { set; get; }

                public string msg { set; get; }

                public string detail { set; get; }

                public string printer { get; set; }
            }
        }

        /// <summary>
        /// 指定打印机 返回类
        /// </summary>
        public class SetPrinterConfigResponse : BaseResponse
        {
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
            /// Separate from EltaRia.Data.SetPrinterConfigRequest: this one declares cmd, requestID
            /// and version itself instead of deriving from BaseRequest.
            /// </summary>
            public string cmd { get; set; }
            public string requestID { get; set; }
            public string version { get; set; }

            /// <summary>
            /// Its shape matches the PrinterConfig in EltaRia.Data.SetPrinterConfigRequest, but the
            /// two are distinct types and values must be copied field by field between them.
            /// </summary>
            public PrinterConfig printer { set; get; }

            public class PrinterConfig
            {
                public string name { set; get; }

                /// <summary>
                /// needTopLogo and needBottomLogo default to false when not set.
                /// </summary>
                public bool needTopLogo { set; get; }

                public bool needBottomLogo { set; get; }

                ///printer.horizontalOffset	菜鸟打印控件传入，有偏移量时生效 “printer.horizontalOffset”:“10“ 打印内容向右偏移10mm

                public string horizontalOffset { set; get; }

                ///printer.verticalOffset	菜鸟打印控件传入，有偏移量时生效 “printer.verticalOffset”:“-10”  打印内容向上偏移10mm

                public string verticalOffset { set; get; }

                ///printer.forceNoPageMargins	目前仅电子面单模板生效，为true时表示支持无边距打印 默认false为普通面单，支持无边距打印的面单才可以打印，如果打印获取值不对，请与菜鸟打印组件对应开发同学沟通。

                public bool forceNoPageMargins { set; get; }

                /// 纸张尺寸
                /// printer.paperSize	打印组件打印配置纸张尺寸信息如果配置了此参数，则优先读取重新设置打印机的厂商驱动，请确保该配置值与后续云打印接口返回的打印机纸张宽高信息一致。(测试环境单位为厘米，生产环境是毫米)paperSize示例：      “printer.paperSize”:{“width”:“10”,“height”:“15”}

                public PaperInfo paperSize { set; get; }

                /// <summary>
                /// Here width and height are float, whereas SPHCommand and XHSCommand keep them as
                /// strings, so a PaperInfo built for one cannot be assigned to the other.
                /// </summary>
                public class PaperInfo
                {
                    public float width { set; get; }
                    public float height { set; get; }
                }
            }
        }
    }

}
