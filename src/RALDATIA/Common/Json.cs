/*
 * Converts between objects and JSON text with Newtonsoft.Json. Both writers serialize with the
 * default settings, and fromJSON maps the parsed tokens back to a DataTable, an ArrayList or a
 * plain value.
 */
using System.Collections;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALDATIA.Common
{
    /// <summary>
    /// JSON 转换类
    /// </summary>
    public class Json
    {
        /// <summary>
        /// 对象转为 JSON 文本
        /// </summary>
        public static string toJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// 对象转为 JSON 文本：DataTable 为行对象的数组，单个值为 JSON 常量
        /// </summary>
        public static string Obj2JSON(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// JSON 文本转为对象：对象数组(Obj2JSON 写出的 DataTable)为 DataTable，其他数组为 ArrayList，
        /// 空文本为 null
        /// </summary>
        public static object fromJSON(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // DateParseHandling.None keeps date strings as text, so a DateTime written by Obj2JSON
            // reads back as a string.
            JToken token = JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            if (token is JArray array)
            {
                // Only the first element is checked. If it is an object, the whole array becomes a
                // DataTable. An empty array becomes an empty ArrayList.
                if (array.Count > 0 && array[0] is JObject)
                    return array.ToObject<DataTable>();
                ArrayList list = new ArrayList();
                foreach (JToken item in array)
                    list.Add(item is JValue value ? value.Value : item.ToString());
                return list;
            }
            // A top-level integer comes back as long and a number with a fraction as double.
            return token is JValue v ? v.Value : token.ToObject<object>();
        }
    }
}
