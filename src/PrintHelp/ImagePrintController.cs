using System;
using System.Drawing.Printing;
  
namespace EltaRia.PrintHelp
{
    /// <summary>
    /// Starts the job only for the first document and ends it only in Dispose, so pages from later
    /// documents go into the job the first one started.
    /// </summary>
    public class ImagePrintController : StandardPrintController, IDisposable
    {
        private PrintDocument _document;
        private PrintEventArgs _printEventArgs;

        public override void OnStartPrint(PrintDocument document, PrintEventArgs e)
        {
            if (this._document == null)
            {
                base.OnStartPrint(document, e);
                this._document = document;
                this._printEventArgs = e;
            }
        }

        public override void OnEndPrint(PrintDocument document, PrintEventArgs e)
        {
        }

        public void Dispose()
        {
            if (this._document != null && this._printEventArgs != null)
            {
                base.OnEndPrint(this._document, this._printEventArgs);
            }
        }
    }
}
