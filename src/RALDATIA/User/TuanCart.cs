/*
 * Keeps a shopper's group-buy cart as a DataTable in the session under one key, one row per deal
 * with its ID, count, add time and type. Every operation starts from GetTuanCart, which supplies
 * an empty table when none is stored, drops rows with non-positive counts and sorts by add time.
 * Changes go back to the session through SetTuanCart with a one-hour span. The detail table, the
 * cart page and the total join each row to deal data from TuanOP; the first two also require
 * product data. Rows whose deal or product cannot be found are removed from the stored cart.
 */
using System;
using System.Data;
using RALDATIA.Business;
using RALDATIA.Common;

namespace RALDATIA.User
{
    /// <summary>
    /// TuanCart 的摘要说明
    /// </summary>
    public class TuanCart
    {

        /// <summary>
        /// Session key under which the cart table is stored and cleared.
        /// </summary>
        private static readonly string TUANCART_SESSION_KEY = "TUAN_CART";

        /// <summary>
        /// 删除团购
        /// </summary>
        public static DataTable RemoveProduct(Session session, string tuanID)
        {
            // Only the first row whose TUAN_ID string matches is removed; the table is then saved
            // back and returned.
            DataTable shopCart = GetTuanCart(session);
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                if (shopCart.Rows[i]["TUAN_ID"].ToString() == tuanID)
                {
                    shopCart.Rows.RemoveAt(i);
                    break;
                }
            }
            SetTuanCart(session, shopCart);
            return shopCart;
        }
        /// <summary>
        /// 将某团购添加到购物车
        /// </summary>
        /// <param name="tuanID">tuanID</param>
        /// <param name="count">count</param>
        /// <param name="type">团购类型</param>
        /// <returns></returns>
        public static int AddTuanCart(Session session, string tuanID, int count,int type)
        {
            DataTable tuanCart = GetTuanCart(session);
            bool hasProduct = false;
            int returnCount = 0;
            // int.Parse throws on a non-numeric ID. A deal that is not valid leaves the cart
            // unchanged and returns 0.
            GroupBuy tuanInfo = GroupBuying.GetGroupBuyPro(int.Parse(tuanID));
            if (!tuanInfo.IsValid)
            {
                return returnCount;
            }
            // count may be negative, which lowers the stored quantity of a deal already in the
            // cart.
            for (int i = 0; i < tuanCart.Rows.Count; i++)
            {
                if (tuanCart.Rows[i]["TUAN_ID"].ToString() == tuanID)
                {
                    hasProduct = true;

                    // Example: a stored 3 plus count -1 gives 2, saved in place; a stored 1 plus
                    // -1 gives 0, so the row is removed and 0 returned.
                    returnCount = (int)tuanCart.Rows[i]["COUNT"];
                    returnCount += count;

                    if (returnCount <=0)
                    {
                        tuanCart.Rows.RemoveAt(i--);
                        break;
                    }
                   
                    tuanCart.Rows[i]["COUNT"] = returnCount;
                    break;
                }
            }
            // A new row is added only for a positive count; a negative count for a deal not in the
            // cart changes nothing and returns 0.
            if (!hasProduct && count > 0 )
            {
                DataRow row = tuanCart.NewRow();
                row["TUAN_ID"] = tuanID;
                // Example: adding a new deal with count 2 stores and returns 2.
                row["COUNT"] = returnCount = count;
                row["ADD_TIME"] = DateTime.Now;
                row["TUAN_TYPE"] = type;
                tuanCart.Rows.Add(row);
            }

            // The table is written back on every path past the validity check, even when nothing
            // changed.
            SetTuanCart(session, tuanCart);
            return returnCount;
        }
        /// <summary>
        /// 获得用户购物车信息
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static DataTable GetUserTuanCart(Session session)
        {
            DataTable cart = GetTuanCart(session);

            // The four display columns are added to the table from GetTuanCart and filled row by
            // row below.
            cart.Columns.Add("PRODUCT_ID", typeof(string));
            cart.Columns.Add("TITLE", typeof(string));
            cart.Columns.Add("PRICE", typeof(decimal));
            cart.Columns.Add("VPRICE", typeof(decimal));
            
            
            for (int i = 0; i < cart.Rows.Count; i++)
            {
                string tuanId = (string)cart.Rows[i]["TUAN_ID"];
                // The one-argument GetTuanInfo reads the database each time and refreshes that
                // deal's cached hash.
                GroupBuy tuanInfo = TuanOP.GetTuanInfo(tuanId);
                if (tuanInfo == null)
                {
                    // Dropped from the session cart and from the table returned here.
                    RemoveProduct(session, tuanId);
                    // Decrementing i keeps the loop on the row that moved into this position after
                    // the removal.
                    cart.Rows.RemoveAt(i--);
                    continue;
                }
                // The product must also resolve; otherwise the row is removed the same way as for
                // a missing deal.
                ProductInfo productInfo = Product.GetProductFromCache(tuanInfo.ProductID, true);
                if (productInfo == null)
                {
                    RemoveProduct(session, tuanId);
                    cart.Rows.RemoveAt(i--);
                    continue;
                }
                else
                {
                    // Price, title and market price come from the deal record, not from the
                    // product.
                    cart.Rows[i]["PRODUCT_ID"] = tuanInfo.ProductID;
                    cart.Rows[i]["PRICE"] = tuanInfo.Price;
                    cart.Rows[i]["TITLE"] = tuanInfo.Title;
                    cart.Rows[i]["VPRICE"] = tuanInfo.VPrice;
                }
            }
            return cart;
        }

