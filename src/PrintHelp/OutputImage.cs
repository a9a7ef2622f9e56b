/*
 * One print request: a format name, a flag choosing the PDF rendering path, a custom paper size
 * and one byte array per document or image.
 */
using System.Collections.Generic;

namespace EltaRia.PrintHelp
{
    public class OutputImage
    {
        public string ImageType { get; set; }
        public bool use_metadata { get; set; }
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
        public List<byte[]> Images { get; set; }
    }
}
