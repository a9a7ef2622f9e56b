using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;

namespace EltaRia.Tests
{
    public static class TestFiles
    {
        /// <summary>
        /// Writes a PDF of the given pages, each showing "text page n", into App_Data\Pdf, where the
        /// assistant's file server on 8100 serves it, and returns its URL there.
        /// </summary>
        public static string ServedPdf(string name, string text, int pages = 1)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Pdf");
            Directory.CreateDirectory(folder);
            using (var stream = new FileStream(Path.Combine(folder, name), FileMode.Create))
            {
                var document = new Document(new Rectangle(288, 432));
                PdfWriter.GetInstance(document, stream);
                document.Open();
                for (int i = 1; i <= pages; i++)
                {
                    document.NewPage();
                    document.Add(new Paragraph(text + " page " + i));
                }
                document.Close();
            }
            return "http://127.0.0.1:8100/" + name;
        }

        public static string Served(string name, byte[] bytes)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Pdf");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, name), bytes);
            return "http://127.0.0.1:8100/" + name;
        }
    }
}
