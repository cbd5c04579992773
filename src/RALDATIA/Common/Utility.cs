/*
 * Static helpers for a web application: random digit strings, unpacking an uploaded zip into a
 * server folder under random names, an MD5 digest, paging and sorting of DataTables and lists,
 * Unix timestamps, character substitution, request-value parsing with defaults and allowed-value
 * lists, and display masking of account names. The methods share no state apart from the fixed
 * epoch field. UnZipFiles draws its file names from GetRandomNum, and GetListPage builds on
 * GetPageCount. The request and upload helpers need a live HttpContext.Current.
 */
using System;
using System.Data;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// 工具类
///</summary> 
namespace RALDATIA.Common
{
    public class Utility
    {
        /// <summary>
        /// 得到一个获取随机数的种子 
        /// </summary>
        public static Random GetRandomSeed()
        {
            // Four bytes from the cryptographic generator form the Int32 seed, so generators
            // created within the same clock tick do not share a clock-based seed.
            byte[] bytes = new byte[4];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            return new Random(BitConverter.ToInt32(bytes, 0));
        }
        /// <summary>
        /// 获取一个随机数字
        /// </summary>
        private static int GetNextRandDigit(Random rd1, Random rd2)
        {
            // The sum of two digits 0–9 taken mod 10 is again a digit 0–9; for example 7 and 5
            // give 2.
            return (rd1.Next(10) + rd2.Next(10)) % 10;
        }
        /// <summary>
        /// 获取一个随机字符串
        /// 注：可能出现连续10此数相加为10的倍数。增加参数allow_zero，表示开始数字是否允许为0。
        /// </summary>
        public static string GetRandomNum(int random_length)
        {
            return GetRandomNum(random_length, false);
        }
        /// <summary>
        /// 获取一个随机字符串
        /// 注：可能出现连续10此数相加为10的倍数。增加参数allow_zero，表示开始数字是否允许为0。
        /// </summary>
        public static string GetRandomNum(int random_length, bool allow_zero)
        {
            // Lengths outside 1–20 return null rather than a string.
            if (random_length <= 0 || random_length > 20) return null;
            int i, j;
            string s;
            Random rd1 = GetRandomSeed();
            long ticks = DateTime.Now.Ticks;
            // The second generator is seeded from the clock: the low and high 32 bits of the tick
            // count are OR-ed into one int.
            Random rd2 = new Random(((int)(ticks & 0xffffffffL)) | ((int)(ticks >> 32)));
            // Without allow_zero the first digit is redrawn until it is non-zero, so the result
            // reads as a number with exactly random_length digits.
            if (allow_zero == false) while ((j = GetNextRandDigit(rd1, rd2)) == 0) { }
            else j = GetNextRandDigit(rd1, rd2);
            s = j.ToString();
            // The remaining random_length - 1 digits may each be any of 0–9.
            for (i = 0; i < random_length - 1; i++)
            {
                j = GetNextRandDigit(rd1, rd2);
                s += j.ToString();
            }
            return s;
        }
        /// <summary>
        /// 解压上传的zip文件
        /// </summary>
        /// <param name="zipPathAndFile">zip文件物理路径及文件名</param>
        /// <param name="outputFolder">输出文件夹（相对路径），如：/Upload/Images</param>
        /// <param name="deleteZipFile">是否删除zip文件</param>
        /// <returns>返回字典集合，orig_name表示文件解压前的原名，new_name表示解压后的新名称</returns>
        public static List<Dictionary<string, string>> UnZipFiles(string zipPathAndFile, string outputFolder, bool deleteZipFile)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

            ZipInputStream s = new ZipInputStream(File.OpenRead(zipPathAndFile));
            ZipEntry theEntry;
            // Entries are taken in archive order, and each one is either skipped or fully written
            // out before the next GetNextEntry.
            while ((theEntry = s.GetNextEntry()) != null)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Path.GetFileName drops any folder part of the entry name, so entries from nested
                // folders all land directly in outputFolder.
                string fileName = Path.GetFileName(theEntry.Name);

