/*
 * Holds one reply shape, AkcResponse, as plain settable properties: a code, a message and a nested
 * Result carrying logisticsNo, requestId and taskId.
 */
namespace EltaRia.Data
{
    /// <summary>
    /// 打印指令请求、返回类
    /// </summary>
    public class AkcCommand
    {
        public class AkcResponse 
        {
            public string code { get; set; }
            public string message { get; set; }
            public Result pushBackMessage { get; set; }

            public class Result
            {
                public string logisticsNo { set; get; }

                public string requestId { get; set; }

                public string taskId { get; set; }
            }
        }
    }
}
