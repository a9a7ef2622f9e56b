using EltaRia.TaskManager;
using EltaRia.View;
using System;
using System.Collections.Generic;
using System.Threading;

namespace EltaRia
{
    static class Program
    {
        /// <summary>
        /// 启动任务管理（组件探测、打印服务）和 8100 文件服务，运行到进程结束
        /// </summary>
        [STAThread]
        static void Main()
        {
            var taskManager = TaskManager.TaskManager.Ins;
            var httpServer = new MyHttpServer();
            taskManager.Start(new List<TaskManagerPlugInsEnum>() { TaskManagerPlugInsEnum.TestPrintAppIsStart, TaskManagerPlugInsEnum.PrintTaskManager });
            httpServer.Start(8100);
            var closed = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                closed.Set();
            };
            closed.WaitOne();
            taskManager.Stop();
            httpServer.close();
        }
    }
}