                // Entries whose name has no extension, such as directory entries with an empty
                // file name, produce no file and no list item.
                if (Path.GetExtension(fileName) == string.Empty)
                {
                }
                else
                {
                    // The new name is five random digits with a non-zero first digit plus the
                    // original extension; for example "photo.jpg" may become "48213.jpg".
                    string new_name = Utility.GetRandomNum(5) + Path.GetExtension(fileName);
                    // A name already taken in the folder is drawn again, so no file is overwritten.
                    while (File.Exists(HttpContext.Current.Server.MapPath(outputFolder) + "\\" + new_name))
                        new_name = Utility.GetRandomNum(5) + Path.GetExtension(fileName);
                    // Each item pairs an original name with its stored name, in entry order, so
                    // the caller can map one to the other.
                    dic.Add("orig_name", fileName);
                    dic.Add("new_name", new_name);
                    list.Add(dic);

                    string output = HttpContext.Current.Server.MapPath(outputFolder) + "\\" + new_name;
                    // Create the file.
                    FileStream streamWriter = File.Create(output);
                    int size = 2048;
                    byte[] data = new byte[2048];

                    while (true)
                    {
                        // Read returns bytes of the current entry only, and 0 marks the end of
                        // that entry, which ends the copy loop.
                        size = s.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    streamWriter.Close();
                }
            }

            s.Close();
            // The zip is deleted only after its input stream is closed, since an open read handle
            // would block the deletion.
            if(deleteZipFile)File.Delete(zipPathAndFile);
            return list;
        }
        /// <summary>
        /// 获取24位md5密文（Base64）
        /// </summary>
        public static string GetMd5String(string strValue)
        {
            // The hash is taken over the UTF-16 little-endian bytes of the string, so it differs
            // from a digest of the same text in UTF-8.
            byte[] userPwdArray = System.Text.Encoding.Unicode.GetBytes(strValue);
            MD5 md5 = MD5.Create();
            byte[] bytes = md5.ComputeHash(userPwdArray);
            md5.Clear();
            // The 16-byte MD5 digest encodes to 24 Base64 characters, the last two being '='
            // padding.
            return Convert.ToBase64String(bytes);
        }
        /// <summary>
        /// 计算总页数 
        /// </summary>
        public static int GetPageCount(int rowsCount, int pageSize)
        {
            // Ceiling division: 25 rows with pageSize 10 gives 2 remainder 5, so 3 pages, and 0
            // rows gives 0 pages. A pageSize of 0 throws DivideByZeroException.
            if (rowsCount % pageSize == 0)
            {
                return rowsCount / pageSize;
            }
            else
            {
                return rowsCount / pageSize + 1;
            }
        }
        /// <summary>
        /// 对数据表进行排序
        /// </summary>
        /// <param name="sourceDt">要排序的数据表</param>
        /// <param name="sortColumn">排序列</param>
        /// <param name="isUp">升序还是降序， true为升序， false为降序</param>
        /// <returns>成功排序的数据表</returns>
        public static DataTable SortDataTable(DataTable sourceDt, string sortColumn, bool isUp)
        {
            // Setting Sort on the source table's DefaultView leaves that sort in place on sourceDt
            // after the call. ToTable then returns a new table with the rows in sorted order,
            // using an expression such as "Price DESC".
            DataView dv = sourceDt.DefaultView;
            string order;
            if (isUp)
                order = " ASC";
            else
                order = " DESC";
            dv.Sort = sortColumn + order;
            return dv.ToTable();
        }
        /// <summary>
        /// 传入DataTable、要返回第几页及每页显示的条数，返回一个新的DataTable 
        /// </summary>
        public static DataTable GetPagedTable(DataTable dt, int pageNumber, int pageSize)
        {
            // pageNumber is 1-based. A value of 0 returns the very same table, unpaged and not
            // copied.
            if (pageNumber == 0)
            {
                return dt;
            }
            // Copy followed by Clear keeps the schema with no rows, so the result has the source's
            // columns even when the page is empty.
            DataTable newdt = dt.Copy();
            newdt.Clear();
            // For example, page 3 of size 10 over 25 rows gives rowBegin 20 and rowEnd 30. rowEnd
            // is then clamped to 25, so rows 20–24 are copied.
            int rowBegin = (pageNumber - 1) * pageSize;
            int rowEnd = pageNumber * pageSize;
            // A page that starts past the last row returns the empty copy.
            if (rowBegin >= dt.Rows.Count)
            {
                return newdt;
            }
            if (rowEnd > dt.Rows.Count)
            {
                rowEnd = dt.Rows.Count;
            }
            for (int i = rowBegin; i <= rowEnd - 1; i++)
            {
                DataRow newdr = newdt.NewRow();
                DataRow dr = dt.Rows[i];
                foreach (DataColumn column in dt.Columns)
                {
                    // Values are copied column by column by name because a DataRow belongs to one
                    // table and cannot be added to another directly.
                    newdr[column.ColumnName] = dr[column.ColumnName];
                }
                newdt.Rows.Add(newdr);
            }
            return newdt;
        }
        /// <summary>
        /// 获取List<>的分页
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="srcList"></param>
        /// <param name="pageSize"></param>
        /// <param name="index"></param>
        /// <returns>当前页对象集合，若参数无效则返回null</returns>
        public static List<T> GetListPage<T>(List<T> srcList, int index, int pageSize, out int pageCount)
        {
            // pageCount is set first so that the out value is defined on every return path,
            // including the null ones.
            pageCount = 0;
            // index is 0-based here, unlike pageNumber in GetPagedTable.
            if (srcList == null || index < 0 || pageSize <= 0) return null;
            pageCount = GetPageCount(srcList.Count, pageSize);
            // Any index past the last page returns null. An empty list has pageCount 0, so every
            // index returns null.
            if (index > pageCount - 1) return null;
            //计算当前页对象是源列表的始末索引
            int beg = index * pageSize;
            // end holds a count, not an index. With 25 items and pageSize 10, index 2 gives beg 20
            // and a count of 5, so GetRange(20, 5).
            int end = beg + pageSize < srcList.Count ? pageSize : srcList.Count - beg;
            return srcList.GetRange(beg, end);
        }

