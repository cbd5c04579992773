/*
 * Keeps a small per-session cart as a DataTable stored in the session under one key, with rows of
 * product ID, count, promotion ID and add time. Adding a product first runs a promotion check
 * against both the main cart and this cart, and only then does AddShopCart merge the count into an
 * existing row or append a new one. GetMiniShopCart returns the table with display columns filled
 * from the product cache and the promotion. It drops rows whose product is gone or whose promotion
 * no longer qualifies, writing those removals back to the session. Every change is saved by
 * writing the whole table back under the key.
 */
using System;
using System.Collections;
using System.Web;
using System.Data;
using RALDATIA.Model;
using RALDATIA.Business;
using RALDATIA.Common;

namespace RALDATIA.User
{ 
    /// <summary>
    /// 購物車客戶端類別(Mini Shop Cart)。
    /// 為server-side session化之購物車類別，購物車的資料存於session中。
    /// </summary>
    public class MiniShopCart
    {
        /// <summary>
        /// Every read and write of the cart goes through this key, so a table stored under any
        /// other key is never seen here, and such a session starts from an empty table.
        /// </summary>
        private static readonly string SHOPCART_SESSION_KEY = "SHOP_CART_MINI_V7"; //跟之前的session區別(V7)

        /// <summary>
        /// 加入商品，到購物車中
        /// </summary>
        /// <param name="session"></param>
        /// <param name="promotionID"></param>
        /// <param name="productID"></param>
        /// <param name="count"></param>
        /// <returns>回傳arrarList(ture or false/ 回傳數字or 錯誤訊息)</returns>
        public static ArrayList AddProductToCart(Session session, string promotionID, string productID, int count)
        {
            //檢查商品及取得優惠條件
            ArrayList retArrayList = null;
            ProdPromotion prodPromotion = Promotion.GetProdPromotion(promotionID);
            // An unknown promotion ends the call at once, with the same two-element shape the
            // check returns: false, then a message.
            if (prodPromotion == null)
            {
                retArrayList = new ArrayList();
                retArrayList.Add(false);
                retArrayList.Add("此活动不存在！");
                return retArrayList;
            }

            DataTable shopCart = ShopCartV2.GetShopCart(session);
            // This is the enriched table from GetMiniShopCart, so rows for missing products or
            // failed promotions are already dropped before the check sees it.
            DataTable MinishopCart = GetMiniShopCart(session);

            //檢查此商品是否可購買
            retArrayList = prodPromotion.CheckProduct(promotionID, productID, shopCart, MinishopCart);
            // Element 0 of the returned list is cast to bool. The cart is changed only when it is
            // true, and the list is returned either way.
            if ((bool)retArrayList[0]) {
                AddShopCart(session, productID, count, prodPromotion); //可購買，才更新小購物車中的商品列表
            }
            return retArrayList;
        }

        /// <summary>
        /// 取得購物車商品列表的集合型態(加入商品名稱、價格、是否有庫存)
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static DataTable GetMiniShopCart(Session session)
        {
            //從Session取得Shopping Cart
            DataTable MinishopCart = session.GetSession<DataTable>(SHOPCART_SESSION_KEY);
            // A missing session table becomes an empty four-column table, which is not stored back
            // at this point.
            if (MinishopCart == null) MinishopCart = GetNewShopCart();

            // 加入產品資訊、價格
            MinishopCart.Columns.Add("PRODUCT_NAME", typeof(string));
            MinishopCart.Columns.Add("PRICE", typeof(decimal));
            MinishopCart.Columns.Add("DISCOUNT_PRICE", typeof(decimal)); //新增的部分
            MinishopCart.Columns.Add("HAS_STOCK", typeof(bool));
            MinishopCart.Columns.Add("PROM_TYPE", typeof(int));
            MinishopCart.Columns.Add("PROM_TITLE", typeof(string));
            for (int i = 0; i < MinishopCart.Rows.Count; ++i)
            {
                string prodID = (string)MinishopCart.Rows[i]["PRODUCT_ID"];
                int count     = (int)  MinishopCart.Rows[i]["COUNT"];

                //取得產品
                ProductInfo p = RALDATIA.Business.Product.GetProductFromCache(prodID, true);
                //若產品不存在，移除
                if (p == null)
                {
                    // RemoveProduct reloads the cart from the session and saves it without the
                    // first row with this ID, while the next line drops the row from the table
                    // being returned. The i-- makes the loop look at index i again, which now
                    // holds the following row. Example: with rows A, B, C and A missing, A is
                    // removed, i goes to -1 and then 0, and B is checked next.
                    RemoveProduct(session, prodID); // 會幫忙更新session
                    MinishopCart.Rows.RemoveAt(i--); // i-- 主要是修正到上式輪詢的i
                    continue;
                }

                //檢查是不是要消掉這個商品
                DataTable shopCart = ShopCartV2.GetShopCart(session);
                // Each row's promotion is looked up fresh on every pass, so a promotion that is
                // gone or whose conditions now fail removes the product the same way as a missing
                // product.
                string promoID = (string)MinishopCart.Rows[i]["PROM_ID"];
                ProdPromotion promo = RALDATIA.Business.Promotion.GetProdPromotion(promoID);

                //1. 由ID找不到
                //2. 是否有無符合的優惠?(庫存不足?滿額不足? 單一次數購買超過優惠張數?)
                if (promo == null  || !promo.CheckProduct(shopCart, prodID, count)) 
                {
                    RemoveProduct(session, prodID);
                    MinishopCart.Rows.RemoveAt(i--); // 可以讀進每一筆產品ID後(同樣的商品不同活動ID)，檢查產品是否符合優惠條件
                    continue;
                }
                
                MinishopCart.Rows[i]["PRODUCT_NAME"] = p.ProductName;
                MinishopCart.Rows[i]["PRICE"] = p.Price;
                MinishopCart.Rows[i]["DISCOUNT_PRICE"]=promo.GetPromPrice(prodID);
                // Stock is reduced to a flag, where any stock above zero shows as true.
                MinishopCart.Rows[i]["HAS_STOCK"] = p.Stock > 0;
                MinishopCart.Rows[i]["PROM_TYPE"] = (int)promo.PromoType;
                MinishopCart.Rows[i]["PROM_TITLE"] = promo.Title;
            }

            return MinishopCart;
        }
        
