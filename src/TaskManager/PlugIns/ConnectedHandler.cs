using EltaRia.Core;

namespace EltaRia.TaskManager.PlugIns
{
    /// <summary>
    /// 打印组件是否在运行
    /// </summary>
    public delegate void ConnectedHandler(PrintPlatEnums plat, bool isConnected);
}
