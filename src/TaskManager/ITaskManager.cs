/*
 * Contract for a timer-polled plug-in: decide whether to work, do the work, and start or stop.
 */
namespace EltaRia.TaskManager
{
    /// <summary>
    /// 任务管理插件
    /// </summary>
    public interface ITaskManager
    {
        bool IsNeedWork(int timerPeriod);
        void Work();
        void BeginStop();
        void BeginStart();
        bool IsStop();
    }
}
