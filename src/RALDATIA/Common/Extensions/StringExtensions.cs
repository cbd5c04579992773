/*
 * Adds two string extension methods. One hands attribute encoding to HttpUtility; the other
 * rewrites single quotes and angle brackets one character at a time.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web;

namespace RALDATIA.Common.Extensions
{
    /// <remarks>
    /// 标签清理以结合JS标签清理和过滤
    /// </remarks>
    public static class StringExtensions
    {

        /// <summary>
        /// 字符串HMTL编解码方法 替代Server.HTMLEncode()
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string HtmlAttributeEncode(this string s)
        {
            return HttpUtility.HtmlAttributeEncode(s);
        }

        /// <summary>
        /// 清除不安全标签
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ClearTag(this string s)
        {
            // Null comes back as null, and an empty string as an empty string.
            if (s == null)
                return null;
            char[] Strtochar = s.ToCharArray(); 
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Strtochar.Length; i++)
            {

                // Each single quote becomes an underscore and angle brackets become square
                // brackets; every other character, '=' included, is copied as is. For example, "<a
                // href='x'>" turns into "[a href=_x_]".
                switch (Strtochar[i])
                {
                    case '\'':
                        sb.Append("_");
                        break;
                    case '<':
                        sb.Append("[");
                        break;
                    case '>':
                        sb.Append("]");
                        break;
                    case '=':
                    default:
                        sb.Append(Strtochar[i]);
                        break;
                }
            }
            return sb.ToString();
        }       
    }
}
