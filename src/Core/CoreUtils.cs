using System;
using System.Diagnostics;
using System.IO;

namespace EltaRia.Core
{
    public static class CoreUtils
    {
        /// <summary>
        /// 以组件目录为工作目录直接启动组件程序；启动失败只记日志。目录中的 \ 按本系统的分隔符处理
        /// </summary>
        public static void ShellExecute(string folder, string exeName)
        {
            try
            {
                folder = folder.Replace('\\', Path.DirectorySeparatorChar);
                Process.Start(new ProcessStartInfo(Path.Combine(folder, exeName))
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false
                });
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, "启动" + exeName + "失败：" + ex.Message);
            }
        }

        public static string GetGuid()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
