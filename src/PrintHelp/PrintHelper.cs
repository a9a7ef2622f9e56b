/*
 * Prints the documents of an OutputImage in the way its ImageType names, holding
 * PrinterHelper.PrinterListLock throughout. PDF pages are rendered with PdfiumViewer, EPL and EPL2
 * bytes go to the printer raw, and PNG, JPG and EMF images are stretched over the printable area.
 * Every route hands each page to the inherited PrintManager.PrintPage with the format name, which
 * picks a raw or image page printer and runs the page handler before returning. An ImageType
 * outside these prints nothing. Jobs stay open in the page printer until PrintManager.Dispose ends
 * them.
 */
using EltaRia.Core;
using PdfiumViewer;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;

namespace EltaRia.PrintHelp
{
    public class PrintHelper : PrintManager
    {
        public readonly string saveFilePath = "/App_Data/Printer/";
        /// <summary>
        /// Dots per inch used by AdjustDpi and by the non-metadata PDF path.
        /// </summary>
        public static readonly int dpi = 720;

        /// <summary>
        /// isScale and isRotate only affect PDF output.
        /// </summary>
        public void Print(OutputImage outputImage, string printer, bool isScale = true, bool isRotate = true)
        {
            // PrintManager.Dispose takes the same lock, so a job is not ended while pages are
            // being printed here.
            lock (PrinterHelper.PrinterListLock)
            {
                string imageType = outputImage.ImageType;
                // Matching is exact and case-sensitive; for example "pdf" prints nothing.
                if (imageType == "PDF")
                {
                    PrintPDF(outputImage, printer, isScale, isRotate);
                }
                else if (imageType == "EPL" || imageType == "EPL2")
                {
                    PrintEPL2(outputImage, printer);
                }
                else if (imageType == "PNG" || imageType == "JPG")
                {
                    PrintPNG(outputImage, printer);
                }
                else if (imageType == "EMF")
                {
                    PrintEMF(outputImage, printer);
                }
            }
        }

