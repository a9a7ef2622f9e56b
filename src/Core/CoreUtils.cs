/*
 * Starts an external program through the Windows shell with a chosen working directory, logging a
 * failure instead of throwing, and makes compact GUID strings.
 */
using System;
using System.Runtime.InteropServices;

namespace EltaRia.Core
{
    public static class CoreUtils
    {
        [DllImport("shell32.dll")]
        private static extern int ShellExecute(IntPtr hwnd, string lpszOp, string lpszFile, string lpszParams, string lpszDir, int FsShowCmd);

        /// <summary>
        /// 以组件目录为工作目录启动组件程序（同窗体所用的 ShellExecute）；启动失败只记日志
        /// </summary>
        public static void ShellExecute(string folder, string exeName)
        {
            int result = ShellExecute(IntPtr.Zero, "open", exeName, "", folder, 1);
            // ShellExecute returns a value above 32 on success; 32 or less is an error code, which
            // is logged with the program name.
            if (result <= 32)
            {
                LogHelper.WriteLog(LogLevel.Error, "启动" + exeName + "失败：" + result);
            }
        }

        public static string GetGuid()
        {
            // Format N gives 32 hex digits with no hyphens or braces.
            return Guid.NewGuid().ToString("N");
        }
    }
}
