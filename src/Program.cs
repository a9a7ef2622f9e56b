/*
 * Starts the Windows Forms application with visual styles and runs the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace EltaRia
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点：主界面加载时启动任务管理（组件探测、打印服务）和 8100 文件服务
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }
    }
}
