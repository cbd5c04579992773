/*
 * Keeps a per-session shopping cart as a DataTable of PRODUCT_ID, COUNT and ADD_TIME rows and
 * renders it as HTML table markup for the cart page. Changes read the cart through GetShopCart,
 * which drops rows whose count is zero or less and sorts by ADD_TIME, then edit the rows and write
 * the table back with SetShopCart under one session key. Prices come from
 * Product.GetProductFromCache and the second element of Promotion.GetPromotionPrice, and several
 * totalling and rendering paths remove products the cache no longer returns. The later renderers
 * add MiniShopCart trade-up rows, and GetUserShopCartHtmlV4 reads ShopCartV2 items and takes its
 * totals from OrderHelper. Product IDs enter markup through HtmlEncode for cell text,
 * HtmlAttributeEncode for element ids and JsArg for script arguments.
 */
using System;
using System.Collections;
using RALDATIA.Business;
using RALDATIA.Common;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Data;
using RALDATIA.Model;



namespace RALDATIA.User
{
    /// <summary>
    /// 购物车
    /// </summary>
    public class ShopCart
    {
        /// <summary>
        /// Session key for the cart table: SetShopCart and ClearUserShopCart write under it and
        /// GetShopCart reads it, so the three stay in step through this one value.
        /// </summary>
        private static readonly string SHOPCART_SESSION_KEY = "SHOP_CART";


