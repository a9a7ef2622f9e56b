/*
 * Downloads an upgrade package and runs it. Once the form is shown, a background thread streams
 * the response into App_Data/Upgrade and moves the bar through BeginInvoke. When the download
 * ends, the thread logs it, starts the file and ends the process. On any failure it logs the
 * exception and shows its message in the label.
 */
using EltaRia.Core;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace EltaRia.View
{
    /// <summary>
    /// 升级：下载安装包到 App_Data/Upgrade 并显示进度，完成后启动安装包并退出程序
    /// </summary>
    public class FrmUpgrade : Form
    {
        private readonly string url;
        private readonly Label lbMessage = new Label { Location = new Point(20, 20), Size = new Size(360, 20) };
        private readonly ProgressBar pbDownload = new ProgressBar { Name = "pbDownload", Location = new Point(20, 50), Size = new Size(360, 20) };

        public FrmUpgrade(string url, string version)
        {
            this.url = url;
            Text = "升级到 " + version;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(400, 90);
            lbMessage.Text = "正在下载 " + version + " ...";
            Controls.Add(lbMessage);
            Controls.Add(pbDownload);
            // The thread starts only after the form is shown, so the form's handle exists before
            // BeginInvoke is called. IsBackground lets the process end if the form is closed
            // mid-download.
            Shown += (sender, e) => new Thread(Download) { IsBackground = true }.Start();
        }

        private void Download()
        {
            try
            {
                var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Upgrade");
                Directory.CreateDirectory(folder);
                // AbsolutePath drops any query, so a URL ending in /files/setup.exe?x=1 saves as
                // setup.exe. File.Create overwrites any older file of that name.
                var file = Path.Combine(folder, Path.GetFileName(new Uri(url).AbsolutePath));
                using (var response = HttpUtils.GetResponse(url, null, 300000))
                using (var stream = response.GetResponseStream())
                using (var output = File.Create(file))
                {
                    var buffer = new byte[10240];
                    long done = 0;
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        if (response.ContentLength > 0)
                        {
                            // The product is computed in long, so large files do not overflow:
                            // 5120 of 20480 bytes gives 25. Without a length from the server, the
                            // bar stays where it is.
                            var percent = (int)(done * 100 / response.ContentLength);
                            // Min keeps the value at 100 or below, because ProgressBar.Value
                            // throws above its default Maximum of 100.
                            BeginInvoke(new Action(() => pbDownload.Value = Math.Min(percent, 100)));
                        }
                    }
                }
                LogHelper.WriteLog(LogLevel.Info, "升级包下载完成：" + file);
                // With the shell off, the downloaded file must itself be an executable. It runs
                // with the upgrade folder as its working directory.
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = false, WorkingDirectory = folder });
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, "升级失败：" + ex);
                // The label is set through BeginInvoke because this runs on the download thread.
                // The form stays open showing the error.
                BeginInvoke(new Action(() => lbMessage.Text = "升级失败：" + ex.Message));
            }
        }
    }
}
