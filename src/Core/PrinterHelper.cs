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
        public static List<string> GetPrintList()
        {
            return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }

        public static string GetDefaultPrinter()
        {
            return new PrinterSettings().PrinterName;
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
