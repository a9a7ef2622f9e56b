/*
 * Print command words, as enum members whose names are the command strings.
 */
namespace EltaRia.Core
{
    /// <summary>
    /// 打印命令，名称即命令字
    /// </summary>
    public enum PrintCmd
    {
        print,
        notifyPrintResult,
        setPrinterConfig
    }
}