        // 清空小購物車
        public static void ClearMiniShopCart(Session session)
        {
            // Clearing stores a new empty table rather than removing rows from the old one.
            session.SetSession(SHOPCART_SESSION_KEY, GetNewShopCart());
        }

        /// <summary>
        /// 移除產品
        /// </summary>
        /// <param name="prodID"></param>
        public static DataTable RemoveProduct(Session session, string prodID)
        {
            // Only the first row with a matching product ID is removed, even if more rows share
            // the ID.
            DataTable shopCart = GetShopCart(session);

            for (int i = 0; i < shopCart.Rows.Count; i++)
            {
                if (shopCart.Rows[i]["PRODUCT_ID"].ToString() == prodID)
                {
                    shopCart.Rows.RemoveAt(i);
                    break;
                }
            }
            SetShopCart(session, shopCart);
            return shopCart;
        }

        /// <summary>
        /// 重新載入(session)
        /// </summary>
        /// <param name="session"></param>
        /// <param name="shopCart"></param>
        private static void SetShopCart(Session session, DataTable MinishopCart) { session.SetSession(SHOPCART_SESSION_KEY, MinishopCart); }

        // 得到購物車商品列表的table格式
        private static DataTable GetShopCart(Session session)
        {
            //從Session取得Shopping Cart
            DataTable MinishopCart = session.GetSession<DataTable>(SHOPCART_SESSION_KEY);
            // Uses the same fallback as GetMiniShopCart, then sorts rows by ADD_TIME, so callers
            // get rows in add-time order.
            if (MinishopCart == null) MinishopCart = GetNewShopCart();
            //依加入時間排序
            return Utility.SortDataTable(MinishopCart, "ADD_TIME", true);
        }

        //為了architecture而生
        private static DataTable GetNewShopCart()
        {
            // This is the stored schema. The display columns are not part of it and are added only
            // in GetMiniShopCart.
            return new DataTable { Columns = { { "PRODUCT_ID", typeof(string) }, 
                                   { "COUNT", typeof(int) }, 
                                   { "PROM_ID", typeof(string) },
                                   { "ADD_TIME", typeof(DateTime) } } };
        }

        /// <summary>
        /// 加入購物車
        /// </summary>
        /// <param name="session"></param>		
        /// <param name="prodID">Product ID</param>
        /// <returns>回傳購物車商品數</returns>
        private static int AddShopCart(Session session, string prodID, int count, ProdPromotion promo)
        {
            DataTable MinishopCart = GetShopCart(session);

            bool found = false;
            int cnt=0;
            for (int i = 0; i < MinishopCart.Rows.Count; i++)
            {
                // Rows are matched on product ID alone, so adding the same product under another
                // promotion adds to the existing row and keeps that row's PROM_ID.
                if (MinishopCart.Rows[i]["PRODUCT_ID"].ToString() == prodID)//有，則算總數量
                {
                    found = true;
                    cnt = (int)MinishopCart.Rows[i]["COUNT"];
                    cnt += count;
                    // A negative count lowers the total, and when the total reaches exactly zero
                    // the row is removed. Example: stored 2 with count -2 gives 0 and the row
                    // goes; stored 2 with count 3 stores 5.
                    if (cnt == 0)
                    {
                       MinishopCart.Rows.RemoveAt(i--);
                       break;
                    }
                    MinishopCart.Rows[i]["COUNT"] = cnt; //更新數量(單一購買上限-小購物車需要記全部購買數量) 
                    break;
                }
            }
            if (!found)
            {
                DataRow ndr = MinishopCart.NewRow();
                ndr["PRODUCT_ID"] = prodID;
                ndr["PROM_ID"] = promo.PromID;
                // cnt is set as well, so the return value is the new row's count.
                ndr["COUNT"] = cnt = count;
                ndr["ADD_TIME"] = DateTime.Now;
                //將加入的商品加入到購物車
                MinishopCart.Rows.Add(ndr);
            }

            //購物車重新存入Session
            SetShopCart(session, MinishopCart);
            // Returns the row's new total, or 0 when the row was removed.
            return cnt;

        }

        /// <summary>
        /// 刪除購物車商品
        /// </summary>
        /// <param name="session"></param>
        public static DataTable RemoveMiniProduct(Session session, string prodID)
        {
            // Works the same as RemoveProduct: reload the cart, drop the first row with this ID,
            // save it and return it.
            DataTable shopCart = GetShopCart(session);
        
            for (int i = 0; i < shopCart.Rows.Count ; i++)
            {
                if (shopCart.Rows[i]["PRODUCT_ID"].ToString() == prodID)
                {
                    shopCart.Rows.RemoveAt(i);
                    break;
                }
            }
            SetShopCart(session, shopCart);
            return shopCart;
        }
        
    }
}
