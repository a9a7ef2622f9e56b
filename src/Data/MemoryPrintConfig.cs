/*
 * Persists the list of print configurations as UTF-8 JSON in PrintConfig.txt under the App_Data
 * folder of the application base directory. Loading and saving share one static lock, so within
 * the process a read never overlaps a write, and both create the folder when it is absent.
 */
using EltaRia.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EltaRia.Data
{
    /// <summary>
    /// 打印配置
    /// </summary>
    public class MemoryPrintConfig
    {
        #region 读取打印配置
        private static object __LOCK__ = new object();
        /// <summary>
        /// Built once from the base directory, so every load and save uses the same absolute path.
        /// </summary>
        static string printConfigFile = AppDomain.CurrentDomain.BaseDirectory + "\\App_Data\\" + "PrintConfig.txt";//打印配置
        /// <summary>
        /// 读取打印配置
        /// </summary>
        /// <returns></returns>
        public static List<PrintConfig> LoadPrintConfig()
        {
            List<PrintConfig> lstPrintConfigLoad = new List<PrintConfig>();
            var dir = Path.GetDirectoryName(printConfigFile);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (System.IO.File.Exists(printConfigFile))
            {
                lock (__LOCK__)
                {
                    try
                    {
                        // Any read or parse error is logged and leaves the empty list, so a
                        // corrupt file gives no configurations instead of an exception.
                        lstPrintConfigLoad = JsonUtils.DeJson<List<PrintConfig>>(System.IO.File.ReadAllText(printConfigFile, Encoding.UTF8));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(LogLevel.Error, ex.ToString());
                    }
                }
            }
            // A null parse result also becomes an empty list, so callers never receive null.
            return lstPrintConfigLoad == null ? new List<PrintConfig>() : lstPrintConfigLoad;
        }
        #endregion

        #region 保存打印配置
        /// <summary>
        /// 保存打印配置文件
        /// </summary>
        public static void SavePrintConfig(List<PrintConfig> configs)
        {
            lock (__LOCK__)
            {
                var savePath = Path.GetDirectoryName(printConfigFile);
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
                // A null argument writes nothing and leaves any existing file unchanged.
                if (configs != null)
                {
                    System.IO.File.WriteAllText(printConfigFile, JsonUtils.ToJson(configs), Encoding.UTF8);
                }
            }
        }
        #endregion

    }
}
