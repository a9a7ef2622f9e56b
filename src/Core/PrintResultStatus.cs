/*
 * States a print task can report, from waiting through rendering and printing to finished, failed
 * or disconnected.
 */
namespace EltaRia.Core
{
    /// <summary>
    /// 打印任务的状态
    /// </summary>
    public enum PrintResultStatus
    {
        等待 = 0,
        处理中 = 1,
        打印中 = 2,
        渲染中 = 3,
        打印完成 = 4,
        打印成功 = 5,
        部分完成 = 6,
        预览完成 = 7,
        打印异常 = 8,
        打印失败 = 9,
        失败 = 10,
        连接断开 = 11
    }
}