        /// <summary>
        /// 团购购物车页面
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static string GetUserTuanCartHtml(Session session) 
        {
            System.Text.StringBuilder strbu = new System.Text.StringBuilder();
            DataTable shopCart = GetTuanCart(session);
            // An empty cart returns only the notice block, with no table.
            if (shopCart.Rows.Count == 0) 
            {
                strbu.Append("<div class=\"no-prod\">");
                strbu.Append("您的购物车中没有商品，请您先");
                strbu.Append("<a href=\"http://www.shop.example\"> 选购商品&gt;&gt;</a>");
                strbu.Append("</div>");
                return strbu.ToString();
            }

            strbu.Append("<table class=\"cart-list\">");
            strbu.Append("<thead>");
            strbu.Append("<tr>");
            // The header has eight columns; the summary row below spans all eight with colspan.
            strbu.Append("<th\twidth=\"7%\"></th>");
            strbu.Append("<th\t>商品名称</th>");
            strbu.Append("<th  width=\"10%\">商品编码</th>");
            strbu.Append("<th  width=\"10%\">市场价</th>");
            strbu.Append("<th  width=\"9%\">本站价</th>");
            strbu.Append("<th  width=\"9%\">数量</th>");
            strbu.Append("<th  width=\"10%\">小记</th>");
            strbu.Append("<th  width=\"7%\">操作</th>");
            strbu.Append("</tr>");
            strbu.Append("</thead>");
            // Running totals over the rows that resolve: the amount in sumPrice and the number of
            // items in count.
            decimal sumPrice = 0;
            int count = 0;

            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                string tuanId = shopCart.Rows[i]["TUAN_ID"].ToString();
                int prodCount = (int)shopCart.Rows[i]["COUNT"];
                GroupBuy tuanInfo = TuanOP.GetTuanInfo(tuanId);
                if (tuanInfo == null)
                {
                    // The session cart loses the row, but this loop keeps walking the table it
                    // already holds, so the row just gets no output and adds nothing to the
                    // totals.
                    RemoveProduct(session, tuanId);
                    continue;
                }
                ProductInfo productInfo = Product.GetProductFromCache(tuanInfo.ProductID, true);
                if (productInfo == null)
                {
                    RemoveProduct(session, tuanId);
                    continue;
                }
                else
                {
                    decimal price = tuanInfo.Price;

                    // Deal price times quantity: 19.90 by 3 adds 59.70 here and 3 to count.
                    sumPrice += (price * prodCount);

                    count += prodCount;


                    strbu.Append("<tr>");
                    strbu.Append("<td width=\"7%\"><a href=\"" + productInfo.ProdUrl + "\"><img src=\"" + productInfo.GetImage(0,3) + "\"></a></td>");
                    // The warning shows once the cart count reaches the deal's MaxCount, and the
                    // text quotes that limit.
                    if (tuanInfo.MaxCount <= prodCount)
                    {
                        // The cart count is shown as it is; it is not capped at MaxCount here.
                        strbu.Append("<td class=\"txt-left\" ><a title=\"" + productInfo.ProductName + "\" href=\"" + productInfo.ProdUrl + "\">" + productInfo.ProductName + "</a><br/><span style=\"color:red;\">目前此商品最多可购买"+tuanInfo.MaxCount+"件,请修改购物车！</span></td>");
                    }
                    else
                    {
                        strbu.Append("<td class=\"txt-left\" ><a title=\"" + productInfo.ProductName + "\" href=\"" + productInfo.ProdUrl + "\">" + productInfo.ProductName + "</a></td>");
                    }
                    strbu.Append("</td>");
                    strbu.Append("<td width=\"10%\">" + tuanInfo.ProductID + "</td>");
                    // VPrice fills the market-price column and Price the site-price column, both
                    // formatted with two decimals.
                    strbu.Append("<td width=\"10%\">￥" + tuanInfo.VPrice.ToString("f2") + "</td>");
                    strbu.Append("<td width=\"9%\">￥" + price.ToString("f2") + "</td>");
                    // The minus and plus links call addTuan with the deal ID and a step of -1 or
                    // 1; the read-only count field's id is cnt_ followed by the deal ID.
                    strbu.Append("<td width=\"9%\"><a href=\"javascript:addTuan('" + tuanInfo.ID + "',-1)\"><img src=\"/images/shoppingCart_Less.gif\"></a>&nbsp;<input type=\"text\" readonly=\"true\" style=\"width:25px; height:21px;  text-align:center; line-height:21px; _margin-bottom:2px; border:1px solid #9099a2;\" value=\"" + prodCount + "\" class=\"m\" id=\"cnt_" + tuanInfo.ID + "\">&nbsp;<a href=\"javascript:addTuan('" + tuanInfo.ID + "',1)\"><img src=\"/images/shoppingCart_add.gif\"></a></td>");
                    strbu.Append("<td width=\"10%\"><span class=\"price\">￥" + (price * prodCount).ToString("f2") + "</span></td>");
                    // The delete link calls removeTuan with the deal ID.
                    strbu.Append("<td width=\"7%\"><a href=\"javascript:removeTuan('" + tuanInfo.ID + "')\">删除</a></td>");
                    strbu.Append("</tr>");
                }
            }
            strbu.Append("<tr>");
            strbu.Append("<td colspan=\"8\">");
            strbu.Append("<p class=\"cart-info\">");
            // The totals cover only the rows rendered above.
            strbu.Append("<span><em>商品件数：</em>" + count + "件</span>");
            strbu.Append("<span><em>商品金额(不含运费)：</em>￥" + sumPrice.ToString("f2") + "元</span>");
            strbu.Append("</p>");

