/*
 * Keeps one page printer at a time, chosen by the last format printed: RawPagePrinter for EPL and
 * EPL2, ImagePagePrinter for any other. A change of format disposes the current printer, which
 * ends its open jobs; pages in the same format reuse it and join its jobs. Dispose ends the jobs
 * and resets the format.
 */
using System;
using System.Drawing.Printing;

namespace EltaRia.PrintHelp
{

    public class PrintManager : IDisposable
    {
        private string _lastImageType;
        private IPagePrinter _PagePrinter;

        public void PrintPage(string imageType, PrinterSettings printerSettings, PrintPageEventHandler pageEventHandler)
        {
            if (this._lastImageType != imageType)
            {
                if (this._PagePrinter != null)
                {
                    this._PagePrinter.Dispose();
                }
                if (imageType == "EPL" || imageType == "EPL2")
                {
                    this._PagePrinter = new RawPagePrinter();
                }
                else
                {
                    this._PagePrinter = new ImagePagePrinter();
                }
                this._lastImageType = imageType;
            }
            this._PagePrinter.PrintPage(printerSettings, pageEventHandler);
        }

        public bool WritePageBytes(byte[] pBytes)
        {
            // Returns false before any page has been printed; otherwise the current printer
            // decides, and ImagePagePrinter throws.
            return this._PagePrinter != null && this._PagePrinter.WritePageBytes(pBytes);
        }

        public void Dispose()
        {
            if (this._PagePrinter != null)
            {
                // Ending the job reads its page settings, which Mono checks against the installed printers.
                lock (Core.PrinterHelper.PrinterListLock) this._PagePrinter.Dispose();
                this._PagePrinter = null;
            }
            this._lastImageType = null;
        }
    }
}
