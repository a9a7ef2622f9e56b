/*
 * Sends raw bytes through the Windows spooler. The first PrintPage for a printer name opens that
 * printer, starts one RAW document with one page and stores the handle; later calls for that name
 * reuse it, so all pages land in one document. PrintPage makes that handle current and runs the
 * handler at once, and WritePageBytes writes to whichever handle is current, so each write must
 * follow its PrintPage. Dispose ends the page and the document and closes every stored handle.
 */
using EltaRia.Core;
using System;
using System.Collections;
using System.Drawing.Printing;
using System.Runtime.InteropServices;                  

namespace EltaRia.PrintHelp
    {
        public class RawPagePrinter : IPagePrinter, IDisposable
        {
            private readonly Hashtable _htPrints = new Hashtable();
            /// <summary>
            /// Handle used by WritePageBytes; each PrintPage resets it, and it is zero when opening
            /// failed.
            /// </summary>
            private IntPtr _hPrinter;
            public void PrintPage(PrinterSettings printerSettings, PrintPageEventHandler pageEventHandler)
            {
                if (this._htPrints[printerSettings.PrinterName] == null)
                {
                    IntPtr printer;
                    WinDrvPort.DOCINFOA docinfoa = new WinDrvPort.DOCINFOA();
                    docinfoa.pDocName = "Printer Command";
                    docinfoa.pDataType = "RAW";
                    // If OpenPrinter, StartDocPrinter or StartPagePrinter fails, nothing is stored,
                    // so the next call for that printer tries again, and this page's bytes go to
                    // no printer rather than to one opened before.
                    this._hPrinter = IntPtr.Zero;
                    if (WinDrvPort.OpenPrinter(printerSettings.PrinterName, out printer, IntPtr.Zero))
                    {
                        bool isStatus = WinDrvPort.StartDocPrinter(printer, 1, docinfoa) && WinDrvPort.StartPagePrinter(printer);
                        if (isStatus)
                        {
                            this._htPrints.Add(printerSettings.PrinterName, printer);
                            this._hPrinter = printer;
                        }
                        else
                        {
                            WinDrvPort.ClosePrinter(printer);
                        }
                        // Reports to the console whether the document and page were started.
                        Console.WriteLine(isStatus);
                    }
                }
                else
                {
                    this._hPrinter = (IntPtr)this._htPrints[printerSettings.PrinterName];
                }
                // Sender and arguments are null because the handler is expected to call
                // WritePageBytes rather than draw.
                pageEventHandler(null, null);
            }

            public bool WritePageBytes(byte[] pBytes)
            {
                int dwWritten = 0;
                int dwCount = pBytes.Length;
                // The bytes are copied to unmanaged memory for the call and freed right after the
                // write.
                var pUnmanagedBytes = Marshal.AllocCoTaskMem(dwCount);
                Marshal.Copy(pBytes, 0, pUnmanagedBytes, dwCount);
                var bSuccess = WinDrvPort.WritePrinter(_hPrinter, pUnmanagedBytes, dwCount, out dwWritten);
                Marshal.FreeCoTaskMem(pUnmanagedBytes);
                if (!bSuccess)
                {
                    // SetLastError on the import keeps the spooler's error code readable here.
                    Console.WriteLine(Marshal.GetLastWin32Error());
                }
                return bSuccess;
            }

            public void Dispose()
            {
                try
                {
                    foreach (var obj in this._htPrints.Values)
                    {
                        var printer = (IntPtr)obj;
                        // Each handle is ended in the reverse order of its start.
                        WinDrvPort.EndPagePrinter(printer);
                        WinDrvPort.EndDocPrinter(printer);
                        WinDrvPort.ClosePrinter(printer);
                    }
                }
                catch { }
            }
        }
    }
