/*
 * Deserializes XML text into the given type with XmlSerializer; malformed input throws
 * InvalidOperationException.
 */
using System.IO;
using System.Xml.Serialization;

namespace EltaRia.Core
{
    public static class XmlUtils
    {
        /// <summary>
        /// 将 XML 文本反序列化为对象
        /// </summary>
        public static T AutoDeXML<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
