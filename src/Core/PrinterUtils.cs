/*
 * Reads a printer's state from the local CUPS library and reports it as a queue-status number or a
 * Chinese label. GetPrinterStatusInt asks CUPS for the named destination, reads its printer-state
 * and printer-state-reasons options, reduces them to one number and frees the destination.
 * GetPrinterStatus turns that number into text.
 */
using System;
using System.Runtime.InteropServices;

namespace EltaRia.Core
{
    /// <summary>
    /// 打印机状态，取值同打印队列状态标志：0 就绪，1 暂停，8 卡纸，16 缺纸，128 脱机，1024 打印中，4096 不可用。
    /// 状态由本机 CUPS 读取。
    /// </summary>
    public static class PrinterUtils
    {
        /// <summary>
        /// Mirrors the field order of the CUPS cups_dest_t struct, so PtrToStructure can read the
        /// returned pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CupsDest
        {
            public IntPtr name;
            public IntPtr instance;
            public int isDefault;
            public int numOptions;
            public IntPtr options;
        }

        [DllImport("libcups.so.2")]
        private static extern IntPtr cupsGetNamedDest(IntPtr http, string name, string instance);

        [DllImport("libcups.so.2")]
        private static extern IntPtr cupsGetOption(string name, int numOptions, IntPtr options);

        [DllImport("libcups.so.2")]
        private static extern void cupsFreeDests(int numDests, IntPtr dests);

        public static int GetPrinterStatusInt(string printerName)
        {
            // A null connection uses the default CUPS server. An unknown printer gives a null
            // pointer, which is reported as 4096.
            IntPtr dest = cupsGetNamedDest(IntPtr.Zero, printerName, null);
            if (dest == IntPtr.Zero)
            {
                return 4096;
            }
            try
            {
                var d = Marshal.PtrToStructure<CupsDest>(dest);
                // printer-state is the IPP state number as text: 3 idle, 4 processing, 5 stopped.
                // A missing option gives null, which falls through to 0.
                string state = Marshal.PtrToStringAnsi(cupsGetOption("printer-state", d.numOptions, d.options));
                string reasons = Marshal.PtrToStringAnsi(cupsGetOption("printer-state-reasons", d.numOptions, d.options)) ?? "";
                // Reasons are checked before state, in this order. For example, a stopped printer
                // whose reasons contain media-empty reports 16, not 1.
                if (reasons.Contains("media-jam")) return 8;
                if (reasons.Contains("media-empty") || reasons.Contains("media-needed")) return 16;
                if (reasons.Contains("offline")) return 128;
                if (state == "5") return 1;
                if (state == "4") return 1024;
                return 0;
            }
            finally
            {
                // cupsGetNamedDest returned a single destination, so exactly one is freed.
                cupsFreeDests(1, dest);
            }
        }

        /// <summary>
        /// 4096 and any other unlisted number fall to the default label.
        /// </summary>
        public static string GetPrinterStatus(string printerName)
        {
            switch (GetPrinterStatusInt(printerName))
            {
                case 0: return "就绪";
                case 1: return "已暂停";
                case 8: return "卡纸";
                case 16: return "缺纸";
                case 128: return "脱机";
                case 1024: return "正在打印";
                default: return "不可用";
            }
        }
    }
}
