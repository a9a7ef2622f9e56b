/*
 * Holds one reply class whose Cmd and requestId are cased differently from the cmd and requestID
 * used by the other command classes.
 */
namespace EltaRia.Data
{
    /// <summary>
    /// 华为打印指令请求、返回类
    /// </summary>
    public class HuaWeiCommand
    {
        public class PrintResponse
        {
            public string resultCode { get; set; }

            public string resultInfo { get; set; }

            public string Cmd { get; set; }

            public string requestId { get; set; }

        }
    }
}
