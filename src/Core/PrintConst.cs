/*
 * Command and action strings exchanged with the print components, grouped by use.
 */
namespace EltaRia.Core
{
    /// <summary>
    /// 与打印组件往来的命令字
    /// </summary>
    public static class PrintConst
    {
        public static class PrintCmd
        {
            public const string print = "print";
            public const string setPrinter = "setPrinter";
        }

        /// <summary>
        /// Values for the action sent with a job: preview or print.
        /// </summary>
        public static class SocketPrintAction
        {
            public const string PREVIEW = "PREVIEW";
            public const string PRINT = "PRINT";
        }

        public static class WebSocketCmd
        {
            public const string notifyPrintResult = "notifyPrintResult";
        }
    }
}
