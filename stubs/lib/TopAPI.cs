// Stands in for the TaoBao open-platform (TOP) client the shop used: TopAPI (a signed call to the
// gateway) and Parser (the XML reply mapped onto model objects), which no package registry serves.
// It holds only the members the shop calls (Business/TaoBaoOrderOP.cs): TopAPI.Post and the two
// Parser.XmlToObject2 overloads. They sit in RALDATIA.OrderAPI beside their sibling JDAPI.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace RALDATIA.OrderAPI
{
    /// <summary>
    /// Calls one TOP method. The gateway address, app key and secret come from the appSettings
    /// keys TopApiUrl, TopAppKey and TopAppSecret.
    /// </summary>
    public class TopAPI
    {
        private const string DEFAULT_URL = "https://gw.api.taobao.com/router/rest";

        /// <summary>
        /// Adds the system parameters (method, session, timestamp in GMT+8, format=xml, v=2.0,
        /// app_key, sign_method=md5, sign), posts everything as a form to the gateway and returns
        /// the reply body. Empty values are neither sent nor signed. An HTTP error status still
        /// returns its body; a failed connection throws the WebException.
        /// </summary>
        public static string Post(string method, string session, IDictionary<string, string> param)
        {
            string url = ConfigurationManager.AppSettings["TopApiUrl"];
            if (string.IsNullOrEmpty(url))
                url = DEFAULT_URL;
            string appKey = ConfigurationManager.AppSettings["TopAppKey"] ?? "";
            string secret = ConfigurationManager.AppSettings["TopAppSecret"] ?? "";

            SortedDictionary<string, string> all = new SortedDictionary<string, string>(StringComparer.Ordinal);
            if (param != null)
            {
                foreach (KeyValuePair<string, string> pair in param)
                    all[pair.Key] = pair.Value;
            }
            all["method"] = method;
            all["session"] = session;
            all["timestamp"] = DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            all["format"] = "xml";
            all["v"] = "2.0";
            all["app_key"] = appKey;
            all["sign_method"] = "md5";
            all.Remove("sign");

            StringBuilder signText = new StringBuilder(secret);
            StringBuilder form = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in all)
            {
                if (string.IsNullOrEmpty(pair.Key) || string.IsNullOrEmpty(pair.Value))
                    continue;
                signText.Append(pair.Key).Append(pair.Value);
                form.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value)).Append('&');
            }
            signText.Append(secret);
            form.Append("sign=").Append(Md5Upper(signText.ToString()));

            byte[] body = Encoding.UTF8.GetBytes(form.ToString());
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            request.ContentLength = body.Length;
            request.Timeout = 30000;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return ReadBody(response);
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                    throw;
                using (WebResponse response = ex.Response)
                {
                    return ReadBody(response);
                }
            }
        }

        private static string ReadBody(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static string Md5Upper(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash)
                    hex.Append(b.ToString("X2"));
                return hex.ToString();
            }
        }
    }

    /// <summary>
    /// Maps a TOP XML reply onto objects: each leaf element of an item goes to the public property
    /// or field of the same name (string, int, long, decimal, double, bool, DateTime). Lists and
    /// other nested objects are left alone; the second overload fills them.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Reads the items at itemPath (for example "trades/trade") under the &lt;apiName&gt;_response
        /// root and appends one new T per item to list. An error_response, a different root or a
        /// reply that is not XML sets error.IsError and fills code, msg, sub_code, sub_msg (and
        /// args) from it; list is then left as it was.
        /// </summary>
        public void XmlToObject2<T>(string xml, string apiName, string itemPath, List<T> list, RALDATIA.Model.ErrorRsp error)
        {
            XmlElement root = Load(xml);
            if (root == null)
            {
                error.IsError = true;
                error.msg = "the reply is not XML";
                return;
            }
            if (root.Name == "error_response")
            {
                error.IsError = true;
                Fill(error, root);
                return;
            }
            if (root.Name != apiName + "_response")
            {
                error.IsError = true;
                error.msg = "unexpected reply <" + root.Name + ">";
                return;
            }

            foreach (XmlNode item in root.SelectNodes(itemPath))
                list.Add(Create<T>(item));
        }

        /// <summary>
        /// Finds the parent item at parentPath whose id element (a leaf whose name ends in "id",
        /// such as tid) equals parentId, and appends one new T per element at childPath under it
        /// (for example "orders/order") to list. An error reply or no such parent adds nothing.
        /// </summary>
        public void XmlToObject2<T>(string xml, string apiName, string parentPath, object parentId, string childPath, List<T> list)
        {
            XmlElement root = Load(xml);
            if (root == null || root.Name != apiName + "_response" || list == null)
                return;

            string id = Convert.ToString(parentId, CultureInfo.InvariantCulture);
            foreach (XmlNode parent in root.SelectNodes(parentPath))
            {
                if (!HasId(parent, id))
                    continue;
                foreach (XmlNode child in parent.SelectNodes(childPath))
                    list.Add(Create<T>(child));
                return;
            }
        }

        private static XmlElement Load(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc.DocumentElement;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static bool HasId(XmlNode parent, string id)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && IsLeaf(node)
                    && node.Name.EndsWith("id", StringComparison.Ordinal) && node.InnerText.Trim() == id)
                    return true;
            }
            return false;
        }

        private static T Create<T>(XmlNode item)
        {
            T obj = (T)Activator.CreateInstance(typeof(T));
            Fill(obj, item);
            return obj;
        }

        /// <summary>
        /// Copies each leaf child element of node onto the member of obj with the same name. A value
        /// that does not convert leaves the member as it was.
        /// </summary>
        private static void Fill(object obj, XmlNode node)
        {
            Type type = obj.GetType();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element || !IsLeaf(child))
                    continue;
                string text = child.InnerText;

                PropertyInfo prop = type.GetProperty(child.Name, BindingFlags.Public | BindingFlags.Instance);
                if (prop != null && prop.CanWrite && prop.GetSetMethod() != null)
                {
                    object value;
                    if (TryConvert(text, prop.PropertyType, out value))
                        prop.SetValue(obj, value, null);
                    continue;
                }
                FieldInfo field = type.GetField(child.Name, BindingFlags.Public | BindingFlags.Instance);
                if (field != null && !field.IsInitOnly)
                {
                    object value;
                    if (TryConvert(text, field.FieldType, out value))
                        field.SetValue(obj, value);
                }
            }
        }

        private static bool IsLeaf(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                    return false;
            }
            return true;
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                value = text;
                return true;
            }
            text = text.Trim();
            if (text.Length == 0)
                return false;
            try
            {
                if (target == typeof(bool))
                    value = text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                else if (target == typeof(DateTime))
                    value = DateTime.Parse(text, CultureInfo.InvariantCulture);
                else if (target == typeof(int) || target == typeof(long) || target == typeof(decimal)
                    || target == typeof(double) || target == typeof(float))
                    value = Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
                else
                    return false;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
