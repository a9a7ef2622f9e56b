using System;

namespace EltaRia.Core
{
    /// <summary>
    /// 打印平台组件的描述：显示名称、安装目录、程序名、进程名、端口、日志目录、开机启动项
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MyDescriptionAttribute : Attribute
    {
        /// <summary>
        /// 显示名称，与枚举名相同
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 组件目录，相对程序目录，以 \ 开头和结尾
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 组件程序名（含 .exe）
        /// </summary>
        public string ExeName { get; set; }

        /// <summary>
        /// 组件进程名（不含 .exe），多个以 | 分隔，第一个为主进程
        /// </summary>
        public string AppProcessesNames { get; set; }

        /// <summary>
        /// 组件 WebSocket 端口
        /// </summary>
        public int WsPort { get; set; }

        /// <summary>
        /// 日志目录，相对程序目录
        /// </summary>
        public string LogFilePath { get; set; }

        /// <summary>
        /// 开机启动项名称
        /// </summary>
        public string RunKey { get; set; }

        /// <summary>
        /// 读取平台上的描述，没有时返回 null
        /// </summary>
        public static MyDescriptionAttribute GetAttribute(PrintPlatEnums plat)
        {
            var field = typeof(PrintPlatEnums).GetField(plat.ToString());
            return field == null ? null : (MyDescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(MyDescriptionAttribute));
        }
    }
}
