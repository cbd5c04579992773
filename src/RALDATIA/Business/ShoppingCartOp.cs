using System.Data;
using RALDATIA.User;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    /// <summary>
    /// 购物车操作
    /// </summary>
    public class ShoppingCartOp
    {
        /// <summary>
        /// 购物车对象,取得购物车实例
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static ShoppingCart GetShoppingCart(Session session)
        {
            // Each call makes a new ShoppingCart over the given session and does not cache it.
            return new ShoppingCart(session);
        }
        /// <summary>
        /// 生成新购物车
        /// </summary>
        /// <returns></returns>
        private static DataTable GetNewShopCart()
        {
            // This is the empty cart layout. Code that reads the cart expects these column names
            // and types.
            DataTable result = new DataTable();
            result.Columns.Add("ITEM_VALUE", typeof (string)); //商品唯一标示符
            result.Columns.Add("ITEM_ID", typeof (string)); //商品ID故弹于购物车类型( 产品ID 或 产品包ID)
            result.Columns.Add("COUNT", typeof(int)); //购买数量
            result.Columns.Add("CART_ITEM_TYPE", typeof(int)); //购物车类型( 0-产品 1-产品包 )
            result.Columns.Add("DISCOUNT_ID", typeof (string)); //促销标识关于购物车项的促销标识
            result.Columns.Add("ADD_TIME", typeof (System.DateTime));  //创建购物项时间
            result.Columns.Add("UPDATE_TIME", typeof (System.DateTime)); //最后维护时间
            return result;
        }
        

        /// <summary>
        /// The key is also the version of the stored cart: the one ShopCartV2 writes the current
        /// cart under. Changing it leaves carts saved under the old key unread.
        /// </summary>
        private static readonly string SHOPCART_SESSION_KEY = "SHOP_CART_V5";
        /// <summary>
        /// 购物车实体赋值
        /// </summary>
        /// <param name="session"></param>
        /// <param name="shopCart"></param>
        private static void SetShopCart(Session session,DataTable shopCart)
        {           
            session.SetSession(SHOPCART_SESSION_KEY, shopCart);
        }
        /// <summary>
        /// 获取购物车中商品
        /// </summary>
        /// <returns></returns>
        public static DataTable GetShopCart(Session session)
        {
            DataTable result = session.GetSession<DataTable>(SHOPCART_SESSION_KEY);

            // A missing cart gives a new empty table, but it is not saved back. Callers must call
            // SetShopCart to keep any changes.
            if (result == null)
                result = GetNewShopCart();
            return result;
        }
    }
}
