/*
 * Re-records a metafile as an EMF-only metafile. A bitmap of the source's pixel size serves as the
 * reference device, the source is drawn onto a new metafile recorded into memory, and the recorded
 * bytes are returned. The byte overload first wraps its input in a stream.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace EltaRia.PrintHelp
{
    public class MetaFile
    {
        public static byte[] Play(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(bytes, 0, bytes.Length);
            ms.Position = 0;
            return Play(new Metafile(ms));
        }

        public static byte[] Play(Metafile matafile)
        {
            using (Bitmap reference = new Bitmap(matafile.Width, matafile.Height))
            using (Graphics g = Graphics.FromImage(reference))
            {
                MemoryStream ms = new MemoryStream();
                Rectangle tempRectangle = new Rectangle(0, 0, matafile.Width, matafile.Height);
                IntPtr hdc = g.GetHdc();
                // The recording takes its device resolution from the bitmap's DC, which is
                // released straight after because the Graphics can't draw while its DC is held.
                Metafile metafile = new Metafile(ms, hdc, tempRectangle, MetafileFrameUnit.Pixel, EmfType.EmfOnly);
                g.ReleaseHdc(hdc);
                Graphics tempGraphics = Graphics.FromImage(metafile);
                tempGraphics.DrawImage(matafile, tempRectangle);
                tempGraphics.Dispose();
                // Disposing the recorder before ToArray completes the EMF in the stream.
                metafile.Dispose();
                byte[] bytes = ms.ToArray();
                ms.Dispose();
                ms.Close();
                return bytes;
            }
        }
    }
}