        /// <summary>
        /// 移除购物车中的商品
        /// </summary>
        /// <param name="session"></param>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public static DataTable RemoveProduct(Session session,string prodID)
         { 
            //移除购物车中的商品
            DataTable shopCart=GetShopCart(session); 
            // Linear scan. AddShopCart and SetShopCartCount add a row only when no row for that ID
            // exists, so stopping at the first match removes the product. An ID that is not in the
            // cart leaves the table unchanged, but the table is still written back to the session.
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                // The cell is compared through ToString with C# string equality, which is ordinal
                // and case-sensitive, so "A1" and "a1" count as different products.
                if (shopCart.Rows[i]["PRODUCT_ID"].ToString() == prodID)
                {
                    // Stopping right after RemoveAt matters because later rows shift down one
                    // index, and a continued scan would skip the row that moved into slot i.
                    shopCart.Rows.RemoveAt(i);
                    break;
                }
            }
            //更新session
            SetShopCart(session,shopCart);
            // The returned table is the one just saved, so the caller sees the cart without the
            // removed row.
            return shopCart;
        }
        /// <summary>
        /// 获取购物车中该产品的数量
        /// </summary>
        /// <param name="session"></param>
        /// <param name="prodID"></param>
        /// <returns></returns>
        public static int GetProdCount(Session session,string prodID)
        { 
            DataTable shopCart=GetShopCart(session);
            // Stays 0 when no row matches. GetShopCart drops rows with a count of zero or less
            // before returning, so a result of 0 means the product is absent.
            int ret = 0;
            // There is no break here, so if several rows matched, the last one's count would win.
            // With one row per product, a row holding COUNT 4 returns 4.
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                if (shopCart.Rows[i]["PRODUCT_ID"].ToString() == prodID)
                { 
                    // The unboxing cast needs COUNT to hold a boxed int, which the schema from
                    // GetNewShopCart provides. A DBNull cell would throw InvalidCastException.
                    ret=(int)shopCart.Rows[i]["COUNT"];
                }
            }
            return ret;
            
        }

        /// <summary>
        /// Sums charge price times quantity over the cart. For example, product A at 12.50 with
        /// COUNT 2 and product B at 3.00 with COUNT 1 give 25.00 + 3.00 = 28.00. A product missing
        /// from the cache is removed from the session cart and adds nothing.
        /// </summary>
        public static decimal GetShopCartSum(Session session)
        {
            DataTable shopCart = GetShopCart(session);
            decimal retPrice = 0;
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                string prodID = shopCart.Rows[i]["PRODUCT_ID"].ToString();
                int count = (int)shopCart.Rows[i]["COUNT"];
                ProductInfo prod = Product.GetProductFromCache(prodID, true);
                // A null product is treated as one that no longer exists; it is removed through
                // RemoveProduct, which re-reads and re-saves the session cart, and the loop moves
                // on.
                if (prod == null)
                {
                    RemoveProduct(session, prodID);
                    continue;
                }
                // Only element 1 of the promotion result is used, as the per-unit charge price. It
                // is unboxed as decimal, so that element must hold a decimal.
                ArrayList arrVprice = Promotion.GetPromotionPrice(prod);
                decimal vPrice = (decimal)arrVprice[1];
                // Decimal arithmetic keeps cents exact; for example, 9.99 × 3 adds exactly 29.97
                // to the total.
                retPrice += vPrice * count;
            }
            return retPrice;
        }

        /// <summary>
        /// 添加商品到购物车，如果到购物车后数量为0或小于0则从购物车删除
        /// </summary>
        /// <param name="session"></param>
        /// <param name="prodID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int AddShopCart(Session session, string prodID,int count)
        {
            // Treats count as a delta that may be negative and returns the resulting quantity. For
            // example, an existing COUNT of 3 with count -1 stores 2 and returns 2. With count -5
            // the total of -2 removes the row and -2 is returned.
            DataTable shopCart = GetShopCart(session);
            // exist records that a row was found even if it was then removed, so the add branch
            // below cannot recreate a line that was just decremented away.
            bool exist = false;
            // Stays 0 when the product is absent and count is zero or negative; such a call adds
            // nothing and returns 0.
            int finalCount = 0;
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                if (shopCart.Rows[i]["PRODUCT_ID"].ToString() == prodID)
                {
                    exist = true;
                    finalCount = (int)shopCart.Rows[i]["COUNT"];
                    finalCount += count; //列内数量值
                    // A total of zero or less removes the line instead of storing a non-positive
                    // count, so the stored counts stay positive.
                    if (finalCount <= 0)
                    {
                        shopCart.Rows.RemoveAt(i--);
                        break;
                    }
                    else
                    { 
                        // Writes the summed total into the existing row. ADD_TIME is left as it
                        // was, so the line keeps its place in GetShopCart's ADD_TIME ordering.
                        shopCart.Rows[i]["COUNT"]=finalCount; 
                    }
                    break;
                }
            }
            //没有且数量大于0，添加到购物车（数量不会为负，负数默认最小值0）
            if (!exist && count > 0)
            {
                // First add of a product with a positive count creates a fresh row stamped with
                // the current local time. For example, adding a new ID with count 2 stores COUNT 2
                // and returns 2.
                DataRow newRow = shopCart.NewRow();
                newRow["PRODUCT_ID"] = prodID;
                // The chained assignment sets both the cell and the returned value to count.
                newRow["COUNT"] = finalCount = count;
                newRow["ADD_TIME"] = DateTime.Now;
                shopCart.Rows.Add(newRow);
            }
            // The edited table is stored under the cart key, so the next GetShopCart call sees the
            // change.
            SetShopCart(session, shopCart);
            return finalCount;
        }

        /// <summary>
        /// 获取用户的购物车列表
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static DataTable GetUserShopCart(Session session)
        {
            // Extends the cart read from the session with display columns and fills PRICE and
            // PRODUCT_NAME from the product cache. Products the cache does not return are skipped
            // but not removed, so their PRICE and PRODUCT_NAME cells remain DBNull.
            DataTable ret = GetShopCart(session);
            // DataColumnCollection.Add rejects a duplicate name with DuplicateNameException, so
            // the table from GetShopCart must not already contain these columns.
            ret.Columns.Add("PRODUCT_NAME", typeof(string));
            ret.Columns.Add("PRICE", typeof(decimal));
            ret.Columns.Add("VPRICE", typeof(decimal));
            for (int i = 0; i < ret.Rows.Count; i++)
            {
                // A direct string cast rather than ToString: PRODUCT_ID must hold a string, as
                // GetNewShopCart's schema types it.
                string prodID = (string)ret.Rows[i]["PRODUCT_ID"];
                ProductInfo prod = Product.GetProductFromCache(prodID, true);
                if (prod == null)
                {
                    continue;
                }
                ret.Rows[i]["PRICE"] = prod.Price;
                ret.Rows[i]["PRODUCT_NAME"] = prod.ProductName;
            }
            return ret;
        }

        /// <summary>
        /// 保存购物车到Session
        /// </summary>
        /// <param name="session"></param>
        /// <param name="shopCart"></param>
        private static void SetShopCart(Session session, DataTable shopCart)
        {
            // Replaces whatever was stored under SHOPCART_SESSION_KEY with this table.
            session.SetSession(SHOPCART_SESSION_KEY, shopCart);
        }

        /// <summary>
        /// 取Session中的购物车
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static DataTable GetShopCart(Session session)
        { 
            // When nothing is stored yet, an empty table with the standard schema is created. It
            // is not saved here, so it reaches the session only through a later SetShopCart.
            DataTable retSHOPCART = session.GetSession<DataTable>(SHOPCART_SESSION_KEY);
            if (retSHOPCART==null)
            { 
                retSHOPCART= GetNewShopCart();
            }
            // Clears out rows whose count is zero or less. The i-- after RemoveAt stops the next
            // row from being skipped: with counts [0, 0, 2], removing index 0 shifts the second
            // zero into index 0, and i-- followed by i++ checks index 0 again.
            for (int i = 0; i < retSHOPCART.Rows.Count; i++)
            {
                string prodID = (string)retSHOPCART.Rows[i]["PRODUCT_ID"];
                int count = (int)retSHOPCART.Rows[i]["COUNT"];
                if (count <= 0)
                {
                    retSHOPCART.Rows.RemoveAt(i--);
                    // The product is also removed through RemoveProduct, which reads the session
                    // cart again and saves it back.
                    RemoveProduct(session, prodID);
                }
            }
            // Returns the rows ordered on ADD_TIME through Utility.SortDataTable, with true as its
            // flag. Callers iterate in this order, so the rendered lists follow it.
            return Utility.SortDataTable(retSHOPCART,"ADD_TIME",true);
        }

        #region
        /// <summary>
        /// Builds an empty cart with the three columns this class's cart methods read: PRODUCT_ID
        /// as string, COUNT as int and ADD_TIME as DateTime. Casts elsewhere, such as (int) on
        /// COUNT, depend on these exact types.
        /// </summary>
        private static DataTable GetNewShopCart()
        {
            return new DataTable()
            {
                Columns = { {"PRODUCT_ID",typeof(string)},
                          {"COUNT",typeof(int)},
                          {"ADD_TIME",typeof(DateTime)},
                          
                          }
            };
        }
        #endregion

        /// <summary>
        /// 设置购物车中该产品的数量
        /// </summary>
        /// <param name="session"></param>
        /// <param name="prodID"></param>
        /// <param name="count"></param>
        public static void SetShopCartCount(Session session, string prodID, int count)
        {
            // Sets an absolute quantity, unlike AddShopCart's delta. A count of zero or less
            // returns at once without touching the cart, so this method cannot remove a product;
            // RemoveProduct or a negative AddShopCart delta does that.
            if (count <= 0)
                return;
            DataTable shopCart =GetShopCart(session);
            bool exist = false;
            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                if (shopCart.Rows[i]["PRODUCT_ID"].ToString() == prodID)
                {
                    // An existing row keeps its ADD_TIME, so changing a quantity does not move the
                    // line in the ordering.
                    shopCart.Rows[i]["COUNT"] = count;
                    exist = true;
                    break;
                }
            }
            // An unknown product is added with the given count and the current time. For example,
            // a new ID with count 3 creates a row with COUNT 3.
            if (!exist)
            {
                DataRow newRow = shopCart.NewRow();
                newRow["PRODUCT_ID"] = prodID;
                newRow["COUNT"] = count;
                newRow["ADD_TIME"] = DateTime.Now;
                shopCart.Rows.Add(newRow);
            }
            SetShopCart(session, shopCart);
        }

        /// <summary>
        /// 取html格式的购物列表
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static string GetUserShopCartHtml(Session session)
        {
            // Builds a simple table per cart row: the product ID, the name, the PRICE column, the
            // count between minus and plus buttons that call addProd with -1 and 1, and a delete
            // link calling delProd.
            DataTable dtUserShopCart = GetUserShopCart(session);

            #region 拼html
            StringBuilder htmlstrb = new StringBuilder();
            htmlstrb.Append("<table id=\"shopCart\">");
            htmlstrb.Append("<thead>");
            htmlstrb.Append("<tr><td>商品编码</td><td>商品名称</td><td>商品数量</td><td>操作</td></tr>");
            htmlstrb.Append("</thead>");
            htmlstrb.Append("<tbody>");
            for (int i = 0; i < dtUserShopCart.Rows.Count; i++)
            {
                string productID = dtUserShopCart.Rows[i]["PRODUCT_ID"].ToString();
                htmlstrb.Append("<tr>");
                // Each ID is encoded for where it lands: HtmlEncode for cell text,
                // HtmlAttributeEncode inside the input id, and JsArg inside the quoted script
                // argument.
                htmlstrb.Append("<td>" + HttpUtility.HtmlEncode(productID) + "</td>");
                htmlstrb.Append("<td>" + dtUserShopCart.Rows[i]["PRODUCT_NAME"] + "</td>");
                htmlstrb.Append("<td>" + dtUserShopCart.Rows[i]["PRICE"] + "</td>");
                // The input id is "cnt_" followed by the product ID, giving each product's count
                // box its own element id.
                htmlstrb.Append("<td><button   onclick=\"addProd('" + JsArg(productID) + "',-1)\" id=\"btn_sub\">-</button><input id=\"cnt_" + HttpUtility.HtmlAttributeEncode(productID) + "\" value='" + dtUserShopCart.Rows[i]["COUNT"] + "'/>"
                                        + "<button onclick=\"addProd('" + JsArg(productID) + "',1)\" >+</button></td>");
                htmlstrb.Append("<td><a href=\"javascript:delProd('" + JsArg(productID) + "');\">删除</a></td>");
                htmlstrb.Append("</tr>");
            }
            htmlstrb.Append("</tbody>");
            htmlstrb.Append("</table>");
            #endregion

            return htmlstrb.ToString();

        }
        /// <summary>
        /// Cart page markup with image, name, market price, charge price, quantity controls,
        /// subtotal and delete link per product, followed by the grand total and the unit count.
        /// Products the cache does not return are removed from the session cart and left out of
        /// both the rows and the totals.
        /// </summary>
        public static string GetUserShopCartHtml2(Session session)
        {
            StringBuilder htmlstr = new StringBuilder();
            htmlstr.Append("<div class=\"gwc\"> 我的购物车</div>");
            htmlstr.Append("<table  width=\"100%\" border=\"1\" cellpadding=\"10\"cellspacing=\"0\" class=\"table_a\">");
            htmlstr.Append("<thead>");
            htmlstr.Append("<tr style=\"height:40px;\">");
            htmlstr.Append("<td width=\"45%\" height=\"41\" class=\"table_b\">商品名称</td>");
            htmlstr.Append("<td width=\"9%\" class=\"table_b\">商品编码</td>");
            htmlstr.Append("<td width=\"10%\" class=\"table_b\">市场价</td>");
            htmlstr.Append("<td width=\"9%\" class=\"table_b\">本站价</td>");
            htmlstr.Append("<td width=\"9%\" class=\"table_d\">数量</td>");
            htmlstr.Append("<td width=\"11%\" class=\"table_b\">小记</td>");
            htmlstr.Append("<td width=\"7%\" class=\"table_d\">操作</td>");
            htmlstr.Append("</tr>");
            htmlstr.Append("<thead>");


            DataTable dt = ShopCart.GetShopCart(session);
            // amount totals charge price times count, and pamount totals units. For example, rows
            // of 2 × 10.00 and 1 × 5.50 give amount 25.50 and pamount 3.
            decimal amount = 0;
            int pamount = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string prodID = dt.Rows[i]["PRODUCT_ID"].ToString();
                int count = (int)dt.Rows[i]["COUNT"];

                #region 拼product 用变量不想存用service
                //单种商品拼product
                ProductInfo prod = RALDATIA.Business.Product.GetProductFromCache(prodID, true);


                if (prod == null)
                {
                    //移除购物车中的商品
                    ShopCart.RemoveProduct(session, prodID);
                    continue;
                }
                ArrayList arrVprice = Promotion.GetPromotionPrice(prod);
                decimal vPrice = (decimal)arrVprice[1];

                amount += count * vPrice;
                pamount += count;

                htmlstr.Append("<tr>");
                htmlstr.Append("<td height=\"47\" class=\"table_bb\"><p class=\"p_img\"><a href=\"" + prod.ProdUrl + "\"><img src=\"" + prod.GetImage(0, 3) + "\"></a></p> ");
                // A stock at least equal to the count shows only the name; otherwise a red note
                // gives prod.Stock as the most that can be bought. With Stock 5, a count of 5
                // shows no note and a count of 6 shows it.
                if (prod.Stock >= count)
                {
                    htmlstr.Append("<p class=\"p_name\"><a href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a><p>");
                }
                else
                {
                    htmlstr.Append("<p class=\"p_name\"><a href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a><br/><span style=\"color:red;\">目前此商品最多可购买" + prod.Stock + "件,请修改购物车！</span></p>");
                }
                htmlstr.Append("</td>");
                htmlstr.Append("<td class=\"table_bb font_red\">" + HttpUtility.HtmlEncode(prod.ProductID) + "</td>");
                // The market-price column shows prod.Vprice and the next column the promotion
                // charge price. Both use "f2", so 12.5 prints as 12.50.
                htmlstr.Append("<td class=\"table_bb font_red\">￥" + prod.Vprice.ToString("f2") + "</td>");
                htmlstr.Append("<td class=\"STYLE2 font_red table_bb\"><strong>￥" + vPrice.ToString("f2") + "</strong></td>");
                htmlstr.Append("<td class=\"table_dd\"><a href=\"javascript:addProd('" + JsArg(prod.ProductID) + "',-1)\"><img src=\"/images/shoppingCart_Less.gif\" ></a><input id=\"cnt_" + HttpUtility.HtmlAttributeEncode(prodID) + "\" type=\"text\" class=\"m\" value=\"" + count + "\" style=\"width:25px; height:21px;  text-align:center; line-height:21px; _margin-bottom:2px; border:1px solid #9099a2;\" readonly=\"true;\"><a href=\"javascript:addProd('" + JsArg(prod.ProductID) + "',1)\"><img src=\"/images/shoppingCart_add.gif\" ></a><span class=\"font_red\"></span></td>");
                // The subtotal is count × charge price, the same product added into amount above,
                // so the row subtotals add up to the footer total.
                htmlstr.Append("<td class=\"STYLE2 font_red table_bb\"><strong>￥" + (count * vPrice).ToString("f2") + "</strong></td>");
                htmlstr.Append("<td class=\"table_dd\"><a href=\"javascript:remove('" + JsArg(prodID) + "')\">删除</apricetd>");
                htmlstr.Append("</tr>");
                #endregion

            }
            htmlstr.Append("</table>");
            // The footer prints amount and pamount as accumulated by the loop. Its links go to
            // order creation, to the home page and to clear().
            htmlstr.Append("<div class=\"main_5\"><span class=\"main_55\">商品总金额：<b style=\"font-size:14px;color:#ea1000\"><c style=\"font-size:12px;\">￥</c>" + amount.ToString("f2") + "</b></span><span class=\"main_555\">共计：<b style=\"color:#ea1000\">" + pamount + "</b>件商品</span></div>");
            htmlstr.Append("<div class=\"main_button\" style=\"position:relative\"><a href=\"/order/create_order.aspx\"><img src=\"/images/llijijiezhang.png\"></a><a href=\"/\"><img src=\"/images/jixugouwu1.png\"></a><span class=\"weizhip\"><a href=\"javascript:clear()\" ><img  src=\"/images/qingkonglie.png\"></a></span></div>");

            return htmlstr.ToString();
        }


        /// <summary>
        /// 取html格式的购物列表
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static string GetUserShopCartHtml3(Session session)
        { 
            // Lists regular cart rows and MiniShopCart trade-up rows in one table, then a footer
            // with unit count, original amount, order discount and the amount after the discount.
            // When both carts are empty, only an empty-cart message with a shopping link is
            // returned.
            StringBuilder htmlstr = new StringBuilder();
            DataTable dt = ShopCart.GetShopCart(session);
            DataTable minidt = MiniShopCart.GetMiniShopCart(session);
            // Both tables must be empty for the message; a cart holding only trade-up items still
            // gets the full table.
            if (dt.Rows.Count == 0
                && minidt.Rows.Count == 0)
            {
                htmlstr.Append("<div class=\"no-prod\">");
                htmlstr.Append("您的购物车中没有商品，请您先");
                htmlstr.Append("<a href=\"http://www.shop.example\"> 选购商品&gt;&gt;</a>");
                htmlstr.Append("</div>");
                return htmlstr.ToString();
            }
            htmlstr.Append("<table class=\"cart-list\">");
            htmlstr.Append("<thead>");
            htmlstr.Append("<tr>");
            htmlstr.Append("<th\twidth=\"7%\"></th>");
            htmlstr.Append("<th\t>商品名称</th>");
            htmlstr.Append("<th  width=\"10%\">商品编码</th>");
            htmlstr.Append("<th  width=\"10%\">市场价</th>");
            htmlstr.Append("<th  width=\"9%\">本站价</th>");
            htmlstr.Append("<th  width=\"9%\">数量</th>");
            htmlstr.Append("<th  width=\"10%\">小记</th>");
            htmlstr.Append("<th  width=\"7%\">操作</th>");
            htmlstr.Append("</tr>");
            htmlstr.Append("</thead>");
            htmlstr.Append("<tbody>");
            // amount is the pre-discount total across both loops, TTAmount is amount minus the
            // order discount, and pamount counts units from both carts.
            decimal amount = 0;
            decimal TTAmount = 0;
            int pamount = 0;

            #region 正常商品处理
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string prodID = dt.Rows[i]["PRODUCT_ID"].ToString();
                int count = (int)dt.Rows[i]["COUNT"];

                #region 拼product
                //单种商品拼product
                ProductInfo prod = RALDATIA.Business.Product.GetProductFromCache(prodID, true);


                // A product the cache does not return is removed from this cart's session copy and
                // adds nothing to either total.
                if (prod == null)
                {
                    //移除购物车中的商品
                    ShopCart.RemoveProduct(session, prodID);
                    continue;
                }
                ArrayList arrVprice = Promotion.GetPromotionPrice(prod);
                decimal vPrice = (decimal)arrVprice[1];




                amount += count * vPrice;
                pamount += count;

                htmlstr.Append("<tr>");
                htmlstr.Append("<td width=\"7%\"><a href=\"" + prod.ProdUrl + "\"><img src=\"" + prod.GetImage(0, 3) + "\"></a></td>");
                // The warning appears when the count is above stock; a count equal to stock can
                // still be bought.
                if (prod.Stock < count)
                {
                    htmlstr.Append("<td class=\"txt-left\" ><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a><<br/><span style=\"color:red;\">目前此商品最多可购买" + prod.Stock + "件,请修改购物车！</span></td>");
                }
                else
                {
                    htmlstr.Append("<td class=\"txt-left\" ><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a></td>");
                }
                htmlstr.Append("<td width=\"10%\">" + HttpUtility.HtmlEncode(prodID) + "</td>");
                htmlstr.Append("<td width=\"10%\">￥" + prod.Vprice.ToString("f2") + "</td>");
                htmlstr.Append("<td width=\"9%\">￥" + vPrice.ToString("f2") + "</td>");
                htmlstr.Append("<td width=\"9%\"><a href=\"javascript:addProd('" + JsArg(prodID) + "',-1)\"><img src=\"/images/shoppingCart_Less.gif\"></a>&nbsp;<input type=\"text\" readonly=\"true\" style=\"width:25px; height:21px;  text-align:center; line-height:21px; _margin-bottom:2px; border:1px solid #9099a2;\" value=\"" + count + "\" class=\"m\" id=\"cnt_" + HttpUtility.HtmlAttributeEncode(prodID) + "\">&nbsp;<a href=\"javascript:addProd('" + JsArg(prodID) + "',1)\"><img src=\"/images/shoppingCart_add.gif\"></a></td>");
                htmlstr.Append("<td width=\"10%\"><span class=\"price\">￥" + (vPrice * count).ToString("f2") + "</span></td>");
                htmlstr.Append("<td width=\"7%\"><a href=\"javascript:remove('" + JsArg(prodID) + "')\">删除</a></td>");
                htmlstr.Append("</tr>");
                #endregion

            } 
            #endregion

            #region 换购商品处理

            // Trade-up rows are priced from the mini cart's own DISCOUNT_PRICE column rather than
            // through Promotion, and their removals go to MiniShopCart rather than this cart.
            for (int i = 0; i < minidt.Rows.Count; i++)
            {
                string prodID = minidt.Rows[i]["PRODUCT_ID"].ToString();
                int count = (int)minidt.Rows[i]["COUNT"];
                #region 拼mini product 换购商品单独处理
                //单种商品拼product
                ProductInfo prod = RALDATIA.Business.Product.GetProductFromCache(prodID, true);


                if (prod == null)
                {
                    //移除购物车中的商品
                    MiniShopCart.RemoveProduct(session, prodID);
                    continue;
                }
                // An out-of-stock trade-up product is removed from the mini cart in the session,
                // but this loop still renders it and counts it in the totals for this response.
                if(prod.Stock<=0)
                {
                    MiniShopCart.RemoveProduct(session, prodID);
                }
                // DISCOUNT_PRICE must hold a boxed decimal for this cast. For example,
                // DISCOUNT_PRICE 9.90 with COUNT 1 adds 9.90 to amount.
                decimal vPrice =(decimal) minidt.Rows[i]["DISCOUNT_PRICE"];

                amount += count * vPrice;
                pamount += count;

                htmlstr.Append("<tr>");
                htmlstr.Append("<td width=\"7%\"><a href=\"" + prod.ProdUrl + "\"><img src=\"" + prod.GetImage(0, 3) + "\"></a></td>");
                if (prod.Stock >= count)
                {
                   
                    htmlstr.Append("<td class=\"txt-left\" ><span class=\"prom-type\">[换购]</span><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a></td>"); 
                    
                }
                else
                {
                   
                    htmlstr.Append("<td class=\"txt-left\" ><span class=\"prom-type\">[换购]</span><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a><<br/><span style=\"color:red;\">目前此商品最多可购买" + prod.Stock + "件,请修改购物车！</span></td>");
                }
                htmlstr.Append("<td width=\"10%\">" + HttpUtility.HtmlEncode(prodID) + "</td>");
                htmlstr.Append("<td width=\"10%\">￥" + prod.Vprice.ToString("f2") + "</td>");
                htmlstr.Append("<td width=\"9%\">￥" + vPrice.ToString("f2") + "</td>");
                htmlstr.Append("<td width=\"9%\">1</td>");
                htmlstr.Append("<td width=\"10%\"><span class=\"price\">￥" + (vPrice * count).ToString("f2") + "</span></td>");
                // Trade-up rows call removeMini, a different handler from the remove used by
                // regular rows, so the two kinds are deleted separately.
                htmlstr.Append("<td width=\"7%\"><a href=\"javascript:removeMini('" + JsArg(prodID) + "')\">删除</a></td>");
                htmlstr.Append("</tr>");
                #endregion
            
            
            }

            #endregion
           // The order-level discount is the only deduction here, and it is kept as an int.
           int discount=0;
           //订单级别优惠
           // The order discount reads the product ID from ITEM_VALUE, as in the current cart; this
           // cart keeps it in PRODUCT_ID.
           dt.Columns.Add("ITEM_VALUE", typeof(string), "PRODUCT_ID");
           // Evaluates the order discount over the regular cart only; a null result means no
           // discount applies.
           ArrayList arrayDis = RALDATIA.Business.Promotion.GetOrderDiscout(dt);
           if (arrayDis != null)
           {
               // Element 1 is unboxed as decimal and then truncated to int, which drops the cents,
               // so 30.50 becomes 30. Only a positive value is counted, so zero or negative
               // results leave discount at 0.
               int value = (int)(decimal)arrayDis[1];
               if (value > 0) 
                   discount+=value;
           }


            // For example, amount 250.00 with a discount of 30 gives TTAmount 220.00.
            TTAmount=amount-discount;
            htmlstr.Append("</tbody>");
            htmlstr.Append("<tfoot>");
            htmlstr.Append("<tr>");
            htmlstr.Append("<td colspan=\"8\">");
            htmlstr.Append("<p class=\"cart-info\">");
            htmlstr.Append("<span><em>商品件数：</em>");
            htmlstr.Append(pamount);
            htmlstr.Append("件</span>");
            htmlstr.Append("<span><em>原始金额：</em>￥");
            htmlstr.Append(amount.ToString("f2"));
            htmlstr.Append("元</span>");
            htmlstr.Append("<span><em>优惠金额：</em>￥");
            // discount is an int, so it prints with no decimal places, unlike the "f2" amounts
            // around it.
            htmlstr.Append(discount.ToString());
            htmlstr.Append("元</span>");
            htmlstr.Append("<br/><span><em>商品金额(不含运费)：</em><b class=\"price f14\">￥" + TTAmount.ToString("f2") + "</b></span>");
            htmlstr.Append("</p>");
            htmlstr.Append("<p class=\"cart-buy\">");
            htmlstr.Append("<a href=\"javascript:clear()\"><img src=\"/images/qingkonglie.png\"></a>");
            htmlstr.Append("<a href=\"/\"><img src=\"/images/jixugouwu1.png\"></a>");
            htmlstr.Append("<a href=\"/order/create_order_v2.aspx\"><img src=\"/images/llijijiezhang.png\"></a>");
            htmlstr.Append("</p>");
            htmlstr.Append("</td>");
            htmlstr.Append("</tr>");
            htmlstr.Append("</tfoot>");
            htmlstr.Append("</table>");
            return htmlstr.ToString();

        }

        /// <summary>
        /// 清空购物车
        /// </summary>
        /// <param name="session"></param>
        public static void ClearUserShopCart(Session session)
        {
            //购物车中的商品
            session.SetSession(ShopCart.SHOPCART_SESSION_KEY, GetNewShopCart());
        }
         


        /// <summary>
        /// 取html格式的购物列表,（修改多种支付方式）
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static string GetUserShopCartHtmlV4(Session session)
        {
            // Reads ShopCartV2 items, which carry a type, an item ID and an item value, plus
            // MiniShopCart trade-up rows. The footer amounts come from OrderHelper.GetOrderPay
            // rather than from the rows drawn here, while pamount still counts units from those
            // rows.
            StringBuilder htmlstr = new StringBuilder();
            DataTable dt = ShopCartV2.GetShopCart(session);
            DataTable minidt = MiniShopCart.GetMiniShopCart(session);
            if (dt.Rows.Count == 0
                && minidt.Rows.Count == 0)
            {
                htmlstr.Append("<div class=\"no-prod\">");
                htmlstr.Append("您的购物车中没有商品，请您先");
                htmlstr.Append("<a href=\"http://www.shop.example\"> 选购商品&gt;&gt;</a>");
                htmlstr.Append("</div>");
                return htmlstr.ToString();
            }
            htmlstr.Append("<table class=\"cart-list\">");
            htmlstr.Append("<thead>");
            htmlstr.Append("<tr>");
            htmlstr.Append("<th  width=\"10%\">商品编码</th>");
            htmlstr.Append("<th\t>商品名称</th>");
            htmlstr.Append("<th  width=\"10%\">市场价</th>");
            htmlstr.Append("<th  width=\"9%\">本站价</th>");
            htmlstr.Append("<th  width=\"9%\">数量</th>");
            htmlstr.Append("<th  width=\"10%\">小记</th>");
            htmlstr.Append("<th  width=\"7%\">操作</th>");
            htmlstr.Append("</tr>");
            htmlstr.Append("</thead>");
            htmlstr.Append("<tbody>");
            int pamount = 0;

            #region 正常商品处理
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // CART_ITEM_TYPE selects the rendering. PRODUCT rows hold one product ID in
                // ITEM_VALUE; GROUP_PRODUCT rows hold a comma-separated ID list there and a
                // promotion ID in DISCOUNT_ID. Any other type matches neither branch and is
                // neither drawn nor counted.
                int type = (int)dt.Rows[i]["CART_ITEM_TYPE"];
                string itemID = (string)dt.Rows[i]["ITEM_ID"];

                int count = (int)dt.Rows[i]["COUNT"];

                #region 拼product
                if (type == (int)RALDATIA.Model.ShopCartItemType.PRODUCT)
                {
                    string prodID = (string)dt.Rows[i]["ITEM_VALUE"];

                    //单种商品拼product
                    ProductInfo prod = RALDATIA.Business.Product.GetProductFromCache(prodID, true);


                    // Missing products are deleted through ShopCartV2 by cart item ID, not by
                    // product ID.
                    if (prod == null)
                    {
                        //移除购物车中的商品
                        ShopCartV2.DeleteShopCartItem(session, itemID);
                        continue;
                    }

                    // A count below the product's MiniSaleUnit deletes the whole item instead of
                    // showing it. With MiniSaleUnit 3, a count of 2 drops the row and a count of 3
                    // keeps it.
                    if (prod.MiniSaleUnit > count)
                    {
                        ShopCartV2.DeleteShopCartItem(session, itemID);
                        continue;
                    }

                    ArrayList arrVprice = Promotion.GetPromotionPrice(prod);


                    decimal chargePrice = (decimal)arrVprice[1];
                    pamount += count;

                    // The row markup comes from GetProductItemHtml, using the promotion charge
                    // price.
                    htmlstr.Append(GetProductItemHtml(prod, count, chargePrice));
                    continue;
                }
                #endregion

                #region 套餐商品拼product
                else if (type == (int)RALDATIA.Model.ShopCartItemType.GROUP_PRODUCT)
                {
                    string pIDs = (string)dt.Rows[i]["ITEM_VALUE"];
                    string groupPromoID = (string)dt.Rows[i]["DISCOUNT_ID"];
                    // Resolves the bundle from its promotion ID and member list. A null result
                    // skips the row without deleting it from the cart.
                    RALDATIA.Model.ProductVariant product = RALDATIA.Business.GroupProductOp.GetGroupProduct(groupPromoID, pIDs);

                    if (product == null)
                        continue;
                    // Replacing the product ID with the cart item ID makes the element ids and the
                    // addProd and remove arguments in the bundle markup refer to this cart item.
                    product.ProductID = itemID;
                    htmlstr.Append(GetGroupProductHtml(product, pIDs,count));

                    // Units are counted after rendering, so a skipped bundle adds nothing.
                    pamount += count;
                }


                #endregion
            } 
            #endregion

            #region 换购商品处理

            // Same trade-up handling as in GetUserShopCartHtml3, except that the count column
            // shows the row's real count and the amounts are not summed here.
            for (int i = 0; i < minidt.Rows.Count; i++)
            {
                string prodID = minidt.Rows[i]["PRODUCT_ID"].ToString();
                int count = (int)minidt.Rows[i]["COUNT"];
                #region 拼mini product 换购商品单独处理
                //单种商品拼product
                ProductInfo prod = RALDATIA.Business.Product.GetProductFromCache(prodID, true);


                if (prod == null)
                {
                    //移除购物车中的商品
                    MiniShopCart.RemoveProduct(session, prodID);
                    continue;
                }
                // Removed from the mini cart in the session when out of stock, but still rendered
                // in this response.
                if (prod.Stock <= 0)
                {
                    MiniShopCart.RemoveProduct(session, prodID);
                }
                decimal vPrice = (decimal)minidt.Rows[i]["DISCOUNT_PRICE"];

                pamount += count;

                htmlstr.Append("<tr>");
                htmlstr.Append("<td width=\"10%\">" + HttpUtility.HtmlEncode(prodID) + "</td>");
                if (prod.Stock >= count)
                {

                    htmlstr.Append("<td class=\"txt-left\" ><a href=\"" + prod.ProdUrl + "\"><img src=\"" + prod.GetImage(0, 3) + "\"></a><span class=\"prom-type\">[换购]</span><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a></td>");

                }
                else
                {

                    htmlstr.Append("<td class=\"txt-left\" ><a href=\"" + prod.ProdUrl + "\"><img src=\"" + prod.GetImage(0, 3) + "\"></a><span class=\"prom-type\">[换购]</span><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a><<br/><span style=\"color:red;\">目前此商品最多可购买" + prod.Stock + "件,请修改购物车！</span></td>");
                }

                htmlstr.Append("<td width=\"10%\">￥" + prod.Vprice.ToString("f2") + "</td>");
                htmlstr.Append("<td width=\"9%\">￥" + vPrice.ToString("f2") + "</td>");
                htmlstr.Append("<td width=\"9%\">" + count + "</td>");
                htmlstr.Append("<td width=\"10%\"><span class=\"price\">￥" + (vPrice * count).ToString("f2") + "</span></td>");
                htmlstr.Append("<td width=\"7%\"><a href=\"javascript:removeMini('" + JsArg(prodID) + "')\">删除</a></td>");
                htmlstr.Append("</tr>");
                #endregion


            }

            #endregion

            // The footer figures come from the order pay info for this session: ttAmount =
            // OrderAmount − DiscountAmount, so 300.00 − 45.50 = 254.50, all printed with "f2".
            RALDATIA.Model.OrderPayInfo orderPay = OrderHelper.GetOrderPay(session); 
            decimal orderAmount = orderPay.OrderAmount;

            decimal discountAmount = orderPay.DiscountAmount;


            decimal ttAmount = orderAmount - discountAmount;
            htmlstr.Append("</tbody>");
            htmlstr.Append("<tfoot>");
            htmlstr.Append("<tr>");
            htmlstr.Append("<td colspan=\"8\">");
            htmlstr.Append("<p class=\"cart-info\">");
            htmlstr.Append("<span><em>商品件数：</em>");
            htmlstr.Append(pamount);
            htmlstr.Append("件</span>");
            htmlstr.Append("<span><em>原始金额：</em>￥");
            htmlstr.Append(orderAmount.ToString("f2"));
            htmlstr.Append("元</span>");
            htmlstr.Append("<span><em>优惠金额：</em>￥");
            htmlstr.Append(discountAmount.ToString("f2"));
            htmlstr.Append("元</span>");
            htmlstr.Append("<br/><span><em>商品金额(不含运费)：</em><b class=\"price f14\">￥" + ttAmount.ToString("f2") + "</b></span>");
            htmlstr.Append("</p>");
            htmlstr.Append("<p class=\"cart-buy\">");
            htmlstr.Append("<a href=\"javascript:clear()\"><img src=\"/images/qingkonglie.png\"></a>");
            htmlstr.Append("<a href=\"/\"><img src=\"/images/jixugouwu1.png\"></a>");
            htmlstr.Append("<a href=\"/order/create_order_v2.aspx\"><img src=\"/images/llijijiezhang.png\"></a>");
            htmlstr.Append("</p>");
            htmlstr.Append("</td>");
            htmlstr.Append("</tr>");
            htmlstr.Append("</tfoot>");
            htmlstr.Append("</table>");
            return htmlstr.ToString();

        }


        #region hepler
        /// <summary>
        /// Renders one regular product row: ID, then image and name with a red note when stock is
        /// below the count, market price Vprice, the price passed in, quantity controls, a subtotal
        /// of price × count and a delete link. For example, price 8.00 and count 3 give a subtotal
        /// of 24.00.
        /// </summary>
        protected static string GetProductItemHtml(ProductInfo prod, int count, decimal price)
        {
            StringBuilder htmlstr = new StringBuilder();
            htmlstr.Append("<tr>");
            htmlstr.Append("<td class=\"prod-id\" width=\"10%\">" + HttpUtility.HtmlEncode(prod.ProductID) + "</td>");
            // The warning appears when stock is below the count.
            if (prod.Stock < count)
            {
                htmlstr.Append("<td class=\"txt-left\" ><a href=\"" + prod.ProdUrl + "\"><img  src=\"" + prod.GetImage(0, 3) + "\"></a><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a><br/><span style=\"color:red;\">目前此商品最多可购买" + prod.Stock + "件,请修改购物车！</span></td>");
            }
            else
            {
                htmlstr.Append("<td class=\"txt-left\" ><a href=\"" + prod.ProdUrl + "\"><img src=\"" + prod.GetImage(0, 3) + "\"></a><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a></td>");
            }
            htmlstr.Append("<td width=\"10%\">￥" + prod.Vprice.ToString("f2") + "</td>");
            htmlstr.Append("<td width=\"9%\">￥" + price.ToString("f2") + "</td>");
            htmlstr.Append("<td width=\"9%\"><a href=\"javascript:addProd('" + JsArg(prod.ProductID) + "',-1)\"><img src=\"/images/shoppingCart_Less.gif\"></a>&nbsp;<input type=\"text\" readonly=\"true\" style=\"width:25px; height:21px;  text-align:center; line-height:21px; _margin-bottom:2px; border:1px solid #9099a2;\" value=\"" + count + "\" class=\"m\" id=\"cnt_" + HttpUtility.HtmlAttributeEncode(prod.ProductID) + "\">&nbsp;<a href=\"javascript:addProd('" + JsArg(prod.ProductID) + "',1)\"><img src=\"/images/shoppingCart_add.gif\"></a></td>");
            htmlstr.Append("<td width=\"10%\"><span class=\"price\">￥" + (price * count).ToString("f2") + "</span></td>");
            htmlstr.Append("<td width=\"7%\"><a href=\"javascript:remove('" + JsArg(prod.ProductID) + "')\">删除</a></td>");
            htmlstr.Append("</tr>");

            return htmlstr.ToString();
        }

        /// <summary>
        /// Renders a bundle as a title row followed by a hidden tbody of its member products. The
        /// gm_ image calls showGroup with the item ID, and the tbody's id is g_ plus that same ID,
        /// so script can find it. SpecialPrice.Value needs a non-null value; a null nullable throws
        /// InvalidOperationException there.
        /// </summary>
        protected static string GetGroupProductHtml(RALDATIA.Model.ProductVariant product, string pIDs,int count)
        {
            StringBuilder htmlstr = new StringBuilder();
            htmlstr.Append("<tr id=\"gt_" +HttpUtility.HtmlAttributeEncode(product.ProductID) +"\" class=\"group-title\">");
            htmlstr.Append("<td class=\"prod-id\" width=\"10%\">-</a></td>");
            if (product.Stock < count)
            {
                htmlstr.Append("<td class=\"txt-left\" ><span><img style=\"cursor:pointer; margin-right:5px;\" id=\"gm_" + HttpUtility.HtmlAttributeEncode(product.ProductID) + "\" onclick=\"showGroup('" + JsArg(product.ProductID) + "')\" src=\"/order/images/shoppingCart_Add.gif\"/>[组合价]<span>&nbsp;<a title=\"" + product.ProductName + "\" href=\"" + product.ProductUrl + "\">" + product.ProductName + "</a><br/><span style=\"color:red;\">目前此商品最多可购买" + product.Stock + "件,请修改购物车！</span></td>");
            }
            else
            {
                htmlstr.Append("<td class=\"txt-left\" ><span><img style=\"cursor:pointer; margin-right:5px;\" id=\"gm_" + HttpUtility.HtmlAttributeEncode(product.ProductID) + "\" onclick=\"showGroup('" + JsArg(product.ProductID) + "')\" src=\"/order/images/shoppingCart_Add.gif\"/>[组合价]&nbsp;<span><a title=\"" + product.ProductName + "\" href=\"" + product.ProductUrl + "\">" + product.ProductName + "</a></td>");
            }

            htmlstr.Append("<td width=\"10%\">￥" + product.Price.ToString("f2") + "</td>");
            // The bundle's charge price is SpecialPrice, and its subtotal is SpecialPrice × count,
            // while product.Price fills the market-price column.
            htmlstr.Append("<td width=\"9%\">￥" + product.SpecialPrice.Value.ToString("f2") + "</td>");
            htmlstr.Append("<td width=\"9%\"><a href=\"javascript:addProd('" + JsArg(product.ProductID) + "',-1)\"><img src=\"/images/shoppingCart_Less.gif\"></a>&nbsp;<input type=\"text\" readonly=\"true\" style=\"width:25px; height:21px;  text-align:center; line-height:21px; _margin-bottom:2px; border:1px solid #9099a2;\" value=\"" + count + "\" class=\"m\" id=\"cnt_" + HttpUtility.HtmlAttributeEncode(product.ProductID) + "\">&nbsp;<a href=\"javascript:addProd('" + JsArg(product.ProductID) + "',1)\"><img src=\"/images/shoppingCart_add.gif\"></a></td>");
            htmlstr.Append("<td width=\"10%\"><span class=\"price\">￥" + (product.SpecialPrice.Value * count).ToString("f2") + "</span></td>");
            htmlstr.Append("<td width=\"7%\"><a href=\"javascript:remove('" + JsArg(product.ProductID) + "')\">删除</a></td>");
            htmlstr.Append("</tr>");
            htmlstr.Append("<tbody id=\"g_" + HttpUtility.HtmlAttributeEncode(product.ProductID) + "\" style=\"display:none;\">");
            // Splits the member list on commas and drops empty entries, so "P1,,P2," yields two
            // members. Members the cache does not return are skipped.
            List<string> listProductId = pIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var item in listProductId)
            {
                ProductInfo prod = RALDATIA.Business.Product.GetProductFromCache(item, true);

                if (prod != null)
                {
                    htmlstr.Append("<tr class=\"group-item\">");
                    htmlstr.Append("<td class=\"prod-id\"  width=\"10%\">" + HttpUtility.HtmlEncode(prod.ProductID) + "</td>");
                    htmlstr.Append("<td class=\"txt-left\" ><a href=\"" + prod.ProdUrl + "\"><img src=\"" + prod.GetImage(0, 3) + "\"></a><a title=\"" + prod.ProductName + "\" href=\"" + prod.ProdUrl + "\">" + prod.ProductName + "</a></td>");
                    // Member rows show only their own Price and leave the other columns empty,
                    // because the bundle's charge price and subtotal are shown on the title row.
                    htmlstr.Append("<td width=\"10%\">￥" + prod.Price.ToString("f2") + "</td>");
                    htmlstr.Append("<td width=\"9%\"></td>");
                    htmlstr.Append("<td width=\"9%\"></td>");
                    htmlstr.Append("<td width=\"10%\"></td>");
                    htmlstr.Append("<td width=\"7%\"></td>");
                    htmlstr.Append("</tr>");
                }
            }
            htmlstr.Append("</tbody>");
            return htmlstr.ToString();
        }

        private static string JsArg(string value)
        {
            return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value).Replace("%", "\\u0025"));
        }



        #endregion

    }
}
