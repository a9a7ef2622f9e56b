using System.Xml.Serialization;

namespace EltaRia
{
    /// <summary>
    /// 在上传文件服务器上存放的升级信息
    /// </summary>
    [XmlRootAttribute("xml")]
    public class SoftUpgradeClient
    {

        /// <summary>
        /// Read from an XML document whose root element is named xml. Each property maps to a child
        /// element with the same case-sensitive name, so renaming a property changes the element it
        /// expects. Absent elements leave strings null and IsForceUpdate false.
        /// </summary>
        public string Version { get; set; }


        public string FilePath { get; set; }


        /// <summary>
        /// Held as a separate element beside FilePath. Neither path is checked for format here.
        /// </summary>
        public string FilePath32 { get; set; }


        /// <summary>
        /// 是否强制升级，true：是  false：否（可以人为选择是否升级）
        /// </summary>
        public bool IsForceUpdate { get; set; }

        /// <summary>
        /// 菜鸟cainiao配置url
        /// </summary>
        public string cnUrl { get; set; }

        /// <summary>
        /// 京东jd配置url
        /// </summary>
        public string jdUrl { get; set; }

        /// <summary>
        /// 拼多多pdd配置地址
        /// </summary>
        public string pddUrl { get; set; }

        /// <summary>
        /// 抖音dy配置地址
        /// </summary>
        public string dyUrl { get; set; }

        /// <summary>
        /// 唯品会wph配置地址
        /// </summary>
        public string wphUrl { get; set; }

        /// <summary>
        /// 快手ks配置地址
        /// </summary>
        public string ksUrl { get; set; }

        /// <summary>
        /// 华为hw配置地址
        /// </summary>
        public string hwUrl { get; set; }

        /// <summary>
        /// 美团mt配置地址
        /// </summary>
        public string mtUrl { get; set; }

        /// <summary>
        /// 小红书xhs配置地址
        /// </summary>
        public string xhsUrl { get; set; }

        /// <summary>
        /// 爱库存akc配置地址
        /// </summary>
        public string akcUrl { get; set; }

        /// <summary>
        /// 视频号sph配置地址
        /// </summary>
        public string sphUrl { get; set; }

        /// <summary>
        /// 得物dw配置地址
        /// </summary>
        public string dwUrl { get; set; }
    }
}
