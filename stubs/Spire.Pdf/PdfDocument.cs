// Stand-in for Spire.Pdf (no registry serves it): the members BasePrintService.StartPrint names. That
// method is on no job's path, so this plain stand-in opens no PDF and refuses to render one.
using System;
using System.Drawing;

namespace Spire.Pdf
{
    public class PdfDocument : IDisposable
    {
        public PdfPageCollection Pages { get; } = new PdfPageCollection();

        public void LoadFromFile(string fileName)
        {
        }

        public Image SaveAsImage(int pageIndex, Graphics.PdfImageType type, int dpiX, int dpiY)
        {
            throw new NotSupportedException("Spire.Pdf stand-in: no rendering");
        }

        public void Dispose()
        {
        }
    }

    public class PdfPageCollection
    {
        public int Count { get; }
    }
}

namespace Spire.Pdf.Graphics
{
    public enum PdfImageType
    {
        Bitmap
    }
}
