using System;
using System.Collections.Generic;

namespace RALDATIA.Model
{
    /// <summary>
    /// 首页热促
    /// </summary>
    public class Toptic
    {

        /// <summary>
        /// A public field, not a property, and it is never initialised, so it stays null until a
        /// caller assigns a list.
        /// </summary>
        public List<TopticItem> TopticItemList;
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { set; get; }
        /// <summary>
        /// 热促说明
        /// </summary>
        public string TopContent { set; get; }
        /// <summary>
        /// 引入文件
        /// </summary>
        public string Data { set; get; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime StartTime { set; get; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndTime { set; get; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreateTime { set; get; }
        /// <summary>
        /// 创建者
        /// </summary>
        public string AddUser { set; get; }
    }
}
