/*
 * Draws pages through System.Drawing printing and keeps one ImagePrintController per printer name,
 * so every page sent to the same printer joins a single job. Each PrintPage call builds a new
 * PrintDocument, fits the requested paper size against the printer's default and attaches the
 * caller's page handler. It then prints at once, and the handler runs inside Print.
 * ImagePrintController leaves OnEndPrint empty, so the job stays open until Dispose disposes each
 * controller, which ends the job.
 */
using EltaRia.Core;
using System;
using System.Collections;
using System.Drawing.Printing;

namespace EltaRia.PrintHelp
    {
        public class ImagePagePrinter : IPagePrinter, IDisposable
        {
            /// <summary>
            /// Maps a printer name to its ImagePrintController; entries are added on first use and
            /// only removed by Dispose.
            /// </summary>
            private readonly Hashtable _htPrints = new Hashtable();

            public void PrintPage(PrinterSettings printerSettings, PrintPageEventHandler pageEventHandler)
            {
                var printController = (ImagePrintController)this._htPrints[printerSettings.PrinterName];
                if (printController == null)
                {
                    printController = new ImagePrintController();
                    this._htPrints.Add(printerSettings.PrinterName, printController);
                }
                var printDocument = new PrintDocument();
                printDocument.PrintController = printController;
                AdjustPageSize(printerSettings, printDocument.PrinterSettings);
                printDocument.PrinterSettings = printerSettings;
                // Gives every page the document's DefaultPageSettings, which by now come from
                // printerSettings.
                printDocument.QueryPageSettings += new QueryPageSettingsEventHandler((object sender, QueryPageSettingsEventArgs e) =>
                {
                    e.PageSettings = ((PrintDocument)sender).DefaultPageSettings;
                });

                printDocument.PrintPage += pageEventHandler;
                printDocument.Print();
            }

            /// <summary>
            /// Example in hundredths of an inch: a requested 400x600 against a device default of
            /// 827x1169 copies 827x1169 into expectSettings. Against 300x1169 the width falls
            /// short, so the device settings get a custom 400x600 size instead.
            /// </summary>
            private void AdjustPageSize(PrinterSettings expectSettings, PrinterSettings devicerSetting)
            {
                if (expectSettings != null)
                {
                    devicerSetting.PrinterName = expectSettings.PrinterName;
                    PaperSize expectPaperSize = expectSettings.DefaultPageSettings.PaperSize;
                    // A requested size of 0x0 means none was asked for, and nothing changes.
                    if (expectPaperSize.Width != 0 || expectPaperSize.Height != 0)
                    {
                        PaperSize currentPaperSize = devicerSetting.DefaultPageSettings.PaperSize;
                        if (currentPaperSize.Width < expectPaperSize.Width || currentPaperSize.Height < expectPaperSize.Height)
                        {
                            PaperSize paperSize = new PaperSize("custom", expectPaperSize.Width, expectPaperSize.Height);
                            paperSize.RawKind = 256;
                            devicerSetting.DefaultPageSettings.PaperSize = paperSize;
                        }
                        else
                        {
                            expectSettings.DefaultPageSettings.PaperSize = devicerSetting.DefaultPageSettings.PaperSize;
                        }
                    }
                }
            }

            /// <summary>
            /// Errors are swallowed; clearing the table leaves nothing to end on a second call.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    foreach (var obj in this._htPrints.Values)
                    {
                        ((ImagePrintController)obj).Dispose();
                    }
                    this._htPrints.Clear();
                }
                catch { }
            }

            /// <summary>
            /// Raw bytes go through RawPagePrinter, which PrintManager picks for the EPL formats.
            /// </summary>
            public bool WritePageBytes(byte[] pBytes)
            {
                throw new NotSupportedException();
            }
        }
    }
