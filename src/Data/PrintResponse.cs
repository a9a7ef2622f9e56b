using EltaRia.Core;
using System.Collections.Generic;

namespace EltaRia.Data
{
    /// <summary>
    /// 基础返回基类
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        /// 当前类使用指令
        /// </summary>
        public string cmd { get; set; }

        /// <summary>
        /// 当前打印平台
        /// </summary>
        public PrintPlatEnums printPlat { get; set; }

        /// <summary>
        /// 多个打印任务的分组id
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// 打印任务是否成功
        /// </summary>
        public bool isSuccess { get; set; }

        /// <summary>
        /// 返回消息
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 返回代码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 平台返回的数据
        /// </summary>
        public string PlatResponse { get; set; }
    }

    /// <summary>
    /// 返回数据基类
    /// </summary>
    public class PrintResponse : BaseResponse
    {
        public PrintResponse()
        {
        }
        /// <summary>
        /// 打印任务id
        /// </summary>
        public string taskID { get; set; }

        /// <summary>
        /// 预览文件路径
        /// </summary>
        public string previewFile { get; set; }

        /// <summary>
        /// 预览http路径
        /// </summary>
        public string previewURL { get; set; }

        /// <summary>
        /// 预览文件Base64
        /// </summary>
        public string previewData { get; set; }

        /// <summary>
        /// 物流返回的信息
        /// </summary>
        public List<LogiticsResult> logisticsResults { get; set; }
        /// <summary>
        /// PrintResponse, GetPrintResponse and NotifyPrintResponse each declare their own
        /// LogiticsResult, so these are three distinct types with different fields.
        /// </summary>
        public class LogiticsResult
        {
            /// <summary>
            /// No billId or seq here, unlike NotifyPrintResponse.LogiticsResult.
            /// </summary>
            public string tradeId { get; set; }

            public string storageId { get; set; }
            /// <summary>
            /// 物流单号
            /// </summary>
            public string logisticsNo { get; set; }

            /// <summary>
            /// 是否成功
            /// </summary>
            public bool isSuccess { get; set; }

            /// <summary>
            /// 返回消息
            /// </summary>
            public string message { get; set; }

            /// <summary>
            /// 当前打印结果
            /// </summary>
            public PrintStatus status { get; set; }

        }

        /// <summary>
        /// 打印结果
        /// </summary>
        public PrintResultStatus status { get; set; }
    }

    /// <summary>
    /// 获取打印结果类
    /// </summary>
    public class GetPrintRequest : BaseRequest
    {


    }
    /// <summary>
    /// Each GetPrintRequest has only BaseRequest fields, so a lookup is identified by cmd, state,
    /// printPlat and version alone.
    /// </summary>
    public class GetPrintsRequest : BaseRequest
    {
        public List<GetPrintRequest> taskList { get; set; }
    }

    public class GetPrintsResponse : BaseResponse
    {
        public List<GetPrintResponse> taskResults { get; set; }
    }

    public class GetPrintResponse : BaseResponse
    {
        /// <summary>
        /// The task result is a PrintResultStatus, while each entry's status is a PrintStatus.
        /// </summary>
        public PrintResultStatus status { get; set; }

        public List<LogiticsResult> logisticsResults { get; set; }

        public class LogiticsResult
        {
            /// <summary>
            /// Each entry has its own state, separate from the one the response inherits from
            /// BaseResponse.
            /// </summary>
            public string state { get; set; }

            /// <summary>
            /// 物流单号
            /// </summary>
            public string logisticsNo { get; set; }

            /// <summary>
            /// 是否成功
            /// </summary>
            public bool isSuccess { get; set; }

            /// <summary>
            /// 返回消息
            /// </summary>
            public string message { get; set; }

            /// <summary>
            /// 当前打印结果
            /// </summary>
            public PrintStatus status { get; set; }
        }
    }

    /// <summary>
    /// 消息回调中心平台同步打印结果通知的消息基类
    /// </summary>
    public class NotifyPrintRequest
    {
        /// <summary>
        /// 接入打印的渠道
        /// </summary>
        public PrintPlatEnums printPlat { get; set; }

        /// <summary>
        /// Json字符串数据 各平台有自己的数据格式
        /// </summary>
        public string notifyData { get; set; }
    }

    /// <summary>
    /// Mirrors PrintResponse but has no taskID, and its LogiticsResult adds seq, billId and a
    /// per-entry printPlat.
    /// </summary>
    public class NotifyPrintResponse : BaseResponse
    {

        /// <summary>
        /// 通知的打印数据，可能已打印，也可能没有打印 
        /// </summary>
        public string previewData { get; set; }

        /// <summary>
        /// 通知的打印数据，可能已打印，也可能没有打印 
        /// </summary>
        public string previewFile { get; set; }

        /// <summary>
        /// 打印预览地址
        /// </summary>
        public string previewURL { get; set; }

        /// <summary>
        /// 物流返回的信息
        /// </summary>
        public List<LogiticsResult> logisticsResults { get; set; }
        public class LogiticsResult
        {
            /// <summary>
            /// Per-entry platform, in addition to the printPlat the whole response inherits from
            /// BaseResponse.
            /// </summary>
            public PrintPlatEnums printPlat { get; set; }

            /// <summary>
            /// 同一个打印任务会指定多个物流信息
            /// </summary>
            public int seq { get; set; }

            /// <summary>
            /// 物流单号
            /// </summary>
            public string logisticsNo { get; set; }

            /// <summary>
            /// 物流平台的交易号，各平台的概念不一样
            /// </summary>
            public string tradeId { get; set; }

            /// <summary>
            /// 物流平台的面单号，各平台的概念不一样
            /// </summary>
            public string billId { get; set; }

            /// <summary>
            /// 物流平台的货主Id，各平台的概念不一样
            /// </summary>
            public string storageId { get; set; }

            /// <summary>
            /// 是否成功
            /// </summary>
            public bool isSuccess { get; set; }

            /// <summary>
            /// 返回消息
            /// </summary>
            public string message { get; set; }

            /// <summary>
            /// 当前打印结果
            /// </summary>
            public PrintStatus status { get; set; }
        }


        /// <summary>
        /// 打印结果
        /// </summary>
        public PrintResultStatus status { get; set; }

        /// <summary>
        /// Same names as on PrintRequest, so the values can be copied across one to one.
        /// </summary>
        public string companyId { get; set; }

        public string operatorId { get; set; }

        public string source { get; set; }
    }

    /// <summary>
    /// 获取打印机返回类
    /// </summary>
    public class GetPrintersResponse : BaseResponse
    {
        /// <summary>
        /// Only the name is returned for each printer.
        /// </summary>
        public class Printer
        {
            public string name { get; set; }
        }

        /// <summary>
        /// A printer name string, not a Printer entry; compare it with printers[].name.
        /// </summary>
        public string defaultPrinter { get; set; }

        /// <summary>
        /// 打印机列表
        /// </summary>
        public List<Printer> printers { get; set; }
    }

    /// <summary>
    /// 指定打印机
    /// </summary>
    public class SetPrinterConfigRequest : BaseRequest
    {
        /// <summary>
        /// This is the type of PrintRequest.configRequest; the same-named nested classes in
        /// CainiaoCommand, XHSCommand and SPHCommand are separate types.
        /// </summary>
        public  PrinterConfig printer { get; set; }

        public class PrinterConfig
        {
            public string name { set; get; }

            /// <summary>
            /// needTopLogo and needBottomLogo default to false when the key is absent.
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

            public class PaperInfo
            {
                /// <summary>
                /// Floats; a missing key leaves 0, which cannot be told apart from an explicit 0.
                /// </summary>
                public float width { set; get; }
                public float height { set; get; }
            }
        }

    }

    /// <summary>
    /// Adds no members; the reply uses only BaseResponse fields.
    /// </summary>
    public class SetPrinterConfigResponse : BaseResponse
    {

    }

    public class StartPrintAppRequest : BaseRequest
    {
        public List<PrintPlatEnums> PrintPlats { get; set; }
    }

    /// <summary>
    /// Pdf合并请求
    /// </summary>
    public class PdfMergeRequest : BaseRequest
    {
        /// <summary>
        /// Pdf合并请求地址集合
        /// </summary>
        public List<string> pdfs { get; set; }
    }

    /// <summary>
    /// Pdf合并返回
    /// </summary>
    public class PdfMergeResponse : BaseResponse
    {
        /// <summary>
        /// 合并后的Pdf文件路径
        /// </summary>
        public string pdfLocation { get; set; }
    }

    #region 系统消息基类

    public class GetMacAddressResponse : BaseResponse
    {
        public string macAddress { get; set; }
    }

    public class GetVersionResponse : BaseResponse
    {
        /// <summary>
        /// Unrelated to BaseRequest.version; this type derives from BaseResponse, which has no
        /// version field.
        /// </summary>
        public string version { get; set; }
    }
    #endregion
}
