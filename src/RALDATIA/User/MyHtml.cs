/*
 * Builds HTML fragments for the user-center pages and fetches the paged data behind them. Page
 * builders call a fetcher and then Html.GetPages for the pager: GetCollectHtml uses
 * GetCollectTable, GetAddressList uses GetAddressTable, and GetAddress hands a stored address to
 * SetAddress, which asks GetRegionOption for the province, city and area options. The DataTable
 * fetchers share one pattern: a negative index returns null with rowsCount 0, and otherwise a
 * DataQuery on one table is filtered and paged, with GetResult filling rowsCount. All methods
 * apart from the empty constructor are static and the class has no fields, so calls need no
 * particular order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.Business;
using System.Data;
namespace RALDATIA.User
{
    public class MyHtml
    {
        public MyHtml()
        {
        }


        #region 相关按钮代码

        /// <summary>
        /// //用户中心，左侧列表代码
        /// </summary>
        /// <param name="index"></param> //当前nav的索引
        /// <returns></returns>
        public static string GetLeftMenu(int index)
        {
            // Each row pairs a page path (column 0) with its menu label (column 1); the row number
            // is the index callers pass to highlight an entry.
            string[,] menu = new string[9, 2];
            menu[0, 0] = "/my/order.aspx";
            menu[0, 1] = "我的订单";

            menu[1, 0] = "/my/address_v2.aspx";
            menu[1, 1] = "收货地址";

            menu[2, 0] = "/my/coupon.aspx";
            menu[2, 1] = "我的优惠券";

            menu[3, 0] = "/my/password.aspx";
            menu[3, 1] = "修改密码";

            menu[4, 0] = "/my/subscription.aspx";
            menu[4, 1] = "目录订阅";

            menu[5, 0] = "/my/comment.aspx";
            menu[5, 1] = "商品评价";

            menu[6, 0] = "/my/giftcard.aspx";
            menu[6, 1] = "礼品卡";


            menu[7, 0] = "/my/collect.aspx";
            menu[7, 1] = "我的收藏";
            
            menu[8, 0] = "/my/tuanorder.aspx";
            menu[8, 1] = "我的团购";
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class=\"my_administer\">");
            sb.Append("<h2>用户中心</h2>");
            sb.Append("<ul>");
            // Length of the 9×2 array is 18, so count is 9 rows; enlarging the first dimension to
            // add an entry is picked up by this division automatically.
            int count = menu.Length / 2;
            for (int i = 0; i < count; i++)
            {
                //当前选择的这个layer
                if (i == index)
                {
                    // Only the row equal to index gets class sel; for example, GetLeftMenu(3)
                    // marks the password entry, and an index outside 0..8 leaves nothing
                    // highlighted.
                    sb.Append("<li ><a class=\"sel\" href=\"" + menu[i, 0] + "\"><span>" + menu[i, 1] + "</span></a></li>");
                }
                else
                {
                    sb.Append("<li ><a href=\"" + menu[i, 0] + "\"><span>" + menu[i, 1] + "</span></a></li>");
                }

            }
            sb.Append("</ul>");
            sb.Append("</div>");
            return sb.ToString();
        }
        /// <summary>
        /// //获取用户最近购买记录
        /// </summary>
        /// <returns></returns>
        private static string GetUserBuyLog()
        {
            StringBuilder sb = new StringBuilder();
            List<string> prdIDList = SysLog.GetUserBuyLog();//获取用户购买记录1-100
            // A null or empty purchase list yields an empty string, so no history box is rendered
            // at all.
            if (prdIDList == null || prdIDList.Count == 0)
            {
                return "";
            }

            sb.Append("<div class=\"buy_history\">");
            sb.Append("<h2>用户最近购买</h2>");

            //显示最近的5项
            int count = prdIDList.Count > 5 ? 5 : prdIDList.Count;
            // Only the first five IDs are examined. An ID missing from the cache or out of stock
            // is skipped without a later ID taking its place, so a list of 8 with 2 out-of-stock
            // items among its first 5 shows 3 products.
            for (int i = 0; i < count; i++)
            {
                ProductInfo pinfo = Product.GetProductFromCache(prdIDList[i], true);
                if (pinfo == null)
                {
                    continue;
                }
                // Element 1 of the ArrayList from GetPromotionPrice must hold a boxed decimal,
                // because the unboxing cast accepts no other type.
                ArrayList al = Promotion.GetPromotionPrice(pinfo);
                decimal price = (decimal)al[1];

                // Names longer than 15 characters are cut to their first 15 for both the title
                // attribute and the link text; shorter names pass unchanged.
                string prdName = pinfo.ProductName.Length > 15 ? pinfo.ProductName.Substring(0, 15) : pinfo.ProductName;

                if (pinfo.Stock <= 0)
                {
                    continue;//无库存的商品不显示
                }
                sb.Append("<dl>");
                sb.Append("<dt>");
                sb.Append("<a title=\"" + prdName + "\" href=\"" + pinfo.ProdUrl + "\">");
                sb.Append("<img src=\"" + pinfo.GetImage(0, 3) + "\">");
                sb.Append("</a>");
                sb.Append("</dt>");
                sb.Append("<dd>");
                sb.Append("<p class=\"list-prodname\">");
                sb.Append("<a title=\"" + prdName + "\" href=\"" + pinfo.ProdUrl + "\">" + prdName + "</a>");
                sb.Append("</p>");
                // Format f2 gives two decimals, so 12.5 renders as ￥12.50.
                sb.Append("<span>￥" + price.ToString("f2") + "</span>");//最近购买记录，获取这个商品的当前价钱
                sb.Append("</dd>");
                sb.Append("</dl>");
            }
            sb.Append("<div class=\"clear\"></div>");
            sb.Append("</div>");
            return sb.ToString();
        }

        #endregion
        #region 我的收藏

        /// <summary>
        /// Returns two strings: element 0 is the table rows (header plus product rows, or header
        /// plus an empty-notice row) and element 1 is the pager markup. The 10 per page used for
        /// pageCount must match the pageSize in GetCollectTable.
        /// </summary>
        public static string[] GetCollectHtml(int userID, int page)
        {
            string[] info = new string[2];
            // This first count only serves to derive pageCount for clamping; the later
            // GetCollectTable call overwrites rowsCount through its out parameter.
            int rowsCount = FavoriteOP.GetRowsCount(userID);//获取总数量
            int pageCount = Utility.GetPageCount(rowsCount, 10);
            // A requested page greater than pageCount is reset to pageCount, so a link past the
            // end shows the last page instead.
            if (pageCount < page)
            {
                //跳出当前的最大页码
                page = pageCount;
            }

            // page is passed to GetCollectTable as its index unchanged, while the pager below
            // receives page - 1.
            DataTable dt = GetCollectTable(userID, page, out rowsCount);//获取当前页的数据表


            //查找并显示所有的收藏商品信息
            StringBuilder head = new StringBuilder();
            head.Append("<tr>");
            head.Append("<th>商品编号</th>");
            head.Append("<th>商品信息</th>");
            head.Append("<th>价格</th>");
            head.Append("<th>操作</th>");
            head.Append("</tr>");

            StringBuilder rows = new StringBuilder();
            if (dt != null)
            {
                // Column 0 holds PRODUCT_ID, the first selected title in GetCollectTable.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string productID = dt.Rows[i][0].ToString();
                    ProductInfo proinfo = RALDATIA.Business.Product.GetProductFromCache(productID, true);
                    // Favorites whose product is not found in the cache are skipped, so a page can
                    // show fewer than 10 rows.
                    if (proinfo == null)
                    {
                        continue;
                    }
                    // The product ID goes unquoted into the row id (with a tr prefix) and into the
                    // buyProduct and delCollectProduct calls, tying each row to its script
                    // actions.
                    rows.Append("<tr id=tr" + proinfo.ProductID + "><td>" + proinfo.ProductID + "</td>");
                    rows.Append("<td id=\"td-proinfo\"><img src=\"" + proinfo.GetImage(0, 4) + "\"/>&nbsp;&nbsp;&nbsp;");
                    rows.Append("<a href=\"../product.aspx?pid=" + proinfo.ProductID + "\">" + proinfo.ProductName + "</a></td>");
                    rows.Append("<td>￥" + proinfo.Price.ToString("0.00") + "&nbsp;</td>");
                    rows.Append("<td id=\"td-operate\"><a href=\"javascript:void(0)\" onclick=\"buyProduct("+proinfo.ProductID+")\" class=\"a-btn-info\" >立即购买</a>&nbsp;<a href=\"javascript:void(0)\" onclick=\"delCollectProduct("+proinfo.ProductID+")\">删除收藏</a></td></tr>");
                }
            }
            // rows stays empty both when the table is null and when every product was skipped;
            // either case shows the notice row instead.
            if (rows.Length == 0)
            {
                head.Append("<tr ><td colspan=\"5\" style=\"text-align:center;height:50px;\">收藏夹里还未添加有收藏商品</td></tr>");
                info[0] = head.ToString();
            }
            else
            {
                info[0] = head.ToString() + rows.ToString();
            }

            //分页
            string queryStringFormat = "/my/collect.aspx?page={0}";
            // The pager is given page - 1 rather than page, together with the total page count and
            // the collect.aspx link format.
            string pagerHtml = Html.GetPages(pageCount, page - 1, 5, 3, queryStringFormat);
            StringBuilder pager = new StringBuilder();
            pager.Append("<div class=\"globalPage\">");
            pager.Append("<ul>");
            pager.Append(pagerHtml);
            pager.Append("</ul>");
            pager.Append("</div>");

            info[1] = pager.ToString();
            return info;
        }

        /// <summary>
        /// 得到当前收藏的商品信息
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="index"></param>
        /// <param name="rowsCount"></param>
        /// <returns></returns>
        public static DataTable GetCollectTable(int userID, int index, out int rowsCount)
        {
            // rowsCount is assigned before the guard, so the out parameter is set even when a
            // negative index returns null.
            rowsCount = 0;
            if (index < 0)
            {
                return null;
            }

            int pageSize = 10;//每页显示的商品数量
            string[] selectTitles = new string[] { "PRODUCT_ID", "CREATE_TIME" };
            // Selects PRODUCT_ID and CREATE_TIME from WEB_FAVORITES for the given user; index,
            // page size 10, 1 and "desc" go to GetResult, which also fills rowsCount.
            DataQuery query = new DataQuery("WEB_FAVORITES");
            query.AddQueryParam("USER_ID", userID);

            return query.GetResult(selectTitles, index, pageSize, 1, "desc", out rowsCount);
        }

        #endregion
        #region  我的订单

        /// <summary>
        /// 得到当前页的信息
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="index"></param>
        /// <param name="rowsCount"></param>
        /// <returns></returns>
        public static DataTable GetOrderTable(int userID, int index, out int rowsCount)
        {
            // Same guard as GetCollectTable: a negative index returns null with rowsCount 0.
            rowsCount = 0;
            if (index < 0)
            {
                return null;
            }

            int pageSize = 10;//每页显示的商品数量
            string[] selectTitles = new string[] { "ORDER_ID", "CONSIGNEE", "SUM_MONEY", "SUM_PAY", "SUM_PAIED", "PAY_TYPE_ID", "PAY_TYPE", "STATUS", "CREATE_TIME" };
            // Reads nine order columns from web_order for the user; unlike GetTuanOrderTable, it
            // adds no ORDER_TYPE condition.
            DataQuery query = new DataQuery("web_order");
            query.AddQueryParam("USER_ID", userID);

            return query.GetResult(selectTitles, index, pageSize, 8, "desc", out rowsCount);
        }


        public static DataTable GetTuanOrderTable(int userID, int index, out int rowsCount)
        {
            rowsCount = 0;
            if (index < 0)
            {
                return null;
            }

            int pageSize = 10;//每页显示的商品数量
            string[] selectTitles = new string[] { "ORDER_ID", "CONSIGNEE", "SUM_MONEY", "SUM_PAY", "SUM_PAIED", "PAY_TYPE_ID", "PAY_TYPE", "STATUS", "CREATE_TIME" };
            DataQuery query = new DataQuery("web_order");
            query.AddQueryParam("USER_ID", userID);
            // The Tuan value of Order.OrderType is cast to int and added as a second condition
            // beside USER_ID.
            query.AddQueryParam("ORDER_TYPE", (int)Business.Order.OrderType.Tuan);
            return query.GetResult(selectTitles, index, pageSize, 8, "desc", out rowsCount);
        }

        /// <summary>
        /// Filters web_order by ORDER_ID alone, with no user condition, and returns ORDER_ID and
        /// IFPAY; the same negative-index guard and page size 10 apply.
        /// </summary>
        public static DataTable GetOrderIfpayTable(string orderid, int index, out int rowsCount)
        {
            rowsCount = 0;
            if (index < 0)
            {
                return null;
            }

            int pageSize = 10;//每页显示的商品数量
            string[] selectTitles = new string[] { "ORDER_ID", "IFPAY"};
            DataQuery query = new DataQuery("web_order");
            query.AddQueryParam("ORDER_ID", orderid);

            return query.GetResult(selectTitles, index, pageSize, 1, "desc", out rowsCount);
        }
        #endregion

        #region 把用户取得到的地址最终显示出来
        /// <summary>
        /// 获取用户的地址表,rowsCount：获取到的总行数
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="index"></param>
        /// <param name="rowsCount"></param>
        /// <returns></returns>
        public static DataTable GetAddressTable(int userID, int index, out int rowsCount)
        {
            rowsCount = 0;
            if (index < 0)
            {
                return null;
            }

            int pageSize = 5;//每页显示的商品数量
            string[] selectTitles = new string[] { "ADDRESS_ID", "USER_ID", "PROVINCE", "CITY", "ADDRESS", "CONSIGNEE", "TELPHONE", "MOBILE" };
            DataQuery query = new DataQuery("WEB_ADDRESS");
            query.AddQueryParam("USER_ID", userID);

            // Page size 5 must stay equal to the 5 that GetAddressList uses for its page count;
            // null is passed where the other fetchers pass "desc".
            return query.GetResult(selectTitles, index, pageSize, 8, null, out rowsCount);
        }


        /// <summary>
        /// ////在页面上显示用户选择与输入的地址，得到table中的html代码
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static string GetAddressList(int userID, int page)
        {
            // rowsCount stays 0 unless GetAddressTable runs its query, so a negative page yields
            // only the header row and a pager built from zero rows.
            int rowsCount = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append("    <table>");
            sb.Append("<tbody>");
            sb.Append("<tr>");
            sb.Append("<th>收货人</th>");
            sb.Append("<th>详细地址</th>");
            sb.Append("<th> 电话/手机 </th>");
            sb.Append("<th>操作</th>");
            sb.Append("</tr>");

            DataTable dt = GetAddressTable(userID, page, out rowsCount);//这里能够取出当前用户的地址
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string telphone = (string)dt.Rows[i]["TELPHONE"];
                    string mobile = (string)dt.Rows[i]["MOBILE"];

                    // Empty phone or mobile values become -, so the cell always shows two parts
                    // around the slash.
                    if (string.IsNullOrEmpty(telphone))
                    {
                        telphone = "-";
                    }
                    if (string.IsNullOrEmpty(mobile))
                    {
                        mobile = "-";
                    }
                    // ADDRESS_ID must be stored as an int for this unboxing cast; the value is
                    // embedded unquoted in the edit and delete script calls.
                    int id =(int)dt.Rows[i]["ADDRESS_ID"];
                    sb.Append("<tr>");
                    // Consignee, address and both phone values are HTML-encoded before they are
                    // placed in the cells.
                    sb.Append("<td width=\"15%\" >" + HttpUtility.HtmlEncode(dt.Rows[i]["CONSIGNEE"].ToString()) + "</td>");
                    sb.Append("<td width=\"40%\">" + HttpUtility.HtmlEncode(dt.Rows[i]["ADDRESS"].ToString()) + "</td>");
                    sb.Append("<td width=\"20%\">"+HttpUtility.HtmlEncode(telphone)+"&nbsp;/&nbsp;"+HttpUtility.HtmlEncode(mobile) +"</td>");
                    sb.Append("<td><a style=\"margin-right:5px\" onclick=\"dispayAddress("+id+")\" href=\"#address\">编辑</a><a href=\"javascript:DeleteAddress("+id+")\">删除</a></td>");//编辑

                    sb.Append("</tr>");
                }
            }
            sb.Append("</tbody>");
            sb.Append("</table>");

            // The page count uses 5 per page to match GetAddressTable, and the pager receives page
            // - 1.
            int pageCount = Utility.GetPageCount(rowsCount, 5);
            string queryStringFormat = "/my/address.aspx?page={0}";
            string pagerHtml = Html.GetPages(pageCount, page - 1, 5, 3, queryStringFormat);

            //分页
            sb.Append("<div class=\"globalPage\">");
            sb.Append("<ul>");
            sb.Append(pagerHtml);
            sb.Append("</ul>");
            sb.Append("</div>");

            return sb.ToString();
        }

        #endregion

        #region 在textBox中 显示用户自己选择的地址
        /// <summary>
        /// 格式化要显示的地址,放在textBox中，并且是可以编辑的
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="addressID">地址ID</param>
        /// <returns></returns>
        public static string GetAddress(int userID, int addressID)
        {
            // A negative addressID means no edit was requested. SetAddress receives -1 for the ID
            // and for every region ID, plus empty strings, which renders a blank add form.
            if (addressID < 0)
            {
                //没有点击修改按钮，处理
                return SetAddress(-1, "", -1, -1, -1, "", "", "");
            }
            // Null is returned both when the address does not exist and when it belongs to another
            // user, so the result alone cannot tell the two cases apart.
            AddressInfo add = Business.Address.GetAddress(addressID);
            if (add == null)
            {
                return null;
            }
            if (userID != add.UserID)
            {
                return null;//不一致无法修改
            }
            //执行到此处，将textBox赋值，然后显示出来
            string consignee = add.Consignee;
            int provinceID = add.ProvinceID;
            int cityID = add.CityID;
            int areaID = add.AreaID;
            string address = add.Address;
            string telphone = add.Telphone;
            string mobile = add.Mobile;
            return SetAddress(addressID, consignee, provinceID, cityID, areaID, address, telphone, mobile);
        }

        /// <summary>
        /// /为了代码的可视性，单独抽出这一部分来编写
        /// </summary>
        /// <param name="consignee"></param>
        /// <param name="provinceID"></param>
        /// <param name="cityID"></param>
        /// <param name="areaID"></param>
        /// <param name="address"></param>
        /// <param name="telphone"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public static string SetAddress(int AddressID, string consignee, int provinceID, int cityID, int areaID, string address, string telphone, string mobile)
        {
            // Text fields are attribute-encoded because each one is placed inside a value="..."
            // attribute below.
            consignee = HttpUtility.HtmlAttributeEncode(consignee);
            address = HttpUtility.HtmlAttributeEncode(address);
            telphone = HttpUtility.HtmlAttributeEncode(telphone);
            mobile = HttpUtility.HtmlAttributeEncode(mobile);


            // Region lists cascade: provinces are children of 0, cities are children of
            // provinceID, and areas are children of cityID. For a new form, provinceID and cityID
            // are -1, so the city and area lists contain only the placeholder option.
            string provinceSelectStr = GetRegionOption(0, provinceID);//我是最上面的父级节点
            string citySelectStr = GetRegionOption(provinceID, cityID);
            string areaSelectStr = GetRegionOption(cityID, areaID);


            StringBuilder sb = new StringBuilder();

            sb.Append("<div class=\"my-ad-title\">");
            sb.Append("<a name=\"address\"></a>");
            //根据addressID,来判断是当前显示页面是进行修改还是新增

            if (AddressID < 0)
            {
                // A negative AddressID selects the add title; any other value shows the edit title
                // plus a cancel-edit link.
                sb.Append("<div style=\"float:left;\">新增收货地址</div>");
            }
            else
            {
                sb.Append("<div style=\"float:left;\">编辑收货地址</div>");
                sb.Append("<div id=\"CancelEdit\" style=\"float:right;\"><a style=\"color:#fff;\" href=\"javascript:CancelEdit()\">[取消编辑]</a></div>");
            }
            sb.Append("</div>");


            sb.Append("<div class=\"my-ad-detail\">");
            sb.Append("<div class=\"my-ad-out\">");
            sb.Append("<table>");
            sb.Append("<tr>");
            sb.Append("<th>");
            sb.Append("<b>*</b>");
            sb.Append("收货人：");
            sb.Append("</th>");
            sb.Append("<td>");
            // The hidden txtID field carries AddressID to the page script, with -1 for a new
            // address.
            sb.Append("<input type=\"hidden\" value=\"" + AddressID + "\" id=\"txtID\" />");
            sb.Append("<input class=\"txt-input\" onblur=\"checkUserName()\" type=\"text\" value=\"" + consignee + "\" id=\"txtName\"><span class=\"ckjw\" style=\"display:none;\"></span>");//检查用户名
            sb.Append("</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<th>");
            sb.Append("<b>*</b>");
            sb.Append("地址：");
            sb.Append("</th>");
            sb.Append("<td>");
            // Only the province select prepends a fixed -1 placeholder; the city and area selects
            // get one only when GetRegionOption is called with parent -1.
            sb.Append("<span><select class=\"szdizi\" id=\"txtProvince\" onchange=ShowCity()>");//此处的ShowCity()是一个显示所有一级城市的方法
            sb.Append("<option value=\"-1\">请选择</option>");
            sb.Append(provinceSelectStr);
            sb.Append("</select></span>");//显示所有的一级城市(省)

            sb.Append("<span><select class=\"szdizi1\" id=\"txtCity\" onchange=\"ShowArea()\">");
            sb.Append(citySelectStr);
            sb.Append("</select></span>");//显示所有的二级城市

            sb.Append("<span><select class=\"szdizi1\" id=\"txtArea\" onchange=\"ShowAddress()\">");
            sb.Append(areaSelectStr);
            sb.Append("</select></span>");//显示所有的区级城市

            sb.Append("</td>");//地址：显示完成
            sb.Append("</tr>");


            sb.Append("<tr>");
            sb.Append("<th >");
            sb.Append("<b>*</b>");
            sb.Append("联系地址：");
            sb.Append("</th>");
            sb.Append("<td>");
            sb.Append("<span id=\"spanDiz\"></span>");
            sb.Append("<input class=\"txt-input txt-address\" type=\"text\" value=\"" + address + "\" id=\"txtAddress\">");
            sb.Append("</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<th>");
            sb.Append("<b>*</b>");
            sb.Append("手机号码：");
            sb.Append("</th>");
            sb.Append("<td>");
            sb.Append("<input class=\"txt-input\" onblur=\"checkMobile()\" value=\"" + mobile + "\"  type=\"text\" id=\"txtMobile\">");//检查手机号码
            sb.Append("<span class=\"ckjw\">以便接收订单进度的短信通知</span>");
            sb.Append("</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<th>");
            sb.Append("<b>*</b>");
            sb.Append("固定号码：");
            sb.Append("</th>");
            sb.Append("<td>");
            sb.Append("<input class=\"txt-input\"   value=\"" + telphone + "\"  type=\"text\" id=\"txtTelphone\">");//固定电话
            sb.Append("<span class=\"ckjw\">以便接收订单进度的短信通知</span>");
            sb.Append("</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<td colspan=\"2\" style=\"text-align:center;\">");//保存按钮
            sb.Append("<a href=\"javascript:editAddress()\">");
            sb.Append("<img id=\"btnSave\" src=\"/images/baochunxindxx.jpg\">");
            sb.Append("</a>");
            sb.Append("</td>");
            sb.Append("</tr>");
            sb.Append("</table>");
            sb.Append("</div>");
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        ////显示相应级别应该选择的城市，父节点id，我要显示的selID保证其在下拉菜单中被选中，数据库存的是区id
        /// </summary>
        /// <param name="regionID"></param>
        /// <param name="selID"></param>
        /// <returns></returns>
        private static string GetRegionOption(int regionID, int selID)
        {
            // A parent of -1 means nothing is chosen at the level above, so only the placeholder
            // option is returned, without any query.
            if (regionID == -1)
            {
                return "<option value=\"-1\">请选择</option>";
            }
            DataTable dt = RALDATIA.Business.Address.GetRegion(regionID);
            // A null region table yields an empty string, which leaves the select with no options.
            if (dt == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int id = (int)dt.Rows[i]["RegionID"];
                // The option whose RegionID equals selID is marked selected; with selID 12, only
                // the row with RegionID 12 is pre-selected, and an unmatched selID such as -1
                // selects none.
                if (id == selID)
                {
                    sb.Append("<option selected value=\"" + dt.Rows[i]["RegionID"] + "\">" + dt.Rows[i]["RegionName"] + "</option>");
                }
                else
                {
                    sb.Append("<option value=\"" + dt.Rows[i]["RegionID"] + "\">" + dt.Rows[i]["RegionName"] + "</option>");
                }
            }
            return sb.ToString();
        }


        #endregion


        #region 静态页面上有关优惠券 显示代码

        public static List<CouponInfo> GetUserCoupon(int userID,bool isUsed,   int index, int pageSize, out int pageCount)
        {
            // pageCount stays 0 when the coupon list is null; otherwise Utility.GetListPage slices
            // the whole in-memory list by index and pageSize and sets pageCount.
            pageCount = 0;
            List<CouponInfo> couponList = Coupon.GetUserCouponList(userID,isUsed);
            if (couponList == null)
            {
                return null;
            }
            return Utility.GetListPage<CouponInfo>(couponList, index, pageSize, out pageCount);
        }
        #endregion
    }
}
