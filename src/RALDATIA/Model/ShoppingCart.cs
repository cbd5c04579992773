/*
 * In-memory cart for one user Session, rebuilt at construction from a DataTable kept in that
 * session under "SHOP_CART_V5". Items live in CartItemList. The three public add methods all lead
 * to AddItemToCart, which merges entries that share an item ID, type and discount. GetShopCart
 * returns the session table, or an empty one with the expected columns when none is stored.
 */
using System.Collections.Generic;
using System.Data;
using RALDATIA.Common;
using RALDATIA.User;

namespace RALDATIA.Model
{
    /// <summary>
    /// Represents the user shopping cart
    /// </summary>
    public class ShoppingCart
    {
        private List<CartItem> _cartItemList;
        /// <summary>
        /// Changing this key means carts already stored under the old key are no longer found.
        /// </summary>
        private const string SHOPCART_SESSION_KEY = "SHOP_CART_V5";
        private RALDATIA.User.Session _session;

        public Session Session
        {
            get { return _session; }
            protected set { _session = value; }
        }

        public ShoppingCart(Session session)
        {
            // Must be assigned before InitShoppingCart, because GetShopCart reads through Session.
            this.Session = session;
            InitShoppingCart();
        }


        protected void InitShoppingCart()
        {
            //正常购物
            DataTable dt = GetShopCart();
            // First pass: rows with a null DISCOUNT_ID are re-added as plain products with their
            // stored counts.
            foreach (DataRow dr in from item in dt.AsEnumerable()
                                   where item.IsNull("DISCOUNT_ID")
                                   select item)
            {
                string itemID = (string)dr["ITEM_ID"];
                int count = (int)dr["COUNT"];
                AddProductToCart(itemID, count);
            }

            //促销类产品
            foreach (DataRow dr in from item in dt.AsEnumerable()
                                   where item.Field<int>("CART_ITEM_TYPE") == 3
                                   select item)
            {
                string itemID = (string)dr["ITEM_ID"];
                int count = (int)dr["COUNT"];
                AddProductToCart(itemID, count);
            }
        }



        /// <summary>
        /// Gets or sets the shopping cart items
        /// </summary>
        public List<CartItem> CartItemList
        {
            // Created on first access, so the getter never returns null unless null is assigned
            // through the setter.
            get { return _cartItemList ?? (_cartItemList = new List<CartItem>()); }
            set { _cartItemList = value; }
        }

        #region 购物车操作
        public bool AddProductToCart(string productID, int count)
        {
            return AddItemToCart(productID, productID, count, (int)ShoppingCartType.Product, null);
        }
        public bool AddGiftToCart(string productID, int count, int discountID)
        {
            return AddItemToCart(productID, productID, count, 3, discountID);
        }

        public bool AddGroupToCart(string productIDs, int count, int discountID)
        {
            // A group entry is keyed by the discount ID as a string, while ItemValue carries the
            // productIDs string.
            return AddItemToCart(discountID.ToString(), productIDs, count, (int)ShoppingCartType.ProductGroup, discountID);
        }

        //同一项目(ID、类型、促销都相同)累加数量，否则新增一项
        private bool AddItemToCart(string itemID, string itemValue, int count, int cartTypeID, int? discountID)
        {
            // All three keys must match. DiscountID is int?, so null matches only null; product
            // "A" with discount 7 and without a discount stay separate entries.
            CartItem item = CartItemList.Find(i => i.ItemID == itemID && i.CartTypeID == cartTypeID && i.DiscountID == discountID);
            if (item == null)
            {
                item = new CartItem { ItemID = itemID, ItemValue = itemValue, CartTypeID = cartTypeID, DiscountID = discountID, CreateTime = System.DateTime.Now };
                CartItemList.Add(item);
            }
            // New entries start from CartItem's initial Count and are then incremented. Adding "A"
            // twice with counts 2 and 3 gives one entry with 2 + 3 = 5 added. The count is not
            // validated, and the method returns true in every case.
            item.Count += count;
            item.UpdateTime = System.DateTime.Now;
            return true;
        }
        #endregion

        #region 内部功能实现
        //重建模型
        private DataTable GetNewShopCart()
        {
            // Column names match the ones InitShoppingCart reads; DISCOUNT_ID is typed string
            // here.
            DataTable newCart = new DataTable();
            newCart.Columns.Add("ITEM_VALUE", typeof(string));
            newCart.Columns.Add("ITEM_ID", typeof(string));
            newCart.Columns.Add("COUNT", typeof(int));
            newCart.Columns.Add("CART_ITEM_TYPE", typeof(int));
            newCart.Columns.Add("DISCOUNT_ID", typeof(string));
            newCart.Columns.Add("ADD_TIME", typeof(System.DateTime));
            newCart.Columns.Add("UPDATE_TIME", typeof(System.DateTime));
            return newCart;
        }

        private void SetShopCart(DataTable shopCart)
        {
            // Replaces the whole table stored under the cart key.
            Session.SetSession(SHOPCART_SESSION_KEY, shopCart);
        }

        public DataTable GetShopCart()
        {
            DataTable newCart = Session.GetSession<DataTable>(SHOPCART_SESSION_KEY);
            // A fresh empty table is returned but not stored in the session.
            if (newCart == null) newCart = GetNewShopCart();
            return newCart;
        }
        #endregion
    }
}
