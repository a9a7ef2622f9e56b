namespace EltaRia.Data
{
    /// <summary>
    /// 当网打印指令请求、返回类
    /// </summary>
    public class DwCommand
    {
        /// <summary>
        /// 返回基类
        /// </summary>
        public class BaseResponse
        {
            /// <summary>
            /// 指令
            /// </summary>
            public string cmd { get; set; }

            /// <summary>
            /// 请求Id
            /// </summary>

            public string requestID { get; set; }

            /// <summary>
            /// 是否成功
            /// </summary>
            public string status { get; set; }

            /// <summary>
            /// 通知信息
            /// </summary>
            public string msg { get; set; }
        }

        /// <summary>
        /// 打印指令返回
        /// </summary>
        public class PrintResponse : BaseResponse
        {
            /// <summary>  
            /// 预览链接
            /// </summary>  
            public string previewUrl { get; set; }
  
        }
    }
}
