// Stand-in for a platform's local print component: the start-up of the one program that plays any of the twelve
// platforms' components. It picks its platform from `--plat <name>` or from its own executable's name, listens
// on 127.0.0.1 at that platform's port (wss for 美团), serves its preview files over HTTP on port+1, and writes
// a log of every request and answer where the assistant's "查看日志" looks for it.
//   mono PrintComponents.exe --plat 京东 [--cert server.pfx]
using SuperSocket.SocketBase.Config;
using SuperWebSocket;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace PrintComponents
{
    enum Family { Cainiao, Jd, Wph, Huawei, Sph, Akc }

    sealed class Plat
    {
        public string Name, Exe;
        public int Port;
        public Family Family;

        // Name, port and executable as PrintPlatEnums declares them (src/Core/PrintPlatEnums.cs).
        public static readonly Plat[] All =
        {
            new Plat { Name = "菜鸟", Port = 13528, Exe = "CnPrintClient", Family = Family.Cainiao },
            new Plat { Name = "京东", Port = 9113, Exe = "JdPrintClient", Family = Family.Jd },
            new Plat { Name = "唯品会", Port = 12233, Exe = "WphPrintClient", Family = Family.Wph },
            new Plat { Name = "拼多多", Port = 5000, Exe = "PddPrintClient", Family = Family.Cainiao },
            new Plat { Name = "抖音", Port = 13888, Exe = "DyPrintClient", Family = Family.Cainiao },
            new Plat { Name = "快手", Port = 16888, Exe = "KsPrintClient", Family = Family.Cainiao },
            new Plat { Name = "华为", Port = 5009, Exe = "HwPrintClient", Family = Family.Huawei },
            new Plat { Name = "美团", Port = 28613, Exe = "MtPrintClient", Family = Family.Jd },
            new Plat { Name = "小红书", Port = 14528, Exe = "XhsPrintClient", Family = Family.Cainiao },
            new Plat { Name = "爱库存", Port = 2750, Exe = "AkcPrintClient", Family = Family.Akc },
            new Plat { Name = "视频号", Port = 12705, Exe = "SphPrintClient", Family = Family.Sph },
            new Plat { Name = "得物", Port = 23825, Exe = "DwPrintClient", Family = Family.Cainiao },
            new Plat { Name = "菜鸟缓存打印", Port = 13528, Exe = "CnPrintClient", Family = Family.Cainiao },
        };

        public static Plat Find(string name) => All.FirstOrDefault(p => p.Name == name);

        public static Plat FromExe(string path)
        {
            var name = string.IsNullOrEmpty(path) ? "" : Path.GetFileNameWithoutExtension(path);
            return All.FirstOrDefault(p => string.Equals(p.Exe, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    static class Program
    {
        public static Plat Plat;
        public static string ExeDir, OutDir, LogDir;
        static readonly object logLock = new object();

        static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            string self = Environment.GetCommandLineArgs()[0], main = null;
            try { main = Process.GetCurrentProcess().MainModule.FileName; } catch { }
            // Under `mono PrintComponents.exe` the main module is mono itself; bundled, it is the executable.
            bool underMono = main == null || Path.GetFileNameWithoutExtension(main).StartsWith("mono");
            string exePath = underMono ? Path.GetFullPath(self) : main;
            ExeDir = Path.GetDirectoryName(exePath);
            int i = Array.IndexOf(args, "--plat");
            Plat = i >= 0 && i + 1 < args.Length ? Plat.Find(args[i + 1]) : Plat.FromExe(exePath) ?? Plat.FromExe(self);
            if (Plat == null)
            {
                Console.Error.WriteLine("usage: PrintComponents.exe --plat <" + string.Join("|", Plat.All.Select(p => p.Name)) +
                    "> [--cert file.pfx], or run it under one of the names " + string.Join(", ", Plat.All.Select(p => p.Exe + ".exe").Distinct()));
                return 2;
            }
            OutDir = Path.Combine(ExeDir, "output");
            LogDir = LogFolder();
            Directory.CreateDirectory(OutDir);
            Directory.CreateDirectory(LogDir);

            var config = new ServerConfig { Name = Plat.Exe, Port = Plat.Port, ListenBacklog = 100, ReceiveBufferSize = 65536 };
            if (Plat.Name == "美团")
            {
                int c = Array.IndexOf(args, "--cert");
                string cert = c >= 0 && c + 1 < args.Length ? args[c + 1] : new[]
                {
                    Path.Combine(ExeDir, "print-components.pfx"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share/print-components/server.pfx")
                }.FirstOrDefault(File.Exists);
                config.Security = "tls";
                // Under Mono, WebSocket4Net's wss client holds back a message of more than 125 bytes until it
                // next reads something from the server: a keep-alive frame every second lets such a message through.
                config.KeepAliveTime = 1;
                config.Certificate = new CertificateConfig { FilePath = cert };
                if (cert == null) return Fail("no certificate for wss: run stubs/PrintComponents/make-cert.sh first");
            }
            Pages.DefaultPrinter();
            var component = new Component(Plat);
            var server = new WebSocketServer();
            server.NewMessageReceived += component.OnMessage;
            if (!server.Setup(config)) return Fail("cannot set up the server (certificate " + config.Certificate?.FilePath + ")");
            if (!server.Start()) return Fail("port " + Plat.Port + " is in use");
            new Thread(ServeFiles) { IsBackground = true }.Start();
            Log("== " + Plat.Name + " component stand-in on " + (config.Security == "tls" ? "wss" : "ws") + "://127.0.0.1:" + Plat.Port +
                "/, files on http://127.0.0.1:" + (Plat.Port + 1) + "/output/, folder " + ExeDir);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static int Fail(string message)
        {
            Console.Error.WriteLine(Plat.Name + ": " + message);
            return 1;
        }

        /// <summary>
        /// Where each component keeps its log, as the assistant's "查看日志" opens it.
        /// </summary>
        static string LogFolder()
        {
            switch (Plat.Name)
            {
                case "华为": return Path.Combine(ExeDir, "logs");
                case "美团": return Path.Combine(Path.GetDirectoryName(ExeDir.TrimEnd('/')), "logs");
                case "拼多多": return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PddPrintClient", "log");
                case "小红书": return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "xiaohongshu", "logs");
                default: return Path.Combine(ExeDir, "log");
            }
        }

        public static void Log(string line)
        {
            line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line;
            lock (logLock)
            {
                Console.WriteLine(line);
                try { File.AppendAllText(Path.Combine(LogDir, Plat.Exe + "-" + DateTime.Now.ToString("yyyyMMdd") + ".log"), line + "\n", Encoding.UTF8); } catch { }
            }
        }

        /// <summary>
        /// Serves the preview files it wrote: GET http://127.0.0.1:&lt;port+1&gt;/output/&lt;name&gt;.
        /// </summary>
        static void ServeFiles()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + (Plat.Port + 1) + "/");
            try { listener.Start(); }
            catch (Exception ex) { Log("!! no file server on port " + (Plat.Port + 1) + ": " + ex.Message); return; }
            while (true)
            {
                var ctx = listener.GetContext();
                try
                {
                    var path = ctx.Request.Url.AbsolutePath;
                    var file = Path.Combine(OutDir, Path.GetFileName(Uri.UnescapeDataString(path)));
                    if (path.StartsWith("/output/") && File.Exists(file))
                    {
                        var bytes = File.ReadAllBytes(file);
                        ctx.Response.ContentType = file.EndsWith(".pdf") ? "application/pdf" : "application/octet-stream";
                        ctx.Response.ContentLength64 = bytes.Length;
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        ctx.Response.StatusCode = 404;
                    }
                    Log("http " + ctx.Request.HttpMethod + " " + path + " " + ctx.Response.StatusCode);
                }
                catch (Exception ex) { Log("!! http: " + ex.Message); }
                finally { try { ctx.Response.Close(); } catch { } }
            }
        }
    }
}
