/*
 * Lists the print platforms with their numeric codes. Most members carry a MyDescription attribute
 * that MyDescriptionAttribute.GetAttribute reads back: the component's display name, folder,
 * executable, process names, WebSocket port, log folder and startup entry. Paths are relative to
 * the program folder and start and end with a backslash. Two members carry no attribute, so
 * GetAttribute returns null for them and callers must handle that.
 */
namespace EltaRia.Core
{
    /// <summary>
    /// 打印平台
    /// </summary>
    public enum PrintPlatEnums
    {
        /// <summary>
        /// Values start at 1. The member with value 13 has the same port, folders, executable and
        /// startup entry as this one, so the two share one running component.
        /// </summary>
        [MyDescription(DisplayName = "菜鸟", WsPort = 13528, FilePath = "\\CnPrintClient\\", ExeName = "CnPrintClient.exe", AppProcessesNames = "CnPrintClient", LogFilePath = "\\CnPrintClient\\log\\", RunKey = "CnPrintClient")]
        菜鸟 = 1,
        [MyDescription(DisplayName = "京东", WsPort = 9113, FilePath = "\\JdPrintClient\\", ExeName = "JdPrintClient.exe", AppProcessesNames = "JdPrintClient", LogFilePath = "\\JdPrintClient\\log\\", RunKey = "JdPrintClient")]
        京东 = 2,
        [MyDescription(DisplayName = "唯品会", WsPort = 12233, FilePath = "\\WphPrintClient\\", ExeName = "WphPrintClient.exe", AppProcessesNames = "WphPrintClient", LogFilePath = "\\WphPrintClient\\log\\", RunKey = "WphPrintClient")]
        唯品会 = 3,
        /// <summary>
        /// 日志目录在 %APPDATA% 下
        /// </summary>
        [MyDescription(DisplayName = "拼多多", WsPort = 5000, FilePath = "\\PddPrintClient\\", ExeName = "PddPrintClient.exe", AppProcessesNames = "PddPrintClient", LogFilePath = "\\PddPrintClient\\log\\", RunKey = "PddPrintClient")]
        拼多多 = 4,
        [MyDescription(DisplayName = "抖音", WsPort = 13888, FilePath = "\\DyPrintClient\\", ExeName = "DyPrintClient.exe", AppProcessesNames = "DyPrintClient", LogFilePath = "\\DyPrintClient\\log\\", RunKey = "DyPrintClient")]
        抖音 = 5,
        /// <summary>
        /// 第二个进程名是组件的打印服务进程
        /// </summary>
        [MyDescription(DisplayName = "快手", WsPort = 16888, FilePath = "\\KsPrintClient\\", ExeName = "KsPrintClient.exe", AppProcessesNames = "KsPrintClient|KsPrintService", LogFilePath = "\\KsPrintClient\\log\\", RunKey = "KsPrintClient")]
        快手 = 6,
        /// <summary>
        /// The log folder here ends in logs rather than log, as it also does for the next member.
        /// </summary>
        [MyDescription(DisplayName = "华为", WsPort = 5009, FilePath = "\\HwPrintClient\\", ExeName = "HwPrintClient.exe", AppProcessesNames = "HwPrintClient", LogFilePath = "\\HwPrintClient\\logs\\", RunKey = "HwPrintClient")]
        华为 = 7,
        [MyDescription(DisplayName = "美团", WsPort = 28613, FilePath = "\\MtPrintClient\\", ExeName = "MtPrintClient.exe", AppProcessesNames = "MtPrintClient", LogFilePath = "\\MtPrintClient\\logs\\", RunKey = "MtPrintClient")]
        美团 = 8,
        [MyDescription(DisplayName = "小红书", WsPort = 14528, FilePath = "\\XhsPrintClient\\", ExeName = "XhsPrintClient.exe", AppProcessesNames = "XhsPrintClient", LogFilePath = "\\XhsPrintClient\\log\\", RunKey = "XhsPrintClient")]
        小红书 = 9,
        [MyDescription(DisplayName = "爱库存", WsPort = 2750, FilePath = "\\AkcPrintClient\\", ExeName = "AkcPrintClient.exe", AppProcessesNames = "AkcPrintClient", LogFilePath = "\\AkcPrintClient\\log\\", RunKey = "AkcPrintClient")]
        爱库存 = 10,
        [MyDescription(DisplayName = "视频号", WsPort = 12705, FilePath = "\\SphPrintClient\\", ExeName = "SphPrintClient.exe", AppProcessesNames = "SphPrintClient", LogFilePath = "\\SphPrintClient\\log\\", RunKey = "SphPrintClient")]
        视频号 = 11,
        [MyDescription(DisplayName = "得物", WsPort = 23825, FilePath = "\\DwPrintClient\\", ExeName = "DwPrintClient.exe", AppProcessesNames = "DwPrintClient", LogFilePath = "\\DwPrintClient\\log\\", RunKey = "DwPrintClient")]
        得物 = 12,
        /// <summary>
        /// 菜鸟组件的本地缓存打印模式，与菜鸟是同一个组件
        /// </summary>
        [MyDescription(DisplayName = "菜鸟缓存打印", WsPort = 13528, FilePath = "\\CnPrintClient\\", ExeName = "CnPrintClient.exe", AppProcessesNames = "CnPrintClient", LogFilePath = "\\CnPrintClient\\log\\", RunKey = "CnPrintClient")]
        菜鸟缓存打印 = 13,
        /// <summary>
        /// Has no description attribute, so GetAttribute returns null for it.
        /// </summary>
        万里牛自定义打印 = 14,
        renrinix = 15,
        /// <summary>
        /// An alias with the same value, 15, as the previous member. ToString on 15 may return
        /// either name, and neither name has a description attribute.
        /// </summary>
        万里牛 = renrinix
    }
}
