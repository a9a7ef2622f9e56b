// Stand-in for a platform's local print component: its renderer. A document becomes one page that shows the
// document's id and its data fields as `key: value` lines; pages go to a CUPS printer through
// System.Drawing.Printing.PrintDocument, or into a preview PDF written with iTextSharp (WenQuanYi Zen Hei).
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;

namespace PrintComponents
{
    sealed class Doc
    {
        public string Id, Error, Status;
        public List<string> Lines = new List<string>();

        // Keys whose children are shown without the key as a prefix: the envelopes around the print data.
        static readonly HashSet<string> Envelopes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "contents", "data", "printData", "printInfo", "customData", "params", "parameters", "printParamDTO" };

        /// <summary>
        /// A document with the id, the fields shown (<paramref name="shown"/>) and the part that must hold print
        /// data (<paramref name="payload"/>): without any field there besides template addresses, it fails.
        /// </summary>
        public static Doc Make(string id, int seq, JToken shown, JToken payload)
        {
            var doc = new Doc { Id = string.IsNullOrEmpty(id) ? "#" + seq : id };
            Flatten(shown, "", doc.Lines);
            var data = new List<string>();
            Flatten(payload, "", data);
            if (!data.Any(l => l.Split(':')[0].IndexOf("temp", StringComparison.OrdinalIgnoreCase) < 0))
            {
                doc.Error = "文档" + doc.Id + "的打印数据为空";
            }
            return doc;
        }

        /// <summary>
        /// The token without the named top-level keys (the id, the printer), for showing.
        /// </summary>
        public static JToken Without(JToken token, params string[] keys)
        {
            if (!(token is JObject o)) return token;
            var copy = (JObject)o.DeepClone();
            foreach (var k in keys) if (k != null) copy.Remove(k);
            return copy;
        }

        static void Flatten(JToken t, string prefix, List<string> lines)
        {
            switch (t)
            {
                case null:
                    return;
                case JObject o:
                    foreach (var p in o.Properties())
                        Flatten(p.Value, Envelopes.Contains(p.Name) ? prefix : Join(prefix, p.Name), lines);
                    return;
                case JArray a:
                    for (int i = 0; i < a.Count; i++) Flatten(a[i], prefix.Length == 0 ? "" : prefix + "[" + i + "]", lines);
                    return;
                default:
                    var s = t.Type == JTokenType.Null ? "" : t.ToString();
                    if ((s.StartsWith("{") || s.StartsWith("[")) && TryParse(s, out JToken inner))
                    {
                        Flatten(inner, prefix, lines);
                    }
                    else if (s.Length > 0)
                    {
                        lines.Add((prefix.Length == 0 ? "value" : prefix) + ": " + s);
                    }
                    return;
            }
        }

        static string Join(string prefix, string name) => prefix.Length == 0 ? name : prefix + "." + name;

