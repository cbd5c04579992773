/*
 * Keeps an in-memory table of group products, filled only by the static constructor from
 * UniformProduct.GetAllGroupProduct and keyed by "GP:" plus the product ID, and checks and builds
 * a shopper's chosen items for a group. The CheckGroupProduct overloads chain from a
 * comma-separated string to a list to the product itself, and require exactly MaxNumberOfGroup IDs
 * that HasOneProduct accepts. A shopper's picks live in the session under the same "GP:" key as a
 * fixed-length string array with empty slots. AddGroupToCache fills the first empty slot,
 * DeleteProdFromGroup blanks one slot, and ClearGroupCache drops the entry. The two-argument
 * GetGroupProduct builds a display variant whose stock is the lowest item stock and whose price is
 * the sum of the item prices.
 */
using System;
using System.Data.SqlClient;
using RALDATIA.Model;
using RALDATIA.Common;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDATIA.User;

namespace RALDATIA.Business
{
    /// <summary>
    /// 组合商品操作类
    /// </summary>
    public class GroupProductOp
    {
        /// <summary>
        /// 存放所有组合商品的列表
        /// </summary>
        private static IDictionary<string, ProductVariant> _productList;

        static GroupProductOp()
        {
            // Runs once, before the class is first used. Dictionary.Add throws on a repeated key,
            // so two group products with the same ProductID make the type initializer fail and the
            // class unusable.
            _productList = new Dictionary<string, ProductVariant>();
            var list = UniformProduct.GetAllGroupProduct();
            // A null list leaves the table empty, so every lookup returns null and every check
            // returns false.
            if (list != null)
            {
                foreach (var item in list)
                {
                    _productList.Add("GP:" + item.ProductID, item);
                }
            }
        }

        /// <summary>
        /// 获取指定的组合商品
        /// </summary>
        public static ProductVariant GetGroupProduct(string groupProductID)
        {
            var productId = "GP:" + groupProductID;
            // An unknown ID gives null rather than an exception, and every caller below tests for
            // that null.
            if (!_productList.ContainsKey(productId))
            {
                return null;
            }
            return _productList[productId];
        }

        /// <summary>
        /// 获得包括组合信息的product
        /// </summary>
        public static ProductVariant GetGroupProduct(string groupProductID, string productIDs)
        {
            ProductVariant product = GetGroupProduct(groupProductID);
            if (product == null)
                return null;

            // Returns null when the group is unknown, when productIDs is null, or when the items
            // do not match the group.
            if (productIDs == null)
                return null;

            var list = new List<string>();
            // RemoveEmptyEntries drops blank pieces, so "101,,102" becomes ["101","102"]. Spaces
            // are kept, so " 102" stays distinct from "102".
            list = productIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (!CheckGroupProduct(product, list))
            {
                return null;
            }

            // Starting at int.MaxValue lets the first item's stock replace it, which leaves the
            // minimum at the end. For example, stocks 5, 3 and 8 give 3.
            int stock = int.MaxValue;
            decimal productPrice = 0;
            foreach (var item in list)
            {
                var pro = Product.GetProductFromCache(item, true);

                // An item missing from the cache sets stock to 0 and adds nothing to the price,
                // but the loop goes on. Later items can only lower the stock further.
                if (pro == null)
                {
                    stock = 0;
                    continue;
                }
                if (pro.Stock < stock)
                {
                    stock = pro.Stock;
                }

                var prices = Promotion.GetPromotionPrice(pro);
                // Adds the second element of the array from Promotion.GetPromotionPrice. Price
                // becomes the sum of the item prices and SpecialPrice the group's own price: items
                // at 30 and 20 give Price 50.
                productPrice += (decimal)prices[1];
            }

            return new ProductVariant
            {
                ProductName = product.ProductName,
                Stock = stock,
                Price = productPrice,
                SpecialPrice = product.Price,
                ProductUrl = "/market/group.aspx?gid=" + groupProductID
            };
        }

        /// <summary>
        /// 检查产品组合是否匹配。
        /// </summary>
        /// <param name="groupProductID"></param>
        /// <param name="productList">string</param>
        /// <returns></returns>
        public static bool CheckGroupProduct(string groupProductID, string productList)
        {
            var list = new List<string>();
            // productList must not be null, because Split is called on it directly.
            list = productList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            return CheckGroupProduct(groupProductID, list);
        }

        /// <summary>
        /// 检查产品组合是否匹配
        /// </summary>
        /// <param name="groupProductID"></param>
        /// <param name="productList">ICollection</param>
        /// <returns></returns>
        public static bool CheckGroupProduct(string groupProductID, ICollection<string> productList)
        {
            ProductVariant product = GetGroupProduct(groupProductID);
            if (product == null)
                return false;

            return CheckGroupProduct(product, productList);
        }

