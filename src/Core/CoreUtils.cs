using System;
using System.Diagnostics;
using System.IO;

namespace EltaRia.Core
{
    public static class CoreUtils
    {
        /// <summary>
        /// 以组件目录为工作目录直接启动组件程序
        /// </summary>
        public static void ShellExecute(string folder, string exeName)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(folder, exeName))
            {
                WorkingDirectory = folder,
                UseShellExecute = false
            });
        }

        public static string GetGuid()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
