/*
 * Keeps the shopping cart as a DataTable in the session under one key. Each change reads the table
 * through GetShopCart or the session directly, edits the row whose ITEM_ID matches, and writes the
 * table back with SetShopCart. Single products use their product ID as both ITEM_ID and
 * ITEM_VALUE, so repeat adds merge into one row. Product groups get a generated ID ending in the
 * discount ID, with the product list turned into a string as ITEM_VALUE. Counts that fall below 1
 * remove the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDATIA.Common;
using System.Collections;
using RALDATIA.Model;

namespace RALDATIA.User
{
    public class ShopCartV2
    {
        static readonly string SHOPCART_SESSION_KEY = "SHOP_CART_V5";

        //ProductID
        public static int AddProductToCart(Session session, string productID, int count)
        {
            // An ID that fails the format check returns 0 and leaves the cart untouched.
            if (!Verify.IsProductID(productID))
            {
                return 0;
            }
            return AddShopCart(session, productID, productID, count, ShoppingCartType.Product, null);

        }

        /// <summary>
        /// 只对现有购物车内的商品数量增加
        /// </summary>
        /// <param name="session"></param>
        /// <param name="itemID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int AppendProductCount(Session session, string itemID, int count)
        {
            // Only adjusts an existing row and never adds one. If itemID is not found, the method
            // returns 0 but still writes the table back. When the sum drops below 1 the row is
            // removed and the sum itself is returned: a count of 2 plus -3 gives -1.
            DataTable dt = GetShopCart(session);
            int countInCart = 0;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["ITEM_ID"].ToString() == itemID)
                {
                    countInCart = (int)dt.Rows[i]["COUNT"];
                    countInCart += count;
                    if (countInCart < 1)
                    {
                        dt.Rows.RemoveAt(i--);
                    }
                    else
                    {
                        dt.Rows[i]["COUNT"] = countInCart;
                    }
                    break;
                }
            }
            SetShopCart(session, dt);
            return countInCart;
        }

        //ProductIDList
        public static int AddProdGroupToCart(Session session, ICollection<string> prodList, int count, string discountID)
        {
            // Clears the mini cart before the group is added.
            MiniShopCart.ClearMiniShopCart(session);
            // Unless the generated prefix repeats, each call makes a new ITEM_ID. Adding the same
            // group and discount twice gives two rows instead of a higher count.
            string itemID = Utility.GetRandomNum(6) + "_" + discountID;
            var itemValue = Utility.CovertListToString(prodList);
            return AddShopCart(session, itemID, itemValue, count, ShoppingCartType.ProductGroup, discountID);
        }

        public static int GetShopCartLimitd(Session session)
        {

            // Combines the LimitType of every product found in the cache with bitwise OR. For
            // example, 1 and 2 give 3. Rows not found are skipped, and an empty cart gives 0.
            int LimitType = 0;
            DataTable dt = GetShopCart(session);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string productID = (string)dt.Rows[i]["ITEM_VALUE"];
                ProductInfo p = Business.Product.GetProductFromCache(productID, true);
                if (p == null) continue;
                LimitType |= p.LimitType;
            }
            return LimitType;
        }

        /// <summary>
        /// Add new item (merchandise, specific-discount prodGroup) to shopping cart
        /// </summary>
        /// <param name="session">should not be null</param>
        /// <param name="itemID">productID or proidGroupID</param>
        /// <param name="cartType">ShoppingCartType.Product or ShoppingCartType.ProductGroup</param>
        /// <returns>new count of there item</returns>
        private static int AddShopCart(Session session, string itemID, string itemValue, int count, ShoppingCartType cartType, string discountID)
        {
            // The count may be negative to take items off. The item's new count is returned; a new
            // row returns the count added.
            DataTable dt = GetShopCart(session);
            // Only the first row with a matching ITEM_ID is changed. Because the table has no
            // primary key, this loop is the only thing that keeps product rows unique.
            bool itemExisted = false;
            int newCount = 0;

            //查找已有购物车表里是否有该购物车项
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["ITEM_ID"].ToString() == itemID)
                {
                    itemExisted = true;
                    newCount = (int)dt.Rows[i]["COUNT"];
                    newCount += count;
                    if (newCount < 1)//新的数量小于1，移除此项
                    {
                        dt.Rows.RemoveAt(i--);
                    }
                    else
                    {
                        dt.Rows[i]["COUNT"] = newCount;
                    }
                    break;
                }
            }

            //新加商品
            if (!itemExisted && count > 0)
            {
                DataRow newRow = dt.NewRow();
                newRow["ITEM_ID"] = itemID;
                newRow["ITEM_VALUE"] = itemValue;
                newRow["CART_ITEM_TYPE"] = cartType;
                newRow["DISCOUNT_ID"] = discountID;
                // Also sets newCount, so a new row returns the count just added.
                newRow["COUNT"] = newCount = count;
                // Set only when the row is created. Later count changes keep the first add time.
                newRow["ADD_TIME"] = DateTime.Now;
                dt.Rows.Add(newRow);
            }

            // Written back even when nothing changed, which stores a new empty cart if none
            // existed.
            SetShopCart(session, dt);
            return newCount;
        }

        //从购物车中删除一个项目
        public static void DeleteShopCartItem(Session session, string itemID)
        {
            // Reads the session directly instead of through GetShopCart, so with no cart stored it
            // returns without creating one. The whole row is removed whatever its count.
            DataTable dt = session.GetSession<DataTable>(SHOPCART_SESSION_KEY);
            if (dt == null) return;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["ITEM_ID"].ToString() == itemID)
                {
                    dt.Rows.RemoveAt(i);
                    break;
                }
            }
            SetShopCart(session, dt);
        }

        //设置Session
        private static void SetShopCart(Session session, DataTable shopCart)
        {
            session.SetSession(SHOPCART_SESSION_KEY, shopCart);
        }

        //获取购物车
        public static DataTable GetShopCart(Session session)
        {
            // A missing cart, for example after the session expires, gives a fresh empty table.
            // That table is not stored until a later SetShopCart call.
            DataTable dt = session.GetSession<DataTable>(SHOPCART_SESSION_KEY);
            if (dt == null)
                dt = GetNewShopCart();//若session过期则信息丢失

            return dt;
        }

        //新建购物车历史记录表
        private static DataTable GetNewShopCart()
        {
            // Builds the cart schema: six typed columns and no primary key. The column names used
            // throughout this class must match these.
            return new DataTable()
            {
                Columns = { 
                    { "ITEM_VALUE", typeof(string) },
                    { "ITEM_ID", typeof(string) },//主键值
                    { "COUNT", typeof(int)},//购物项数量
                    { "CART_ITEM_TYPE", typeof(int) },//购物车的项的类型枚举
                    { "DISCOUNT_ID", typeof(string) },
                    { "ADD_TIME", typeof(DateTime) }
                }
            };
        }

        //清空购物车
        public static void ClearUserShopCart(Session session)
        {
            // Replaces the cart with an empty table instead of removing the session key, so later
            // reads find an empty cart.
            session.SetSession(SHOPCART_SESSION_KEY, GetNewShopCart());
        }

    }
}