        /// <summary>
        /// 检查产品组合是否匹配
        /// </summary>
        /// <param name="product">ProductInfo</param>
        /// <param name="productList">ICollection</param>
        /// <returns></returns>
        public static bool CheckGroupProduct(ProductVariant product, ICollection<string> productList)
        {
            // The count must equal MaxNumberOfGroup exactly: with 3 slots, two IDs fail.
            // MaxNumberOfGroup.Value throws when the nullable has no value. Repeats are not
            // rejected, so "101,101,101" passes if 101 is allowed.
            if ((product == null) || (productList.Count != product.MaxNumberOfGroup.Value))
                return false;

            foreach (string p in productList)
            {
                if (!HasOneProduct(product, p))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty RequiredProductVariantIds accepts any ID. A string of only commas splits
        /// to nothing and rejects every ID. Matching is an exact, case-sensitive string compare
        /// with no trimming, so "101, 102" does not accept "102".
        /// </summary>
        protected static bool HasOneProduct(ProductVariant product, string productID)
        {
            if (String.IsNullOrEmpty(product.RequiredProductVariantIds))
            {
                return true;
            }

            var list = new List<string>();
            list = product.RequiredProductVariantIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            if (list.Count == 0)
                return false;

            bool bHasProduct = false;
            foreach (var p in list)
            {
                if (p == productID)
                {
                    bHasProduct = true;
                    break;
                }
            }

            if (bHasProduct)
                return true;

            return false;
        }

        /// <summary>
        /// 向cache中添加一个商品
        /// </summary>
        public static bool AddGroupToCache(Session session, string groupProductID, string productID)
        {
            // The checks run in this order: the group exists, the current local time lies within
            // StartTime and EndTime, Verify.IsProductID accepts the ID, and the group allows it.
            // Only then is the session touched.
            if (groupProductID == null)
                return false;

            ProductVariant product = GetGroupProduct(groupProductID);
            if (product == null)
            {
                return false;
            }

            DateTime dtNow = DateTime.Now;
            if ((product.StartTime != null) && (product.StartTime > dtNow))
                return false;

            if ((product.EndTime != null) && (product.EndTime < dtNow))
                return false;

            if (!Verify.IsProductID(productID))
            {
                return false;
            }

            if (!HasOneProduct(product, productID))
            {
                return false;
            }

            // On first use the array is new, with MaxNumberOfGroup empty slots. With 3 slots
            // holding [101, null, null], adding 102 gives [101, 102, null]. If every slot is
            // filled, nothing changes, yet the array is still saved and true returned.
            string[] productList = GetGroupProductFromCache(session, product, groupProductID);
            for (int i = 0; i < productList.Length; ++i)
            {
                if (string.IsNullOrEmpty(productList[i]))
                {
                    productList[i] = productID;
                    break;
                }
            }

            return SetProductGroupToCache(session, groupProductID, productList);
        }

        /// <summary>
        /// 将数据保存到cache中。
        /// </summary>
        protected static bool SetProductGroupToCache(Session session, string groupID, string[] productList)
        {
            var idName = "GP:" + groupID;
            // Passes a ten-hour TimeSpan to SetSession and always returns true.
            session.SetSession(idName, productList, new TimeSpan(10, 0, 0));
            return true;
        }

        /// <summary>
        /// Returns the stored array, or a new one sized MaxNumberOfGroup. The new array is not
        /// stored until SetProductGroupToCache is called.
        /// </summary>
        protected static string[] GetGroupProductFromCache(Session session, ProductVariant product, string groupID)
        {
            var idName = "GP:" + groupID;
            string[] productList = session.GetSession<string[]>(idName);
            if (productList == null)
            {
                productList = new string[product.MaxNumberOfGroup.Value];
            }
            return productList;
        }

        /// <summary>
        /// 从cache中获取一个组合的商品列表
        /// </summary>
        public static string[] GetGroupProductFromCache(Session session, string groupID)
        {
            // Returns null for an unknown group instead of an empty array.
            ProductVariant product = GetGroupProduct(groupID);
            if (product == null)
                return null;

            return GetGroupProductFromCache(session, product, groupID);
        }

        /// <summary>
        /// 删除某组合中的商品
        /// </summary>
        public static string[] DeleteProdFromGroup(Session session, string groupID, int index)
        {
            // The group is not looked up, so only the session entry matters. An index out of range
            // leaves the array as it was but still saves it again. Deleting index 0 from [101,
            // 102, 103] gives [null, 102, 103], and the next AddGroupToCache fills index 0.
            if (groupID == null)
            {
                return null;
            }

            var idName = "GP:" + groupID;

            var productList = session.GetSession<string[]>(idName);
            if (productList == null)
                return null;

            if ((productList != null) && (index >= 0) && (index < productList.Length))
            {
                productList[index] = null;
            }
            SetProductGroupToCache(session, groupID, productList);
            return productList;
        }

        /// <summary>
        /// 清除组合缓存
        /// </summary>
        public static void ClearGroupCache(Session session, string groupID)
        {
            // A null group ID is ignored, and the removal uses the same "GP:" key as the setters.
            if (groupID == null)
            {
                return;
            }
            var idName = "GP:" + groupID;
            session.RemoveSession(idName);
        }
    }

}
