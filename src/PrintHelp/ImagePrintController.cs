using System;
using System.Drawing.Printing;
using System.Reflection;
  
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
            else if (graphicsContext != null)
            {
                // Mono keeps the open job in the event arguments, not in the controller, so a
                // later document is handed the first one's. Mono then draws the new document with
                // a Graphics of its own on the same context; the previous one must not be
                // finalized, which would free the context under the job.
                var context = graphicsContext.GetValue(this._printEventArgs);
                var g = context.GetType().GetProperty("Graphics", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context);
                GC.SuppressFinalize(g);
                graphicsContext.SetValue(e, context);
            }
        }

        private static readonly PropertyInfo graphicsContext = typeof(PrintEventArgs).GetProperty("GraphicsContext", BindingFlags.Instance | BindingFlags.NonPublic);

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
