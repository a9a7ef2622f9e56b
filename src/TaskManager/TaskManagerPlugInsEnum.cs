/*
 * Names the two task manager plug-ins.
 */
namespace EltaRia.TaskManager
{
    /// <summary>
    /// 任务管理插件
    /// </summary>
    public enum TaskManagerPlugInsEnum
    {
        TestPrintAppIsStart,
        PrintTaskManager
    }
}
