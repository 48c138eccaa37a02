/*
 * Wraps Json.NET so callers can read JSON into the shape of an anonymous template object.
 */
using Newtonsoft.Json;

namespace import_questions_c.util
{
    public class JsonHelper
    {
        /// <summary>
        /// 按匿名对象的形状反序列化JSON
        /// </summary>
        public static T DeserializeAnonymousType<T>(string json, T anonymousObject)
        {
            return JsonConvert.DeserializeAnonymousType(json, anonymousObject);
        }
    }
}
