/*
 * Command words sent between this program and the ERP side over WebSocket, kept as string
 * constants.
 */
namespace EltaRia.Core
{
    /// <summary>
    /// 与 ERP 往来的命令字
    /// </summary>
    public static class CommonConst
    {
        public static class WebSocketCmd
        {
            public const string print = "print";
            public const string setPrinterConfig = "setPrinterConfig";
        }
    }
}
