/*
 * Checks that the assistant starts the print components installed beside the program and notices
 * whether they are running or gone. PrintManage.StartPrintApp and HuaweiPrint.RestartPlatApp
 * launch a component, and the probe task reports each platform's state through its onConnection
 * event. Each test finds a component by the first process name its platform's description lists.
 * Dispose kills the components these tests start: xUnit calls it after every test, and the probe
 * test also calls it midway.
 */
using EltaRia.Core;
using EltaRia.Data;
using EltaRia.Interface;
using EltaRia.TaskManager.PlugIns;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace EltaRia.Tests
{
    /// <summary>
    /// The components as the build installs them beside the program: each platform's executable in its FilePath
    /// folder (得物 and 视频号 are left for the download job).
    /// </summary>
    public class ComponentManagementTests : IDisposable
    {
        /// <summary>
        /// Takes the first of the '|'-separated names, so "a|b" gives "a".
        /// </summary>
        private static string Process(PrintPlatEnums plat) => MyDescriptionAttribute.GetAttribute(plat).AppProcessesNames.Split('|')[0];

        /// <summary>
        /// Polls ten times a second, so Running(plat, 1) checks at most 10 times over about one
        /// second and returns true as soon as a matching process exists.
        /// </summary>
        private static bool Running(PrintPlatEnums plat, int seconds)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (System.Diagnostics.Process.GetProcessesByName(Process(plat)).Length > 0)
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            foreach (var plat in new[] { PrintPlatEnums.爱库存, PrintPlatEnums.华为, PrintPlatEnums.美团 })
            {
                foreach (var p in System.Diagnostics.Process.GetProcessesByName(Process(plat)))
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
            }
        }

        [Fact]
        public void StartPrintAppStartsAnInstalledComponentAndNamesOneThatIsNot()
        {
            var manage = new PrintManage();

            Assert.Equal("", manage.StartPrintApp(new List<PrintPlatEnums> { PrintPlatEnums.爱库存 }));
            Assert.True(Running(PrintPlatEnums.爱库存, 1));
            // An empty answer means every listed component started. For 得物, which is not installed
            // beside the program, the answer is a message naming it.
            Assert.Equal("【得物】打印组件启动异常，请手动启动控件", manage.StartPrintApp(new List<PrintPlatEnums> { PrintPlatEnums.得物 }));
        }

        [Fact]
        public void RestartPlatAppStartsTheComponentFromItsFolder()
        {
            var print = new HuaweiPrint();

            Assert.True(print.RestartPlatApp());
            Assert.True(Running(PrintPlatEnums.华为, 1));
            print.Dispose();
        }

        [Fact]
        public void TheProbeReportsARunningComponentSavesItsFolderAndReportsItGone()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MtPrintClient");
            var probe = new TestPrintAppIsStartTaskManager();
            var seen = new Dictionary<PrintPlatEnums, bool>();
            // Records the latest report per platform; each Work call overwrites the values from
            // the previous one.
            probe.onConnection += (plat, isConnected) => { lock (seen) seen[plat] = isConnected; };

            // The component is started by hand with its folder as working directory, so the probe
            // has to find the running process and save that folder in the print config.
            System.Diagnostics.Process.Start(new ProcessStartInfo(Path.Combine(folder, "MtPrintClient.exe")) { UseShellExecute = false, WorkingDirectory = folder });
            Assert.True(Running(PrintPlatEnums.美团, 10));
            probe.Work();
            Assert.True(seen[PrintPlatEnums.美团]);
            Assert.False(seen[PrintPlatEnums.得物]);
            Assert.Equal(folder, MemoryPrintConfig.LoadPrintConfig().Single(c => c.PrintPlat == PrintPlatEnums.美团).FolderPath);

            // Kills the components early so the second Work call sees 美团 gone.
            Dispose();
            probe.Work();
            Assert.False(seen[PrintPlatEnums.美团]);
        }
    }
}
