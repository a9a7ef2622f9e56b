using EltaRia.Core;

namespace EltaRia.Data
{
    /// <summary>
    /// 打印配置
    /// </summary>
    public class PrintConfig
    {
        /// <summary>
        /// 打印平台
        /// </summary>
		public PrintPlatEnums PrintPlat { get; set; }

        /// <summary>
        /// 文档存储位置
        /// </summary>
        public string FolderPath { get; set; }

    }
}