            strbu.Append("<p class=\"cart-buy\">");
            strbu.Append("<a href=\"javascript:clear()\"><img src=\"/images/qingkonglie.png\"></a>");
            strbu.Append("<a href=\"/tuan/\"><img src=\"/images/jixugouwu1.png\"></a>");
            // Checkout goes to the group-buy order page with type=1.
            strbu.Append("<a href=\"/order/tuan_order.aspx?type=1\"><img src=\"/images/llijijiezhang.png\"></a>");
            strbu.Append("</p>");
            strbu.Append("</td>");

            strbu.Append("</tr>");
            strbu.Append("</tfoot>");
            strbu.Append("</table>");
            return strbu.ToString();
        }
        /// <summary>
        /// 设置购物车商品数量
        /// </summary>
        /// <param name="session"></param>
        /// <param name="tuanID"></param>
        /// <param name="count"></param>
        /// <param name="type"></param>
        public static void SetTuanCartCount(Session session, string tuanID, int count, int type)
        {
            // A non-positive count is ignored, so this method never removes a row; unlike
            // AddTuanCart it overwrites the quantity instead of adding to it.
            if (count <= 0) return;
            DataTable cart = GetTuanCart(session);
            bool hasProduct = false;
            for (int i = 0; i < cart.Rows.Count; i++)
            {
                if (cart.Rows[i]["TUAN_ID"].ToString() == tuanID)
                {
                    cart.Rows[i]["COUNT"] = count;
                    hasProduct = true;
                    break;
                }
            }
            if (!hasProduct)
            {
                // A deal not yet in the cart gets a new row, with no lookup of the deal.
                DataRow row = cart.NewRow();
                row["TUAN_ID"] = tuanID;
                row["COUNT"] = count;
                row["ADD_TIME"] = DateTime.Now;
                row["TUAN_TYPE"] = type;
                cart.Rows.Add(row);
            }
            SetTuanCart(session, cart);
        }
        /// <summary>
        /// 获取某团购的购买数量
        /// </summary>
        /// <param name="session"></param>
        /// <param name="tuanID"></param>
        /// <returns></returns>
        public static int GetProdCount(Session session, string tuanID)
        {
            DataTable cart = GetTuanCart(session);
            int count = 0;
            // Every row is scanned and the last match wins; a deal that is absent yields 0.
            for (int i = 0; i < cart.Rows.Count; i++)
            {
                if (cart.Rows[i]["TUAN_ID"].ToString() == tuanID)
                {
                    count = (int)cart.Rows[i]["COUNT"];

                }
            }
            return count;
        }
        /// <summary>
        /// 获取购物车中商品总价
        /// </summary>
        /// <returns></returns>
        public static decimal GetTuanCartSum(Session session)
        {
            DataTable cart = GetTuanCart(session);
            decimal sum = 0;
            for (int i = 0; i < cart.Rows.Count; i++)
            {
                string tuanId = cart.Rows[i]["TUAN_ID"].ToString();
                int count = (int)cart.Rows[i]["COUNT"];
                // Only the deal lookup is checked here; unlike the cart page, the product is not
                // looked up.
                GroupBuy tuanInfo = TuanOP.GetTuanInfo(tuanId);
                if (tuanInfo == null)
                {
                    RemoveProduct(session, tuanId);
                    continue;
                }
                else
                {
                    decimal price = tuanInfo.Price;
                    // Example: rows of 10.00 by 2 and 5.50 by 1 give a sum of 25.50.
                    sum += price * count;
                }
            }
            return sum;
        }
        /// <summary>
        /// 获取空购物车
        /// </summary>
        /// <returns></returns>
        private static DataTable GetNewShopCart()
        {
            // The column names and types here are the ones every other method reads and writes.
            DataTable shopCart = new DataTable();
            shopCart.Columns.Add("TUAN_ID", typeof(string));
            shopCart.Columns.Add("COUNT", typeof(int));
            shopCart.Columns.Add("ADD_TIME", typeof(DateTime));
            shopCart.Columns.Add("TUAN_TYPE", typeof(int));
            return shopCart;
        }
        /// <summary>
        /// 获取购物车
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static DataTable GetTuanCart(Session session)
        {

            DataTable shopCart = session.GetSession<DataTable>(TUANCART_SESSION_KEY);

            // A null from the session is replaced by a fresh empty table, which stays unsaved
            // until a caller writes the cart back.
            if (shopCart == null)  shopCart = GetNewShopCart();
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                //那行数量小于0
                string tuanID = (string)shopCart.Rows[i]["TUAN_ID"];
                int count = (int)shopCart.Rows[i]["COUNT"];
                // Rows with a count of zero or less are dropped, so callers do not see them.
                if (count <= 0)
                {
                    shopCart.Rows.RemoveAt(i--);
                    RemoveProduct(session, tuanID);
                }
            }
            // Rows come back ordered by ADD_TIME, in the direction the sort helper gives for its
            // true flag.
            return Utility.SortDataTable(shopCart, "ADD_TIME", true);
        }
        /// <summary>
        /// 清空团购购物车
        /// </summary>
        /// <param name="session"></param>
        public static void ClearUserTuanCart(Session session)
        {
            // Replaces the stored cart with an empty table; unlike SetTuanCart, no time span is
            // passed.
            session.SetSession(TUANCART_SESSION_KEY, GetNewShopCart());
        }

        /// <summary>
        /// 仅设置到session
        /// </summary>
        /// <param name="shopCart"></param>
        private static void SetTuanCart(Session session, DataTable shopCart)
        {
            // Each save stores the whole table and passes a one-hour span.
            session.SetSession(TUANCART_SESSION_KEY, shopCart, new TimeSpan(1,0,0));
        }
    }
}