        /// <summary>
        /// The UTC Unix epoch, the fixed reference point for GetUnixTimeStamp.
        /// </summary>
        private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// 获取一个以 1970-01-01零点到此刻为止的秒计数 
        /// </summary>
        /// <param name="datetime">日期</param>
        /// <returns>秒计数</returns>
        public static uint GetUnixTimeStamp(DateTime datetime)
        {
            // ToUniversalTime treats Local and Unspecified kinds as local time before the
            // subtraction, and the uint cast drops fractional seconds.
            return (uint)(datetime.ToUniversalTime() - epoch).TotalSeconds;
        }
        
        /// <summary>
        /// Get专用，简化html字符,减少特出字符对查询的影响
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetSaleString(string str)
        {
            if (str == null) return null;
            char[] strchar = str.ToCharArray();
            StringBuilder pageOut = new StringBuilder();
            // Characters are substituted one at a time, so "a<b>'c" becomes "a[b]_c". '=' and
            // every other character are copied unchanged.
            for (int i = 0; i < strchar.Length; i++)
            {
                switch (strchar[i])
                {
                    case '\'':
                        //屏蔽单引号
                        pageOut.Append("_");
                        break;
                    case '<':
                        pageOut.Append("[");
                        break;
                    case '>':
                        pageOut.Append("]");
                        break;
                    case '=':
                        pageOut.Append(strchar[i]);
                        break;
                    default:
                        //其他正常显示
                        pageOut.Append(strchar[i]);
                        break;
                }
            }
            return pageOut.ToString();
        }
        /// <summary>
        /// 查询字符串是否存在于数组中
        /// </summary>
        /// <param name="str"></param>
        /// <param name="arrayList"></param>
        /// <returns></returns>
        public static bool CheckStrInArrayList(string str, string[] arrayList)
        {
            // A null str or null array gives false. Matching uses string ==, which is an ordinal,
            // case-sensitive comparison.
            if (str == null || arrayList == null) return false;
            for (int i = 0; i < arrayList.Length; i++)
            {
                if (arrayList[i] == str) return true;
            }
            return false;
        }
        /// <summary>
        /// 从request取值并转换为int类型
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int FwRequest(string name, int defaultValue)
        {
            // The Request indexer looks in the query string, form, cookies and server variables,
            // in that order.
            string value = HttpContext.Current.Request[name];
            if (string.IsNullOrEmpty(value)) return defaultValue;
            Int32 result = 0;
            // TryParse leaves result at 0 on failure, so result is reset to defaultValue. Missing,
            // empty and non-integer input therefore all yield defaultValue.
            if (!Int32.TryParse(value, out result))
            {
                result = defaultValue;
            }
            return result;
        }
        /// <summary>
        /// 从request取值并转换为int类型，并只允许取出valueValid数组中的值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <param name="valueValid"></param>
        /// <returns></returns>
        public static int FwRequest(string name, int defaultValue, int[] valueValid)
        {
            string value = HttpContext.Current.Request[name];
            if (string.IsNullOrEmpty(value)) return defaultValue;
            Int32 result = 0;
            // Unparsable input falls back to defaultValue before the allowed-value check.
            if (!Int32.TryParse(value, out result))
            {
                result = defaultValue;
            }
            bool inValid = false;
            // A parsed value not found in valueValid also yields defaultValue; for example "30"
            // with {10, 20} does.
            for (int i = 0; i < valueValid.Length; i++)
            {
                if (result == valueValid[i])
                {
                    inValid = true;
                    break;
                }
            }
            if (inValid)
            {
                return result;
            }
            else
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// 从requset取出值，如果取不到则返回默认值
        /// </summary>
        public static string FwRequest(string name, string defaultValue)
        {
            string value = HttpContext.Current.Request[name];
            // Only null falls back to the default. An empty string present in the request is
            // returned as is, unlike in the int overloads.
            if (value == null) return defaultValue;
            return value;
        }
        /// <summary>
        /// 从requset取出值，只允许取出valueValid数组中的值，否则返回默认值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <param name="valueValid"></param>
        /// <returns></returns>
        public static string FwRequest(string name, string defaultValue, string[] valueValid)
        {
            string value = HttpContext.Current.Request[name];
            if (value == null) return defaultValue;
            bool inValid = false;
            // Each allowed string is compared with ==, case-sensitively, so an empty string passes
            // only if it is listed.
            for (int i = 0; i < valueValid.Length; i++)
            {
                if (value == valueValid[i])
                {
                    inValid = true;
                    break;
                }
            }
            if (inValid)
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// 把中文字符串转换成Unicode编码
        /// </summary>
        public static string GBToUnicode(string text)
        {
            if (text == null) return null;
            byte[] b = System.Text.Encoding.Unicode.GetBytes(text);
            string newString = "";
            string tempStr1 = "";
            string tempStr2 = "";
            for (int i = 0; i < b.Length; i++)
            {
                if (i % 2 == 0)
                {
                    tempStr1 = Convert.ToString(b[i], 16);
                    if (tempStr1.Length < 2) tempStr1 = "0" + tempStr1;
                }
                else
                {
                    tempStr2 = Convert.ToString(b[i], 16);
                    if (tempStr2.Length < 2) tempStr2 = "0" + tempStr2;
                    newString = newString + "\\u" + tempStr2 + tempStr1;
                }
            }
            return newString;
        }
        /// <summary>
        /// 转换泛型List<string> 为 4,8,3,4,9 格式.
        /// </summary>
        public static string CovertListToString(ICollection<string> col)
        {
            // Null returns null, and an empty collection returns an empty string.
            if (col == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (string s in col)
            {
                sb.Append(s + ",");
            }
            // This drops the trailing comma, so {"4","8"} becomes "4,8".
            if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }
        /// <summary>
        /// 将用户的帐号加密输出，用于显示
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static string EncryptUserName(string username)
        {
            // A null name becomes a fixed placeholder text.
            if (username == null) return "匿名用户";
            if (Verify.IsValidMobile(username))
            {
                // Only an exact 11-digit string is masked, so "12345678901" becomes "123****8901";
                // any other string passes through unchanged.
                return Regex.Replace(username, @"^(\d{3})\d{4}(\d{4})$", "$1****$2");
            }
            if (Verify.IsValidEmail(username))
            {
                // The pattern matches any single character. Replace with a count and a start
                // offset therefore masks that many characters from that offset and keeps the
                // string length.
                Regex r = new Regex(@".");
                int indexAt = username.IndexOf('@');
                // The first '.' after '@' bounds the masked domain label.
                int indexDot = username.IndexOf('.', indexAt);

                // Up to three characters before '@' are masked. With a local part of three or
                // fewer characters, indexBeg equals indexAt, lenth is 0, and nothing before '@'
                // changes.
                int indexBeg = indexAt > 3 ? indexAt - 3 : indexAt;
                int lenth = indexAt - indexBeg;

                username = r.Replace(username, "*", indexDot - indexAt - 1, indexAt + 1);
                username = r.Replace(username, "*", lenth, indexBeg);
            }

            return username;
        }
    }
}
