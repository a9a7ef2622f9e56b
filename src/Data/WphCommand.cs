/*
 * Declares WphCommand reply classes on a BaseResponse that carries cmd, code, msg, requestID,
 * traceId and a result string. PrintResponse and PrintResponseV2 differ only in details, which is
 * a list of PrintDetailInfo in the first and a single one in the second.
 */
using System.Collections.Generic;

namespace EltaRia.Data
{
    /// <summary>
    /// 打印指令请求、返回类
    /// </summary>
    public class WphCommand
    {
        public class BaseResponse
        {
            public string cmd { get; set; }
            public string code { get; set; }
            public string msg { get; set; }
            public string requestID { get; set; }
            public string traceId { get; set; }
            public string result { get; set; }
        }

        /// <summary>
        /// 打印结果
        /// </summary>
        public class PrintResponse : BaseResponse
        {
            public string previewURL { get; set; }
            public List<PrintDetailInfo> details { get; set; }
            public class PrintDetailInfo
            {
                public string msg { get; set; }
                public string printId { get; set; }
                /// <summary>
                /// row is an int that defaults to 0, and it sits beside a string status and
                /// printId.
                /// </summary>
                public int row { get; set; }
                public string status { get; set; }
            }
        }

        /// <summary>
        /// 打印结果
        /// </summary>
        public class PrintResponseV2 : BaseResponse
        {
            public string previewURL { get; set; }
            /// <summary>
            /// Each version nests its own PrintDetailInfo, so the two are not interchangeable even
            /// though their fields are identical.
            /// </summary>
            public PrintDetailInfo details { get; set; }
            public class PrintDetailInfo
            {
                public string msg { get; set; }
                public string printId { get; set; }
                public int row { get; set; }
                public string status { get; set; }
            }
        }

        /// <summary>
        /// SetPrinterResponse adds nothing to BaseResponse.
        /// </summary>
        public class SetPrinterResponse : BaseResponse
        {


        }
    }
}
