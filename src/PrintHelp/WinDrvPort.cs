/*
 * Declares the winspool.drv spooler functions, with helpers that send a buffer, file or string to
 * a named printer as one RAW document of one page. Every helper ends in SendBytesToPrinter(string,
 * IntPtr, int). It runs OpenPrinter, StartDocPrinter, StartPagePrinter and WritePrinter, then
 * unwinds with EndPagePrinter, EndDocPrinter and ClosePrinter, taking each step only if the one
 * before it succeeded. The helpers copy their data into CoTaskMem first and free it after the
 * send. RawPagePrinter uses the same imports but keeps a document open across pages.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace EltaRia.PrintHelp
{
    public class WinDrvPort
    {
        /// <summary>
        /// Laid out as the spooler's level-1 document info: name, output file and data type, all as
        /// ANSI strings. The callers shown leave pOutputFile null and set the type to RAW, so the
        /// bytes reach the printer without driver rendering.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after any of these
        /// calls.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, 
             ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, 
             ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, 
             ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);
        /// <summary>
        /// ANSI entry points, matching the LPStr marshalling of the name and of DOCINFOA.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi,
             ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, 
             out IntPtr hPrinter, IntPtr pd);

        /// <summary>
        /// Level 1 tells the spooler that di is a DOCINFOA.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, 
             ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, 
             [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, 
             ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// dwWritten reports how many bytes the spooler took; the callers shown look only at the
        /// return value.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, 
             ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        /// <summary>
        /// 向打印机发送Byte 类型数据
        /// </summary>
        /// <param name="strPrinterName">打印机名称</param>
        /// <param name="cmdBytes">输入数据</param>
        public static bool SendBytesToPrinter(string strPrinterName, byte[] cmdBytes)
        {
            IntPtr pUnmanagedBytes = new IntPtr(0);
            int nLength = cmdBytes.Length;
            pUnmanagedBytes = Marshal.AllocCoTaskMem(nLength);
            Marshal.Copy(cmdBytes, 0, pUnmanagedBytes, nLength);
            // The pointer overload does the spooler work, and the buffer is freed once it returns.
            bool bSuccess = SendBytesToPrinter(strPrinterName, pUnmanagedBytes, nLength);
            Marshal.FreeCoTaskMem(pUnmanagedBytes);
            return bSuccess;
        }

        /// <summary>
        /// 向打印机发送Byte 类型数据
        /// </summary>
        /// <param name="strPrinterName">打印机名称</param>
        /// <param name="pBytes">输入数据</param>
        /// <param name="dwCount">输入数据长度</param>
        public static bool SendBytesToPrinter(string strPrinterName, IntPtr pBytes, int dwCount)
        {
            Int32 dwError = 0, dwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            DOCINFOA di = new DOCINFOA();
            bool bSuccess = false;

            di.pDocName = "Document";
            di.pDataType = "RAW";
            // Normalize applies Unicode form C to the name before it is marshalled as ANSI.
            if (OpenPrinter(strPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write your printer-specific bytes to the printer.
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        // Each End or Close call pairs with a Start or Open that succeeded, so a
                        // failure at any step still unwinds whatever was opened.
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            // If you did not succeed, GetLastError may give you a clue as to why. 
            if (bSuccess == false)
            {
                dwError = Marshal.GetLastWin32Error();
            }

            // Returns true only when WritePrinter succeeded; a failure to open or start returns
            // false.
            return bSuccess;
        }

        /// <summary>
        /// 向打印机发送文件
        /// </summary>
        /// <param name="strPrinterName">打印机名称</param>
        /// <param name="strFileName">文件全路径</param>
        public static bool SendFileToPrinter(string strPrinterName, string strFileName)
        {
            // The whole file is read into memory; Convert.ToInt32 throws for files of more than
            // int.MaxValue bytes.
            using (var fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
            {
                var binaryReader = new BinaryReader(fs);
                IntPtr pUnmanagedBytes = new IntPtr(0);
                int nLength = Convert.ToInt32(fs.Length);
                byte[] cmdBytes = binaryReader.ReadBytes(nLength);
                pUnmanagedBytes = Marshal.AllocCoTaskMem(nLength);
                Marshal.Copy(cmdBytes, 0, pUnmanagedBytes, nLength);
                var bSuccess = SendBytesToPrinter(strPrinterName, pUnmanagedBytes, nLength);
                Marshal.FreeCoTaskMem(pUnmanagedBytes);
                return bSuccess;
            }
        }

        /// <summary>
        /// 向打印机发送字符串
        /// </summary>
        /// <param name="strPrinterName">打印机名称</param>
        /// <param name="strString">发送的字符</param>
        public static bool SendStringToPrinter(string strPrinterName, string strString)
        {
            // The count leaves out the terminating null that StringToCoTaskMemAnsi adds, so only
            // the string's own bytes are sent: "AB" sends 2 bytes.
            int nLength = Encoding.Default.GetByteCount(strString);
            IntPtr pUnmanagedBytes = Marshal.StringToCoTaskMemAnsi(strString);
            var bSuccess = SendBytesToPrinter(strPrinterName, pUnmanagedBytes, nLength);
            Marshal.FreeCoTaskMem(pUnmanagedBytes);
            return bSuccess;
        }
    }
}