        /// <summary>
        /// Each byte array is one PDF, and each of its pages is a separate PrintPage call; on the
        /// image printer all of them join one job per printer.
        /// </summary>
        private void PrintPDF(OutputImage outputImage, string printer, bool isScale = true, bool isRotate = true)
        {
            var printerSettings = new PrinterSettings();
            // An empty name falls back to the DefaultPrinter setting and then to the system
            // default; only the PDF route does this.
            if (string.IsNullOrEmpty(printer))
            {
                printer = string.IsNullOrEmpty(Properties.Settings.Default.DefaultPrinter) ? PrinterHelper.GetDefaultPrinter() : Properties.Settings.Default.DefaultPrinter;
            }
            printerSettings.PrinterName = printer;
            foreach (var file in outputImage.Images)
            {
                using (var fileStream = new MemoryStream(file))
                {
                    using (var pdfDocument = PdfDocument.Load(fileStream))
                    {
                        // The handler captures pageIndex and pdfDocument, which works because
                        // PrintPage prints synchronously, before the loop advances or the document
                        // is disposed.
                        for (var pageIndex = 0; pageIndex < pdfDocument.PageCount; pageIndex++)
                        {
                            PrintPage(outputImage.ImageType, printerSettings, (object obj, PrintPageEventArgs ev) =>
                            {
                                float dpiX = ev.Graphics.DpiX;
                                float dpiY = ev.Graphics.DpiY;
                                RectangleF pg = ev.PageSettings.PrintableArea;
                                // Mono leaves PrintableArea empty; the whole page is printable there.
                                if (pg.IsEmpty) { pg = ev.PageBounds; }
                                System.Drawing.SizeF pdfSize = pdfDocument.PageSizes[pageIndex];
                                ev.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                                ev.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                ev.Graphics.CompositingQuality = CompositingQuality.HighQuality;

                                if (outputImage.use_metadata)
                                {
                                    // PrintableArea is in hundredths of an inch, so dpi/100 turns
                                    // it into device pixels: 400 wide at 300 dpi gives 1200.
                                    var pgRect = new Rectangle(0, 0, (int)(dpiX / 100.0 * pg.Width), (int)(dpiY / 100.0 * pg.Height));
                                    if (isRotate)
                                    {
                                        // A page is turned 90 degrees only when its orientation
                                        // disagrees with the paper and its short-to-long ratio is
                                        // under 0.9. For example, a 288x432 point page (ratio
                                        // 0.67) on 600x400 paper sets the first flag. Near-square
                                        // pages stay as they are, and at most one flag can be
                                        // true.
                                        bool isRotatePage1 = 1.0 * pdfSize.Width / pdfSize.Height < 0.9 && pdfSize.Width < pdfSize.Height && pg.Width > pg.Height;
                                        bool isRotatePage2 = 1.0 * pdfSize.Height / pdfSize.Width < 0.9 && pdfSize.Width > pdfSize.Height && pg.Width < pg.Height;
                                        if (isRotatePage1)
                                        {
                                            pdfDocument.RotatePage(pageIndex, PdfRotation.Rotate90);
                                        }
                                        if (isRotatePage2)
                                        {
                                            pdfDocument.RotatePage(pageIndex, PdfRotation.Rotate90);
                                        }
                                    }
                                    // Without scaling the page keeps its own size: 288 points at
                                    // 300 dpi becomes 1200 pixels.
                                    if (!isScale)
                                    {
                                        // The PDF page size is in points, 72 per inch.
                                        pgRect = new Rectangle(0, 0, (int)(dpiX / 72.0 * pdfSize.Width), (int)(dpiY / 72.0 * pdfSize.Height));
                                    }
                                    // Draws straight onto the printer's Graphics at device
                                    // resolution, with annotations, into pgRect.
                                    pdfDocument.Render(pageIndex, ev.Graphics, dpiX, dpiY, pgRect, PdfRenderFlags.Annotations | PdfRenderFlags.ForPrinting);
                                }
                                else
                                {
                                    // The smaller of 720/width and 720/height picks a branch. The
                                    // width and height worked out here only feed the rotation test
                                    // below, so their ratio is what counts. For a 288x432 point
                                    // page the rate is 1.67, so the last branch gives 2880x4320,
                                    // the same 0.67 ratio as the page.
                                    var rateX = dpi / pdfSize.Width;
                                    var rateY = dpi / pdfSize.Height;
                                    var rate = rateX < rateY ? rateX : rateY;
                                    int width;
                                    int height;
                                    if (rate < 1)
                                    {
                                        width = AdjustDpi(pdfSize.Width * rate);
                                        height = AdjustDpi(pdfSize.Height * rate);
                                    }
                                    else if (rate == 1)
                                    {
                                        width = AdjustDpi(pdfSize.Width * rate);
                                        height = AdjustDpi(pdfSize.Height * rate);
                                        // At a rate of exactly 1 both sides are made equal, so the
                                        // rotation test below never turns the image.
                                        if (width > height)
                                        {
                                            width = height;
                                        }
                                        else
                                        {
                                            height = width;
                                        }
                                    }
                                    else
                                    {
                                        width = AdjustDpi(pdfSize.Width);
                                        height = AdjustDpi(pdfSize.Height);
                                    }

                                    // Renders a bitmap whose pixel size equals the page size in
                                    // points, for example 288x432 for a 4x6 inch page, tagged with
                                    // the printer's dpi.
                                    using (var img = pdfDocument.Render(pageIndex, (int)pdfSize.Width, (int)pdfSize.Height, dpiX, dpiY, false))
                                    {
                                        if (isRotate)
                                        {
                                            // Same rule as the metadata path, tested on the width
                                            // and height worked out above.
                                            bool isRotatePage1 = 1.0 * width / height < 0.9 && width < height && pg.Width > pg.Height;
                                            bool isRotatePage2 = 1.0 * height / width < 0.9 && width > height && pg.Width < pg.Height;
                                            if (isRotatePage1)
                                            {
                                                img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                            }
                                            if (isRotatePage2)
                                            {
                                                img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                            }
                                        }
                                        // Printer Graphics measure in hundredths of an inch by
                                        // default, the unit of PrintableArea, so this rectangle
                                        // covers the printable area. DrawImage stretches the
                                        // bitmap to fill it and does not keep the aspect ratio.
                                        RectangleF pgRect = new RectangleF(0.0f, 0.0f, pg.Width, pg.Height);
                                        if (isScale)
                                        {
                                            ev.Graphics.DrawImage(img, pgRect);
                                        }
                                        else
                                        {
                                            // Unscaled, the bitmap is drawn with the page's point
                                            // size as its size in graphics units.
                                            ev.Graphics.DrawImage(img, 0.0f, 0.0f, pdfSize.Width, pdfSize.Height);
                                        }
                                        img.Dispose();
                                    }
                                }
                            });
                        }
                        pdfDocument.Dispose();
                    }
                    fileStream.Dispose();
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Converts points to dots at 720 dpi: 72 points gives 720 and 288 gives 2880; the cast
        /// drops any fraction.
        /// </summary>
        private static int AdjustDpi(double value)
        {
            return (int)(value / 72.0 * dpi);
        }

        /// <summary>
        /// Each byte array becomes one PrintPage call whose handler writes it raw through
        /// WritePageBytes. PrintManager gives the EPL types a RawPagePrinter, which calls the
        /// handler with null arguments, so the handler must not touch ev.
        /// </summary>
        private void PrintEPL2(OutputImage outputImage, string printer)
        {
            PrinterSettings printerSettings = new PrinterSettings();
            printerSettings.PrinterName = printer;
            // PaperSize takes hundredths of an inch, so PageWidth and PageHeight are read in that
            // unit.
            PaperSize paperSize = new PaperSize("custom", outputImage.PageWidth, outputImage.PageHeight);
            printerSettings.DefaultPageSettings.PaperSize = paperSize;
            foreach (var file in outputImage.Images)
            {
                // Unlike the PDF route, an empty printer name is passed on as it is.
                PrintPage(outputImage.ImageType, printerSettings, (obj, ev) =>
                {
                    WritePageBytes(file);
                });
            }
        }

        /// <summary>
        /// Each image is decoded from its bytes and stretched over the printable area, or over the
        /// page bounds where that area is empty.
        /// </summary>
        private void PrintPNG(OutputImage outputImage, string printer)
        {
            PrinterSettings printerSettings = new PrinterSettings();
            printerSettings.PrinterName = printer;
            PaperSize paperSize = new PaperSize("custom", outputImage.PageWidth, outputImage.PageHeight);
            printerSettings.DefaultPageSettings.PaperSize = paperSize;
            foreach (var file in outputImage.Images)
            {
                PrintPage(outputImage.ImageType, printerSettings, (obj, ev) =>
                {
                    using (var imageStream = new MemoryStream(file))
                    {
                        RectangleF pageRectangle = ev.PageSettings.PrintableArea;
                        if (pageRectangle.IsEmpty) { pageRectangle = ev.PageBounds; }
                        // Sizes are truncated to whole hundredths of an inch.
                        Rectangle rec = new Rectangle(0, 0, (int)pageRectangle.Width, (int)pageRectangle.Height);
                        ev.Graphics.DrawImage(System.Drawing.Image.FromStream(imageStream), rec);
                        GC.WaitForPendingFinalizers();
                    }
                });
            }
        }

        /// <summary>
        /// Each byte array is first re-recorded by MetaFile.Play as an EMF-only metafile, then
        /// drawn like a PNG over the printable area.
        /// </summary>
        private void PrintEMF(OutputImage outputImage, string printer)
        {
            PrinterSettings printerSettings = new PrinterSettings();
            printerSettings.PrinterName = printer;
            PaperSize paperSize = new PaperSize("custom", outputImage.PageWidth, outputImage.PageHeight);
            printerSettings.DefaultPageSettings.PaperSize = paperSize;
            foreach (var file in outputImage.Images)
            {
                PrintPage(outputImage.ImageType, printerSettings, (obj, ev) =>
                {
                    using (var imageStream = new MemoryStream(MetaFile.Play(file)))
                    {
                        Metafile metafile = new Metafile(imageStream);
                        RectangleF pageRectangle = ev.PageSettings.PrintableArea;
                        if (pageRectangle.IsEmpty) { pageRectangle = ev.PageBounds; }
                        Rectangle rec = new Rectangle(0, 0, (int)pageRectangle.Width, (int)pageRectangle.Height);
                        ev.Graphics.DrawImage(metafile, rec);
                        GC.WaitForPendingFinalizers();
                    }
                });
            }
        }
    }
}
