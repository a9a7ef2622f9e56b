/*
 * Serves files from three App_Data folders over HTTP on the loopback address. Start opens a
 * listener on the given port, and a background thread takes each request and hands it to the
 * thread pool. Each request is reduced to a file name, looked up in the folders in order, and
 * answered with the file's bytes and a type from its extension, or with 404. close shuts the
 * listener, so the pending GetContext throws and the listening thread returns.
 */
using EltaRia.Core;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace EltaRia.View
{
    /// <summary>
    /// 本地文件服务：在 127.0.0.1 上按文件名提供 App_Data\Pdf、App_Data\pdf、App_Data\img 下的文件
    /// </summary>
    public class MyHttpServer
    {
        private static readonly string[] folders = { @"App_Data\Pdf\", @"App_Data\pdf\", @"App_Data\img\" };
        private HttpListener listener;

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The thread keeps this listener rather than the field, so a later Start or close that
            // replaces the field does not change what the loop waits on.
            var listening = listener;
            new Thread(() => Listen(listening)) { IsBackground = true }.Start();
        }

        private void Listen(HttpListener listening)
        {
            while (listening.IsListening)
            {
                try
                {
                    var context = listening.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            ServiceUtils.DoTryCatch("文件服务", () =>
            {
                // Only the last path segment is kept, so /a/../../x.pdf comes down to x.pdf. A
                // request for / gives an empty name and then a 404.
                var name = Path.GetFileName(Uri.UnescapeDataString(context.Request.Url.AbsolutePath));
                // The first folder holding the name wins: Pdf, then pdf, then img.
                var file = string.IsNullOrEmpty(name) ? null : folders.Select(f => AppDomain.CurrentDomain.BaseDirectory + f + name).FirstOrDefault(File.Exists);
                if (file == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    var bytes = File.ReadAllBytes(file);
                    context.Response.ContentType = ContentType(Path.GetExtension(name));
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            });
            // Close sits outside the wrapped work, so it runs whenever DoTryCatch returns, for a
            // 404 as well as a file.
            context.Response.Close();
        }

        private static string ContentType(string extension)
        {
            // Case is ignored, so .PDF still gives application/pdf. An empty or unknown extension
            // is sent as application/octet-stream.
            switch (extension.ToLower())
            {
                case ".pdf": return "application/pdf";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".bmp": return "image/bmp";
                default: return "application/octet-stream";
            }
        }

        public void close()
        {
            listener?.Close();
            listener = null;
        }
    }
}
