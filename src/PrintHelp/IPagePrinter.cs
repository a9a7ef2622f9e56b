/*
 * Contract for printing by page through a page event handler on given printer settings, and for
 * writing a page's bytes, returning a bool.
 */
using System;
using System.Drawing.Printing;

namespace EltaRia.PrintHelp
{
    /// <summary>
    /// 按页打印
    /// </summary>
    public interface IPagePrinter : IDisposable
    {
        void PrintPage(PrinterSettings printerSettings, PrintPageEventHandler pageEventHandler);
        bool WritePageBytes(byte[] pBytes);
    }
}
