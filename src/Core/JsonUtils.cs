/*
 * Extension methods that turn any object into JSON text, and JSON text back into a typed object,
 * using Json.NET default settings.
 */
using Newtonsoft.Json;

namespace EltaRia.Core
{
    /// <summary>
    /// JSON 序列化
    /// </summary>
    public static class JsonUtils
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
