/*
 * Runs an action so that any exception is logged with a caption and handed to an optional callback
 * instead of propagating.
 */
using System;

namespace EltaRia.Core
{
    public static class ServiceUtils
    {
        /// <summary>
        /// 执行并捕获异常：异常写入日志后交给 funError，不再抛出
        /// </summary>
        public static void DoTryCatch(string caption, Action fun, Action<Exception> funError = null)
        {
            try
            {
                fun();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.Error, caption + ":" + ex.ToString());
                // An exception thrown by funError itself is not caught here.
                funError?.Invoke(ex);
            }
        }
    }
}
