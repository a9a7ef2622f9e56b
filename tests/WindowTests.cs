using EltaRia.Core;
using EltaRia.Properties;
using EltaRia.View;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace EltaRia.Tests
{
    public class WindowTests
    {
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        [Fact]
        public void ThePrintManagementAutoStartMenuTogglesAPlatformInTheSavedList()
        {
            var form = new FrmMain();
            try
            {
                form.Show();
                Button item = null;
                for (int i = 0; i < 200 && item == null; i++)
                {
                    Application.DoEvents();
                    item = form.Controls.Find("btnPrintPlatJoinStart_" + (int)PrintPlatEnums.视频号, true).OfType<Button>().FirstOrDefault();
                }
                bool before = Settings.Default.PowerOnPrintApps.Split(',').Contains(((int)PrintPlatEnums.视频号).ToString());

                typeof(FrmMain).GetMethod("BtnPrintJoinStartMenu_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { item, EventArgs.Empty });
                Settings.Default.Reload();

                Assert.NotEqual(before, Settings.Default.PowerOnPrintApps.Split(',').Contains(((int)PrintPlatEnums.视频号).ToString()));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void AComponentThatIsNotInstalledIsDownloadedUnpackedAndStarted()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DwPrintClient");
            // an earlier, longer package of the same name is overwritten, not left trailing after the new one
            var package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Upgrade", "dw.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            File.Delete(package);
            using (var earlier = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Create))
            using (var entry = earlier.CreateEntry("DwPrintClient/DwPrintClient.exe").Open())
            {
                var bytes = new byte[20 * 1024 * 1024];
                new Random(1).NextBytes(bytes);
                entry.Write(bytes, 0, bytes.Length);
            }
            var form = new FrmMain();
            try
            {
                form.Show();
                Application.DoEvents();
                var tile = (PictureBox)form.Controls.Find("pic_得物", true).Single();
                var download = new System.Threading.Thread(() => typeof(FrmMain).GetMethod("DownloadPlatApp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { tile, PrintPlatEnums.得物 }));
                download.Start();
                for (int i = 0; i < 600 && System.Diagnostics.Process.GetProcessesByName("DwPrintClient").Length == 0; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }

                Assert.True(File.Exists(Path.Combine(folder, "DwPrintClient.exe")));
                Assert.NotEmpty(System.Diagnostics.Process.GetProcessesByName("DwPrintClient"));
            }
            finally
            {
                System.Diagnostics.Process.GetProcessesByName("DwPrintClient").ToList().ForEach(p => { p.Kill(); p.WaitForExit(5000); });
                form.Close();
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void ThePrinterSettingFormSavesThePaperSizeWhereTheCainiaoPathReadsIt()
        {
            using (var form = new FrmPrintSetting("size-test"))
            {
                form.Show();
                Find<NumericUpDown>(form, "numWidth").Value = 100;
                Find<NumericUpDown>(form, "numHeight").Value = 150;
                Find<Button>(form, "btnSave").PerformClick();
            }
            var file = AppDomain.CurrentDomain.BaseDirectory + "/App_Data/Printer/" + "size-test" + ".json";
            var saved = JsonUtils.DeJson<PrintPropertyConfig>(File.ReadAllText(file, Encoding.GetEncoding("utf-16")));

            Assert.Equal(100, saved.Width);
            Assert.Equal(150, saved.Height);
            using (var again = new FrmPrintSetting("size-test"))
            {
                Assert.Equal(150, Find<NumericUpDown>(again, "numHeight").Value);
            }
        }

        [Fact]
        public void TheSystemConfigFormSavesTheSettingsItEdits()
        {
            var count = Settings.Default.TaskLogisticsCount;
            try
            {
                using (var form = new FrmSystemConfig())
                {
                    form.Show();
                    Find<NumericUpDown>(form, "numTaskLogisticsCount").Value = count + 5;
                    Find<CheckBox>(form, "chkIsUsePDFPrint").Checked = !Settings.Default.IsUsePDFPrint;
                    Find<Button>(form, "btnSave").PerformClick();
                }
                var pdf = Settings.Default.IsUsePDFPrint;
                Settings.Default.Reload();

                Assert.Equal(count + 5, Settings.Default.TaskLogisticsCount);
                Assert.Equal(pdf, Settings.Default.IsUsePDFPrint);
            }
            finally
            {
                Settings.Default.TaskLogisticsCount = count;
                Settings.Default.IsUsePDFPrint = false;
                Settings.Default.Save();
            }
        }
    }
}