        public static bool TryParse(string s, out JToken token)
        {
            try { token = JToken.Parse(s); return true; }
            catch { token = null; return false; }
        }
    }

    static class Pages
    {
        // Pages name a Latin face; Chinese comes from WenQuanYi Zen Hei by fontconfig's fallback (pango). With
        // "WenQuanYi Zen Hei" named for both, cairo writes its Latin and CJK subsets under one PostScript name and
        // ghostscript (cups-pdf) turns glyphs into Type 3 fonts without Unicode, so the text cannot be read back.
        const string FontFamily = "DejaVu Sans";
        const string FontFile = "/usr/share/fonts/truetype/wqy/wqy-zenhei.ttc";
        static readonly object printLock = new object();

        // Mono loads its printer list once, unsafely from several threads: every printer query takes the print lock.
        public static string DefaultPrinter()
        {
            lock (printLock) return new PrinterSettings().PrinterName ?? "";
        }

        public static bool Installed(string printer)
        {
            lock (printLock) return PrinterSettings.InstalledPrinters.Cast<string>().Contains(printer);
        }

        /// <summary>
        /// The printer a job goes to: the named one, or the system default when none is named; null if missing.
        /// </summary>
        public static string Resolve(string printer)
        {
            if (string.IsNullOrEmpty(printer)) printer = DefaultPrinter();
            return !string.IsNullOrEmpty(printer) && Installed(printer) ? printer : null;
        }

        static string Title(Doc d) => Program.Plat.Name + " 文档: " + d.Id;

        static float Mm(JToken cfg, string key)
        {
            float.TryParse(cfg?.SelectToken(key)?.ToString() ?? "", out float v);
            return v;
        }

        /// <summary>
        /// Prints one page per document as one CUPS job; calls pageDone(i) after page i. Null on success, else the error.
        /// </summary>
        public static string Print(string printer, string jobName, List<Doc> docs, JObject cfg, Action<int> pageDone = null)
        {
            lock (printLock)
            {
                try
                {
                    using (var pd = new PrintDocument())
                    using (var font = new Font(FontFamily, 10.5f))
                    {
                        pd.PrinterSettings.PrinterName = printer;
                        pd.DocumentName = jobName;
                        pd.PrintController = new StandardPrintController();
                        pd.DefaultPageSettings.Margins = new Margins(20, 20, 20, 20);
                        float w = Mm(cfg, "paperSize.width"), h = Mm(cfg, "paperSize.height");
                        if (w > 0 && h > 0) pd.DefaultPageSettings.PaperSize = new PaperSize("custom", (int)(w / 0.254f), (int)(h / 0.254f));
                        float dx = Mm(cfg, "horizontalOffset") / 0.254f, dy = Mm(cfg, "verticalOffset") / 0.254f;
                        int page = 0;
                        pd.PrintPage += (s, e) =>
                        {
                            var d = docs[page];
                            // Lay out in points (the bounds are in 1/100 inch): on Mono's printer Graphics the default Display unit
                            // does not match the page bounds, so text ran off narrow pages.
                            e.Graphics.PageUnit = GraphicsUnit.Point;
                            var r = e.MarginBounds;
                            var area = new RectangleF((r.X + dx) * 0.72f, (r.Y + dy) * 0.72f, r.Width * 0.72f, r.Height * 0.72f);
                            var lines = new[] { Title(d), "" }.Concat(d.Lines).SelectMany(l => Wrap(e.Graphics, font, l, area.Width));
                            e.Graphics.DrawString(string.Join("\n", lines), font, Brushes.Black, area);
                            pageDone?.Invoke(page);
                            page++;
                            e.HasMorePages = page < docs.Count;
                        };
                        pd.Print();
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    Program.Log("!! print: " + ex);
                    return "打印失败: " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Breaks a line into pieces that fit the width (libgdiplus does not wrap text on a printer page).
        /// </summary>
        static IEnumerable<string> Wrap(Graphics g, Font font, string line, float width)
        {
            if (line.Length == 0) yield return line;
            while (line.Length > 0)
            {
                int lo = 1, hi = line.Length;
                while (lo < hi)
                {
                    int mid = (lo + hi + 1) / 2;
                    if (g.MeasureString(line.Substring(0, mid), font).Width <= width) lo = mid; else hi = mid - 1;
                }
                yield return line.Substring(0, lo);
                line = line.Substring(lo);
            }
        }

        /// <summary>
        /// Writes the documents as a preview PDF into the output folder and returns its full path.
        /// </summary>
        public static string WritePdf(string name, List<Doc> docs, JObject cfg)
        {
            var safe = new StringBuilder();
            foreach (var c in name) safe.Append(char.IsLetterOrDigit(c) && c < 128 || c == '-' || c == '_' ? c : '_');
            var path = Path.Combine(Program.OutDir, safe + "-" + DateTime.Now.ToString("HHmmssfff") + ".pdf");
            float w = Mm(cfg, "paperSize.width"), h = Mm(cfg, "paperSize.height");
            var size = w > 0 && h > 0 ? new iTextSharp.text.Rectangle(w * 72 / 25.4f, h * 72 / 25.4f) : iTextSharp.text.PageSize.A4;
            var bf = iTextSharp.text.pdf.BaseFont.CreateFont(FontFile + ",0", iTextSharp.text.pdf.BaseFont.IDENTITY_H, iTextSharp.text.pdf.BaseFont.EMBEDDED);
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var document = new iTextSharp.text.Document(size, 28, 28, 28, 28);
                iTextSharp.text.pdf.PdfWriter.GetInstance(document, fs);
                document.Open();
                foreach (var d in docs)
                {
                    document.NewPage();
                    document.Add(new iTextSharp.text.Paragraph(Title(d), new iTextSharp.text.Font(bf, 12, iTextSharp.text.Font.BOLD)));
                    foreach (var line in d.Lines) document.Add(new iTextSharp.text.Paragraph(line, new iTextSharp.text.Font(bf, 10)));
                }
                document.Close();
            }
            return path;
        }

        public static string Url(string path) => "http://127.0.0.1:" + (Program.Plat.Port + 1) + "/output/" + Path.GetFileName(path);
    }
}
