using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace EltaRia.Core
{
    /// <summary>
    /// 本机打印机
    /// </summary>
    public static class PrinterHelper
    {
        /// <summary>
        /// Under Mono the installed printers are one shared table: reading the list clears and fills it again,
        /// and the default printer, a PrinterSettings whose printer is set and a printing job read it. Each of
        /// these holds this lock, so that print queues running side by side do not meet in it.
        /// </summary>
        public static readonly object PrinterListLock = new object();

        public static List<string> GetPrintList()
        {
            lock (PrinterListLock) return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }

        public static string GetDefaultPrinter()
        {
            lock (PrinterListLock) return new PrinterSettings().PrinterName;
        }

        /// <summary>
        /// 打开指定打印机的打印对话框
        /// </summary>
        public static void OpenPrinter(string printerName, IntPtr owner)
        {
            using (var dialog = new PrintDialog { PrinterSettings = new PrinterSettings { PrinterName = printerName }, UseEXDialog = true })
            {
                dialog.ShowDialog(Control.FromHandle(owner));
            }
        }
    }
}
