/*
 * Sends signed form POST requests to an order API gateway and maps its JSON replies onto model
 * objects. Post adds the system parameters, signs them with CreateSign, encodes them with PostData
 * and returns the reply text, or a synthetic error_response on any exception. JsonParseOrder reads
 * a search reply holding many orders and JsonParseOneOrder a reply holding one. Both deserialize
 * with JsonToDic, unwrap the envelope with IsCheckExits or CheckOneExits, and copy each field onto
 * a new T by name through JsonToObject. Nested item lists become OrderItem lists, and consignee
 * fields are flattened onto the order itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;

namespace RALDATIA.OrderAPI
{
    public class JDAPI
    {
        public JDAPI()
        { 
        
        }

        public static Dictionary<string, object> JsonToDic(string strjson)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();

            // JavaScriptSerializer yields a Dictionary<string, object> for a JSON object and
            // object[] for an array, so a reply whose top level is not an object fails this cast.
            return (Dictionary<string, object>)json.DeserializeObject(strjson);
        }


        /// <summary>
        /// Unwraps a search reply: returns true with the order_search object in sd2 only when
        /// order_search_response holds that key. code gets zh_desc from error_response when the
        /// success wrapper is absent, otherwise the wrapper's code value.
        /// </summary>
        public static bool IsCheckExits(Dictionary<string, object> jsonDic, out Dictionary<string, object> sd2, out string code)
        {
            Dictionary<string, object> sd;
            sd2 = null;
            code = string.Empty;
            if (!jsonDic.ContainsKey("order_search_response"))            
            {
                // A reply with neither wrapper has no error_response either, and this indexer
                // throws KeyNotFoundException.
                sd = (Dictionary<string, object>)jsonDic["error_response"];
                code = sd["zh_desc"]?.ToString();
                return false;
            }
            else
            {
                sd = (Dictionary<string, object>)jsonDic["order_search_response"];
                // The wrapper must contain a code key or the indexer throws; a JSON null code
                // gives null.
                code = sd["code"]?.ToString();
                if (!sd.ContainsKey("order_search"))
                {
                    return false;
                }
                else
                {
                    sd2 = (Dictionary<string, object>)sd["order_search"];
                    return true;
                }
            }

            
        }

        /// <summary>
        /// Parsed orders are appended to the caller's objs, so an exception part way through leaves
        /// the earlier orders in it. Returns false when the envelope check fails or order_info_list
        /// is null or empty text; ordertotal is set only after those checks.
        /// </summary>
        public static bool JsonParseOrder<T>(string str, List<T> objs,out string ordertotal,out string code)
        {
            Dictionary<string, object> sd = null;
            ordertotal = string.Empty;
            if (!IsCheckExits(JsonToDic(str), out sd, out code))
            {
                return false;
            }
            // A missing order_info_list key throws rather than returning false; a JSON null gives
            // null text and returns false.
            if (string.IsNullOrEmpty(sd["order_info_list"]?.ToString()))
            {
                return false;
            }
			
			// The list must be a JSON array, and each element must be a JSON object, since it is
			// cast to a dictionary below.
			object[] items = (object[])sd["order_info_list"];
			ordertotal = sd["order_total"]?.ToString();
			
			for (int i = 0; i < items.Length; i++)
            {
                Dictionary<string, object> sd2 = (Dictionary<string, object>)items[i];
                // T needs a public parameterless constructor for Activator.CreateInstance.
                T obj = (T)Activator.CreateInstance(typeof(T));    
                foreach (KeyValuePair<string, object> opair in sd2)
                {
                    // Item lists become OrderItem objects whose fields are copied by name; a JSON
                    // null list gives an empty list, which is then set on T's property named
                    // item_info_list if T has one.
                    if (opair.Key == "item_info_list")
                    {
                        List<RALDATIA.Model.OrderItem> orderitemList = new List<RALDATIA.Model.OrderItem>();
                        object[] itemsd = (object[])opair.Value ?? new object[0];
                        for (int j = 0; j < itemsd.Length; j++)
                        {
                            RALDATIA.Model.OrderItem item = new RALDATIA.Model.OrderItem();
                            JsonToDictionary(item, itemsd[j]);
                            orderitemList.Add(item);
                        }
                        JsonToObject(obj, opair.Key, orderitemList);
                    }
                    else if (opair.Key == "consignee_info")
                    {
                        // Consignee fields are set on the order itself, so a nested key lands on
                        // T's property of the same name.
                        JsonToDictionary(obj, opair.Value);
                    }
                    else
                    {
                        // Three fixed delivery-day texts are replaced by the codes 01, 02 and 03;
                        // any other value passes through as its ToString text, and a JSON null as
                        // null.
                        string dValue = string.Empty;
                        if (opair.Value?.ToString() == "只工作日送货(双休日、假日不用送)") dValue = "01";
                        if (opair.Value?.ToString() == "工作日、双休日与假日均可送货") dValue = "02";
                        if (opair.Value?.ToString() == "只双休日、假日送货(工作日不用送)") dValue = "03";
                        if (!string.IsNullOrEmpty(dValue)) JsonToObject(obj, opair.Key, dValue);
                        else
                            JsonToObject(obj, opair.Key, opair.Value?.ToString());
                    }
                }
                objs.Add(obj);
            }
            return true;
        }


        /// <summary>
        ///检测是否获取到数据
        /// </summary>
        /// <param name="jsonDic"></param>
        /// <param name="sd2"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool CheckOneExits(Dictionary<string, object> jsonDic, out Dictionary<string, object> sd2, out string code)
        {
            Dictionary<string, object> sd;
            sd2 = null;
            code = string.Empty;
            // Same unwrapping as IsCheckExits but for a single-order reply: order_get_response
            // must hold order, which goes to sd2.
            if (!jsonDic.ContainsKey("order_get_response"))
            {
                sd = (Dictionary<string, object>)jsonDic["error_response"];
                code = sd["zh_desc"]?.ToString();
                return false;
            }
            else
            {
                sd = (Dictionary<string, object>)jsonDic["order_get_response"];
                code = sd["code"]?.ToString();
                if (!sd.ContainsKey("order"))
                {
                    return false;
                }
                else
                {
                    sd2 = (Dictionary<string, object>)sd["order"];
                    return true;
                }
            }


        }


        /// <summary>
        /// Reads one order from orderInfo inside the unwrapped order object and fills a new T with
        /// the same field rules as JsonParseOrder. The result is returned through as, so it is null
        /// when T is not ParentOrder or a type derived from it, even though the fields were set.
        /// </summary>
        public static RALDATIA.Model.ParentOrder JsonParseOneOrder<T>(string str,out string code)
        {
            Dictionary<string, object> sd = null;
            if (!CheckOneExits(JsonToDic(str), out sd, out code))
            {
                return null;
            }
            // Unlike JsonParseOrder, a missing orderInfo key returns null instead of throwing.
            if (!sd.ContainsKey("orderInfo"))
            {
                return null;
            }
            if (string.IsNullOrEmpty(sd["orderInfo"]?.ToString()))
            {
                return null;
            }
            // orderInfo must be a JSON object here, not an array.
            Dictionary<string, object> sd2 = (Dictionary<string, object>)sd["orderInfo"];
            T obj = (T)Activator.CreateInstance(typeof(T));
            foreach (KeyValuePair<string, object> opair in sd2)
            {
                if (opair.Key == "item_info_list")
                {
                    List<RALDATIA.Model.OrderItem> orderitemList = new List<RALDATIA.Model.OrderItem>();
                    object[] itemsd = (object[])opair.Value ?? new object[0];
                    for (int j = 0; j < itemsd.Length; j++)
                    {
                        RALDATIA.Model.OrderItem item = new RALDATIA.Model.OrderItem();
                        JsonToDictionary(item, itemsd[j]);
                        orderitemList.Add(item);
                    }
                    JsonToObject(obj, opair.Key, orderitemList);
                }
                else if (opair.Key == "consignee_info")
                {
                    JsonToDictionary(obj, opair.Value);
                }
                else
                {
                    string dValue = string.Empty;
                    if (opair.Value?.ToString() == "只工作日送货(双休日、假日不用送)") dValue = "01";
                    if (opair.Value?.ToString() == "工作日、双休日与假日均可送货") dValue = "02";
                    if (opair.Value?.ToString() == "只双休日、假日送货(工作日不用送)") dValue = "03";
                    if(!string.IsNullOrEmpty(dValue))   JsonToObject(obj, opair.Key, dValue);
                    else
                        JsonToObject(obj, opair.Key, opair.Value?.ToString());
                }
            }

            return obj as RALDATIA.Model.ParentOrder;
        }

        /// <summary>
        /// 解析json
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="jsonvalue"></param>
        /// <returns></returns>
        public static Dictionary<string, object> JsonToDictionary(object obj, object jsonvalue)
        {
            // jsonvalue must be a JSON object or null (no fields). Every value is handed over as
            // its ToString() text, a JSON null as null, and the same dictionary is returned.
            Dictionary<string, object> item = (Dictionary<string, object>)jsonvalue ?? new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> oPair in item)
            {
                JsonToObject(obj, oPair.Key, oPair.Value?.ToString());
            }
            return item;
        }

        /// <summary>
        /// 通过 json，把值赋给 Model
        /// </summary>
        /// <param name="oPut">方法并没有实际返回一个新对象，而是将传入的对象进行修改返回</param>
        /// <param name="name">key </param>
        /// <param name="value">该key对应的 值 ， 由于json对应不同属性进行转换</param>
        protected static void JsonToObject(object oPut, string name, object value)
        {
            //获取类型属性
            System.ComponentModel.PropertyDescriptor descriptor = System.ComponentModel.TypeDescriptor.GetProperties(oPut).Find(name, true);
            // The property lookup ignores case, so key order_id matches property Order_ID; keys
            // with no property are skipped.
            if (descriptor != null)
            {
                // Convert parses int, long, double, DateTime, bool and decimal properties from the
                // string text. An empty or non-numeric string throws FormatException, which aborts
                // the whole parse.
                if (descriptor.PropertyType == typeof(int) || descriptor.PropertyType == typeof(long) || descriptor.PropertyType == typeof(double) || descriptor.PropertyType == typeof(string) || descriptor.PropertyType == typeof(DateTime) || descriptor.PropertyType == typeof(bool) || descriptor.PropertyType == typeof(decimal))
                {
                    // Convert maps a null value to the type's default: 0 for numbers, false for
                    // bool and DateTime.MinValue for dates, so a JSON null does not throw.
                    if (descriptor.PropertyType == typeof(int))
                    {
                        descriptor.SetValue(oPut, Convert.ToInt32(value));
                    }
                    else if (descriptor.PropertyType == typeof(long))
                    {
                        descriptor.SetValue(oPut, Convert.ToInt64(value));
                    }
                    else if (descriptor.PropertyType == typeof(double))
                    {
                        descriptor.SetValue(oPut, Convert.ToDouble(value));
                    }
                    else if (descriptor.PropertyType == typeof(bool))
                    {
                        // Only text such as True or false converts here; 1 or 0 as text throws
                        // FormatException.
                        descriptor.SetValue(oPut, Convert.ToBoolean(value));
                    }
                    else if (descriptor.PropertyType == typeof(decimal))
                    {
                        descriptor.SetValue(oPut, Convert.ToDecimal(value));
                    }
                    else if (descriptor.PropertyType == typeof(DateTime))
                    {
                        descriptor.SetValue(oPut, Convert.ToDateTime(value));
                    }
                    else
                    {
                        // string properties take the text unchanged.
                        descriptor.SetValue(oPut, value);
                    }
                }
                else
                {
                    // Other property types, such as the OrderItem list, are assigned as given, so
                    // the value must already match the property's type.
                    descriptor.SetValue(oPut, value);
                }

            }
            else
            {
                //未匹配上json中的key
            }
        }



        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="param">post参数，不包括sign</param>
        /// <param name="url">请求的url</param>
        /// <param name="appkey">应用key</param>
        /// <param name="appSecret">应用加密串</param>
        /// <param name="access_token">access_token</param>
        /// <param name="method">访问API名</param>
        /// <returns>返回对象</returns>
        public static string Post(string url, string appkey, string appSecret, string method, string access_token, IDictionary<string, string> param)
        {
           
            // The system parameters are added to the caller's dictionary. Passing one that already
            // holds any of these keys, or reusing it for a second call, makes Add throw. Any
            // exception is caught, and its message is returned as the gateway's own error reply
            // (error_response.zh_desc), which the parsers report as a failure with that code.
            try
            {
                //组装系统参数
                param.Add("app_key", appkey);
                param.Add("access_token", access_token);
                param.Add("method", method);
                // The timestamp uses local time in yyyy-MM-dd HH:mm:ss form.
                param.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                param.Add("v", "2.0");
                // The sign is computed last, over every parameter added so far, so it covers
                // app_key, access_token, method, timestamp, v and the caller's own pairs.
                param.Add("sign", JDAPI.CreateSign(param, appSecret));
                string result = string.Empty;

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.KeepAlive = true;
                req.UserAgent = "SpaceTimeApp2.0";
                // Timeout is in milliseconds: 300000 ms is five minutes.
                req.Timeout = 300000;
                req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                // The body holds the signed pairs plus sign, form-encoded by PostData.
                byte[] postData = Encoding.UTF8.GetBytes(PostData(param));
                Stream reqStream = req.GetRequestStream();
                reqStream.Write(postData, 0, postData.Length);
                reqStream.Close();

                HttpWebResponse rsp = (HttpWebResponse)req.GetResponse();
                // The reply is decoded with the charset named in the response headers; if that
                // name is empty or unknown, GetEncoding throws and the catch turns it into an
                // error_response.
                Encoding encoding = Encoding.GetEncoding(rsp.CharacterSet);
                Stream stream = null;
                StreamReader reader = null;

                stream = rsp.GetResponseStream();
                reader = new StreamReader(stream, encoding);
                result = reader.ReadToEnd();


                if (reader != null)
                    reader.Close();
                if (stream != null)
                    stream.Close();
                if (rsp != null)
                    rsp.Close();
                return result;
                
               
            }
            catch (Exception ex)
            {
                return new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "error_response", new Dictionary<string, object> { { "zh_desc", ex.Message } } } });
            }
           
            
         
        }
 

        /// <summary>
        /// Post数据格式化
        /// </summary>
        /// <param name="parameters">参数集合</param>
        /// <returns>Post字符串</returns>
        
        protected static string PostData(IDictionary<string, string> parameters)
        {
            // Pairs with an empty key or value are left out. CreateSign uses the same rule, so the
            // pairs sent and the pairs signed stay the same. Values are URL-encoded as UTF-8.
            IEnumerator<KeyValuePair<string, string>> dem = parameters.GetEnumerator();
            StringBuilder query = new StringBuilder();
            while (dem.MoveNext())
            {
                string key = dem.Current.Key;
                string value = dem.Current.Value;
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                {

                    query.Append("&" + key).Append("=").Append(System.Web.HttpUtility.UrlEncode(value, Encoding.UTF8));
                }
            }
            // Drops the leading ampersand: pairs a=1 and b=2 give &a=1&b=2, then a=1&b=2. With no
            // pair kept, the builder is empty and Remove throws ArgumentOutOfRangeException.
            query.Remove(0, 1);
            return query.ToString();
        }

        /// <summary>
        /// 生成签名消息摘要
        /// </summary>
        /// <param name="parameters">json字符串化的请求参数集合</param>
        /// <param name="secret">应用密钥</param>
        /// <returns>消息摘要</returns>
        protected static string CreateSign(IDictionary<string, string> parameters, string secret)
        {
            // Removes sign from the caller's dictionary so an earlier signature is never signed
            // again; Post adds the new one right after.
            parameters.Remove("sign");
            // Keys are ordered by the default string comparer, and the signature depends on that
            // order.
            IDictionary<string, string> sortedParams = new SortedDictionary<string, string>(parameters);
            IEnumerator<KeyValuePair<string, string>> dem = sortedParams.GetEnumerator();
            // The digest input is secret, then each key directly followed by its value, then
            // secret again: secret S with v=2.0 and method=m gives Smethodmv2.0S.
            StringBuilder query = new StringBuilder(secret);
            while (dem.MoveNext())
            {
                string key = dem.Current.Key;
                string value = dem.Current.Value;
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                {

                    query.Append(key).Append(value);
                }
            }
            query.Append(secret);

            return MD5_c(query.ToString());
        }



        /// <summary>
        /// 32位MD5签名
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        protected static string MD5_c(string str)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(str));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // X2 writes each byte as two uppercase hex digits, so the 16-byte digest becomes
                // 32 characters.
                sBuilder.Append(data[i].ToString("X2"));
            }
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }
}
