/*
 * Printing state of a single waybill, numbered from 0 (none) to 6.
 */
namespace EltaRia.Core
{
    /// <summary>
    /// 单个运单的打印状态
    /// </summary>
    public enum PrintStatus
    {
        无 = 0,
        打印中 = 1,
        渲染中 = 2,
        打印完成 = 3,
        打印成功 = 4,
        打印失败 = 5,
        打印不成功 = 6
    }
}
