// Stand-in for PdfiumViewer (no registry serves it): the members the print assistant's PrintHelper calls,
// over the pdfium library of the served bblanchon.PDFium.Linux package. pdfium is not thread-safe, so every
// call holds one lock.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    public enum PdfRotation
    {
        Rotate0,
        Rotate90,
        Rotate180,
        Rotate270
    }

    /// <summary>
    /// This stub defines only three flags, while PdfiumViewer's PdfRenderFlags has more, such as
    /// Grayscale and Transparent.
    /// </summary>
    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        Annotations = 0x01,
        ForPrinting = 0x800
    }

    public class PdfDocument : IDisposable
    {
        private static readonly object pdfium = new object();
        private static bool initialized;
        private IntPtr document;
        private IntPtr data;

        public int PageCount { get; private set; }

        /// <summary>
        /// Page sizes in points, refreshed after a rotation.
        /// </summary>
        public IList<SizeF> PageSizes { get; private set; }

        private PdfDocument()
        {
        }

        public static PdfDocument Load(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var pdf = new PdfDocument();
            lock (pdfium)
            {
                if (!initialized)
                {
                    Native.FPDF_InitLibrary();
                    initialized = true;
                }
                pdf.data = Marshal.AllocHGlobal((int)bytes.Length);
                Marshal.Copy(bytes.GetBuffer(), 0, pdf.data, (int)bytes.Length);
                pdf.document = Native.FPDF_LoadMemDocument(pdf.data, (int)bytes.Length, null);
                if (pdf.document == IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pdf.data);
                    // This stub throws IOException for a file pdfium cannot open, where
                    // PdfiumViewer throws its PdfException.
                    throw new IOException("Cannot open the PDF (pdfium error " + Native.FPDF_GetLastError() + ")");
                }
                pdf.PageCount = Native.FPDF_GetPageCount(pdf.document);
                pdf.ReadPageSizes();
            }
            return pdf;
        }

        private void ReadPageSizes()
        {
            var sizes = new List<SizeF>();
            for (int i = 0; i < PageCount; i++)
            {
                Native.FPDF_GetPageSizeByIndex(document, i, out double width, out double height);
                sizes.Add(new SizeF((float)width, (float)height));
            }
            PageSizes = sizes;
        }

        /// <summary>
        /// Sets the page's rotation (not added to the one it has).
        /// </summary>
        public void RotatePage(int page, PdfRotation rotation)
        {
            lock (pdfium)
            {
                IntPtr handle = Native.FPDF_LoadPage(document, page);
                Native.FPDFPage_SetRotation(handle, (int)rotation);
                Native.FPDF_ClosePage(handle);
                ReadPageSizes();
            }
        }

        /// <summary>
        /// Draws the page into bounds, given in device pixels of the graphics.
        /// </summary>
        public void Render(int page, Graphics graphics, float dpiX, float dpiY, Rectangle bounds, PdfRenderFlags flags)
        {
            using (var image = RenderBitmap(page, bounds.Width, bounds.Height, (int)flags))
            {
                GraphicsState state = graphics.Save();
                graphics.PageUnit = GraphicsUnit.Pixel;
                graphics.DrawImage(image, bounds);
                graphics.Restore(state);
            }
        }

        /// <summary>
        /// A white width x height bitmap with the page stretched over it.
        /// </summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, bool forPrinting)
        {
            var image = RenderBitmap(page, width, height, (int)(forPrinting ? PdfRenderFlags.ForPrinting | PdfRenderFlags.Annotations : PdfRenderFlags.Annotations));
            image.SetResolution(dpiX, dpiY);
            return image;
        }

        private Bitmap RenderBitmap(int page, int width, int height, int flags)
        {
            var image = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb);
            var bits = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                lock (pdfium)
                {
                    IntPtr bitmap = Native.FPDFBitmap_CreateEx(image.Width, image.Height, 4, bits.Scan0, bits.Stride);
                    Native.FPDFBitmap_FillRect(bitmap, 0, 0, image.Width, image.Height, 0xFFFFFFFF);
                    IntPtr handle = Native.FPDF_LoadPage(document, page);
                    Native.FPDF_RenderPageBitmap(bitmap, handle, 0, 0, image.Width, image.Height, 0, flags);
                    Native.FPDF_ClosePage(handle);
                    Native.FPDFBitmap_Destroy(bitmap);
                }
            }
            finally
            {
                image.UnlockBits(bits);
            }
            return image;
        }

        public void Dispose()
        {
            lock (pdfium)
            {
                if (document != IntPtr.Zero)
                {
                    Native.FPDF_CloseDocument(document);
                    Marshal.FreeHGlobal(data);
                    document = IntPtr.Zero;
                }
            }
        }

        private static class Native
        {
            [DllImport("pdfium")] public static extern void FPDF_InitLibrary();
            [DllImport("pdfium")] public static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string password);
            [DllImport("pdfium")] public static extern uint FPDF_GetLastError();
            [DllImport("pdfium")] public static extern int FPDF_GetPageCount(IntPtr document);
            [DllImport("pdfium")] public static extern int FPDF_GetPageSizeByIndex(IntPtr document, int index, out double width, out double height);
            [DllImport("pdfium")] public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
            [DllImport("pdfium")] public static extern void FPDFPage_SetRotation(IntPtr page, int rotate);
            [DllImport("pdfium")] public static extern void FPDF_ClosePage(IntPtr page);
            [DllImport("pdfium")] public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);
            [DllImport("pdfium")] public static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
            [DllImport("pdfium")] public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
            [DllImport("pdfium")] public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
            [DllImport("pdfium")] public static extern void FPDF_CloseDocument(IntPtr document);
        }
    }
}
