/*
 * Two plain data holders for page content, each made up of get/set properties over private fields
 * with no logic. UserCms carries a title, a description, a page string and a creation time.
 * CmsInfo carries a title, a description, an integer type and a keyword.
 */
using System;

namespace RALDATIA.Model
{
    /// <summary>
    /// 用户自定义页面基本结构
    /// </summary>
    public class UserCms
    {
        private string _Title;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        private string _Description;

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        private string _Page;

        public string Page
        {
            get { return _Page; }
            set { _Page = value; }
        }
        private DateTime _CreateTime;

        public DateTime CreateTime
        {
            get { return _CreateTime; }
            set { _CreateTime = value; }
        }
        /// <summary>
        /// Sets nothing, so the strings start null and CreateTime starts at DateTime.MinValue.
        /// </summary>
        public UserCms()
        { }
    }

    public class CmsInfo
    {
        private string _Title;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        private string _Description;

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        private int _Type;

        public int Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        private string _Keyword;

        public string Keyword
        {
            get { return _Keyword; }
            set { _Keyword = value; }
        }
        /// <summary>
        /// Sets nothing, so Type starts at 0 and the strings start null.
        /// </summary>
        public CmsInfo()
        { }

    }
}
