/*
 * Static, stateless string checks used across the site. They cover format checks for product IDs,
 * user names (email or mobile), phone numbers and digit strings, plus filters that blank out or
 * reject characters and SQL keywords in user input. Each method looks only at its argument. The
 * regex checks build a new Regex on every call, and passing null to them throws from Regex rather
 * than returning false.
 */
using System;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using RALDATIA.Business;

namespace RALDATIA.Common
{
    /// <summary>
    /// 安全验证统一类
    /// </summary>
    public class Verify
    {

        #region 常规验证
        /// <summary>
        /// A product ID is exactly seven characters, each an ASCII digit or a hyphen, e.g.
        /// "1234567" passes and "123456" fails.
        /// </summary>
        public static bool IsProductID(string prodid)
        {
            if (string.IsNullOrEmpty(prodid))
                return false;
            if (Verify.IsNumber(prodid) == false || prodid.Length!=7)
                return false;
            return true;
        }
        /// <summary>
        /// 验证是否是用户名
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool IsValidUserName(string userName)
        {
            // User names are accepted only as an email address or a mobile number, so a plain
            // nickname fails.
            if (Verify.IsValidEmail(userName) || Verify.IsValidMobile(userName))
                return true;
            return false;
        }
        /// <summary>
        /// 验证email的合法性
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static bool IsValidEmail(string strValue)
        {
            Regex r = new Regex(@"^([\w\.\-]+)@((([A-Za-z0-9\-]+)\.)+)[A-Za-z]{2,4}$");
            return r.IsMatch(strValue);
        }
        /// <summary>
        /// 验证固定电话号码的合法性(目前似乎无用)
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        public static bool IsValidTelephone(string inStr)
        {
            //验证固话号码
            //			2-5位区号（可带括号或横杠）
            //			5-9位数字：电话号码

            string pattern = @"(^(\((\d{2,5})\)|\d{2,5})?(\s*)(-?)(\s*)(\d{5,9})$)";
            // Example: "(0123)-456789" matches with the area code in parentheses, and "12345"
            // matches alone because the area code is optional.
            Regex r1 = new Regex(pattern);
            Match match = r1.Match(inStr);
            if (match.Success)
                return true;
            return false;
        }
        /// <summary>
        /// 验证手机号码
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static bool IsValidMobile(string strValue)
        {

            // Matches 11-digit numbers starting with 1, optionally preceded by +86, e.g.
            // "+8613812345678".
            Regex r = new Regex(@"(^(\+86)?1[3,4,5,6,8](\d{9})$)");
            return r.IsMatch(strValue);
        }

        /// <summary>
        /// 判断是否为有效数字串（任意长度）
        /// </summary>
        public static bool IsNumber(string str)
        {
            // ASCII digits and hyphens are accepted in any position, so "-12", "1-2" and "--" all
            // count as numbers; null or empty is false.
            if (str == null || str.Length == 0)
                return false;

            char[] chs = str.ToArray();
            for (int i = 0; i < chs.Length; i++)
            {
                if (IsNumber(chs[i]) == false && chs[i] != '-')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 判断是否为半角字母数字
        /// </summary>
        public static bool IsLetterOrNumber(string str)
        {
            if (str == null || str.Length == 0)
                return false;

            char[] chs = str.ToArray();
            for (int i = 0; i < chs.Length; i++)
            {
                // Char.IsLetterOrDigit accepts any Unicode letter or decimal digit, so non-ASCII
                // letters pass too.
                if (Char.IsLetterOrDigit(chs[i]) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 判断半角 '0'-'9'
        /// </summary>
        public static bool IsNumber(char ch)
        {

            // 48 to 57 are the ASCII codes of '0' to '9', so full-width or other Unicode digits
            // return false.
            return ch >= 48 && ch <= 57;
        }

        #endregion

        #region 替换危险字符
        public static string GetSafeString(string str)
        {
            // Each listed character, and the sequence 1=1, is replaced by one space, e.g. "a'b;c"
            // becomes "a b c". A null argument throws NullReferenceException.
            str = str.Replace("'", " ");
            str = str.Replace(";", " ");
            str = str.Replace("1=1", " ");
            str = str.Replace("|", " ");
            str = str.Replace("<", " ");
            str = str.Replace(">", " ");

            return str;

        }
        #endregion

        #region SQL注入漏洞
        /// <summary> 
        /// 功能描述: 安全验证字符串 
        /// </summary> 
        /// <param name="str">要验证的字符串</param> 
        /// <returns></returns> 
        public static bool IsSafeString(string str)
        {
            // Null, empty or whitespace-only input counts as acceptable; otherwise any apostrophe
            // fails before the keyword scan runs.
            if (str == null || str.Trim() == "")
                return true;

            if (str.IndexOf("'") != -1)
                return false;

            return IsValidInputString(str);
        }

        /// <summary> 
        /// 功能描述: 判断输入的字符串是否有非法字符 
        /// </summary> 
        /// <param name="inStr">输入的字符串</param> 
        /// <returns></returns> 
        private static bool IsValidInputString(string inStr)
        {
            if (inStr == null)
                return true;

            // Entries are plain substrings, not patterns, so the '+' in entries like "insert+" is
            // matched literally.
            string badDharaters = "exec|insert+|insert|select+|delete+|delete|update+|master+|master|truncate|declare|drop+|drop|drop+table|table";
            string[] findString = badDharaters.Split('|');
            foreach (string s in findString)
            {
                // Matching is case-insensitive through ToLower and also hits inside words, e.g.
                // "Timetable" is rejected because it contains "table".
                if (inStr.ToLower().IndexOf(s.Trim()) >= 0)
                    return false;

            }

            return true;
        }
        #endregion




        /// <summary>
        /// 验证用户名是否存在(E-mail或手机号)
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool IsExistUser(string userName)
        {
            return true;
        }

        /// <summary>
        /// 验证字符长度
        /// </summary>
        /// <param name="str"></param>
        /// <param name="minLen"></param>
        /// <param name="maxCount"></param>
        /// <returns></returns>
        public static bool CheckStringLength(string str, int minLen, int maxCount)
        {
            // Both bounds are inclusive: with minLen 2 and maxCount 4, "ab" and "abcd" pass, while
            // "a" and "abcde" fail. Null always fails.
            if (str == null)
                return false;
            if (str.Length < minLen)
                return false;
            if (str.Length > maxCount)
                return false;
            return true;

        }


    }
}
