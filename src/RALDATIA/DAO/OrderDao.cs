/*
 * Writes and reads shop orders in WEB_ORDER, WEB_ORDER_DETAIL, WEB_ORDER_LOG and the v_order view
 * through SqlHelper. The "taobao" and "jingdong" imports find the local user by name and map their
 * own models onto the shared order columns. AddOrder first secures an unused order ID, merges the
 * cart rows, writes one detail row per merged entry and then writes the order row itself. The
 * string-ID lookups return null when Verify.IsNumber rejects the ID, and the status and pay-type
 * updates only change orders whose STATUS is -1, 0 or 1. Each write reports success as at least
 * one affected row.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using RALDATIA.Model;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.DAO;

namespace RALDATIA.Dao
{
    /// <summary>
    /// Every member is static; the empty constructor holds no state.
    /// </summary>
    public class OrderDao
    {
        public OrderDao()
        {
        }
        public static bool AddTaoBaoOrder(RALDATIA.Model.Trade order)
        {
            // The buyer nickname must match a local user name; a null table ends the call with
            // false before anything is written, and otherwise the UserID of the first row is used.
            DataTable userIDTable = RALDATIA.DAO.UserDao.GetUserIDByUserName(order.buyer_nick);
            if (userIDTable == null)
                return false;
            int userID = (int) userIDTable.Rows[0]["UserID"];

            // Province, city and area are fixed at "-1"; SUM_PAY takes sumPay and SUM_PAIED takes
            // payment.
            SqlParameter[] parameters = {
                        new SqlParameter("ORDER_ID",order.tid ),    //订单号

                        new SqlParameter("USER_ID",userID ), //用户登录账号码  
                        new SqlParameter("USER_NAME",order.buyer_nick ), //联系人姓名
                        new SqlParameter("CONSIGNEE",order.receiver_name),  //收货人姓名
                        new SqlParameter("TELPHONE",order.receiver_phone ),     //联系电话
                        new SqlParameter("MOBILE",order.receiver_mobile),  //手机号码
                        new SqlParameter("PROVINCE","-1" ),   //省份
                        new SqlParameter("CITY","-1" ),     //城市
                        new SqlParameter("AREA","-1" ),       //区
                        new SqlParameter("ADDRESS", order.receiver_address),//联系地址
                        new SqlParameter("SUM_MONEY", order.total_fee),    // decimal(20, 2)  --商品金额
                        new SqlParameter("FREIGHT", order.post_fee),  // decimal(20, 2) --运费
                        new SqlParameter("SUM_PAY",  order.sumPay),    //decimal(20, 2)  --应付款金额
                        new SqlParameter("SUM_PAIED", order.payment),//decimal(20, 2)  --已付款金额
                        new SqlParameter("SOURCE", "taobao"), //订单来源
                        new SqlParameter("SOURT_IP", ""),  //访问IP
                        new SqlParameter("PAY_TYPE_ID", "02") ,  //支付方式ID 02 在线付款
                        new SqlParameter("PAY_TYPE", "在线支付"),  //支付方式名称
                        new SqlParameter("PAY_TYPE_SUB_ID", "06"),  //支付子方式 06 淘宝支付
                        new SqlParameter("DELIVER_TIME", ""),//送货时间
		       
                        new SqlParameter("STATUS", "0"),  //订单状态
                        new SqlParameter("CREATE_TIME", order.pay_time),  //创建时间

                        new SqlParameter("ORDER_TYPE", "9"),    //订单类型

                        new SqlParameter("DISCOUNT_SUM", order.discountSum),//折扣实际支付高出的金额

                        new SqlParameter("ORDER_NOTE",order.buyer_memo),    // '订单备注'
                     };
            // True when the insert reports at least one affected row.
            return SqlHelper.ExecuteInsertNoIdentity("web_order", parameters) > 0;
        }

        public static bool AddJDOrder(RALDATIA.Model.ParentOrder order, string sub_Id, string ordertype)
        {
            // fullname serves at once as the user lookup key, the contact name and the consignee.
            DataTable userIDTable = RALDATIA.DAO.UserDao.GetUserIDByUserName(order.fullname);
            if (userIDTable == null)
                return false;
            int userID = (int)userIDTable.Rows[0]["UserID"];

            // SUM_PAIED repeats sumPay, ORDER_NOTE joins order_remark and invoice_info with no
            // separator, and the pay sub-type and order type come from the caller.
            SqlParameter[] parameters = {
                        new SqlParameter("ORDER_ID",order.order_id ),    //订单号

                        new SqlParameter("USER_ID",userID ), //用户登录账号码  
                        new SqlParameter("USER_NAME",order.fullname ), //联系人姓名
                        new SqlParameter("CONSIGNEE",order.fullname),  //收货人姓名
                        new SqlParameter("TELPHONE",order.telephone ),     //联系电话
                        new SqlParameter("MOBILE",order.mobile),  //手机号码
                        new SqlParameter("PROVINCE","-1" ),   //省份
                        new SqlParameter("CITY","-1" ),     //城市
                        new SqlParameter("AREA","-1" ),       //区
                        new SqlParameter("ADDRESS", order.full_address),//联系地址
                        new SqlParameter("SUM_MONEY", order.order_total_price),    // decimal(20, 2)  --商品金额
                        new SqlParameter("FREIGHT", order.freight_price),  // decimal(20, 2) --运费
                        new SqlParameter("SUM_PAY",  order.sumPay),    //decimal(20, 2)  --应付款金额
                        new SqlParameter("SUM_PAIED", order.sumPay),//decimal(20, 2)  --已付款金额
                        new SqlParameter("SOURCE", "jingdong"), //订单来源
                        new SqlParameter("SOURT_IP", ""),  //访问IP
                        new SqlParameter("PAY_TYPE_ID", "02") ,  //支付方式ID 02 在线付款
                        new SqlParameter("PAY_TYPE", "在线支付"),  //支付方式名称
                        new SqlParameter("PAY_TYPE_SUB_ID", sub_Id),  //支付子方式
                        new SqlParameter("DELIVER_TIME", order.delivery_type),//送货时间
		       
                        new SqlParameter("STATUS", "0"),  //订单状态
                        new SqlParameter("CREATE_TIME", order.order_start_time),  //创建时间

                        new SqlParameter("ORDER_TYPE", ordertype),    //订单类型

                        new SqlParameter("DISCOUNT_SUM", order.seller_discount),//折扣实际支付高出的金额

                        new SqlParameter("ORDER_NOTE",order.order_remark + order.invoice_info),    // '订单备注'
                     };
            return SqlHelper.ExecuteInsertNoIdentity("web_order", parameters) > 0;
        }
        public static bool CheckOrderID(string orderID)
        {
            // A null ID is sent as an empty string; the result is true when one or more WEB_ORDER
            // rows carry the ID.
            string sql = "select Count(*) from WEB_ORDER where ORDER_ID=@ORDER_ID";
            SqlParameter[] parameters = { new SqlParameter("ORDER_ID", orderID ?? string.Empty) };
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parameters) > 0 ? true : false;
        }

        public static bool CheckDetailOrderID(string orderID)
        {
            // Same count test as CheckOrderID, run against WEB_ORDER_DETAIL.
            string sql = "select Count(*) from WEB_ORDER_DETAIL where ORDER_ID=@ORDER_ID";
            SqlParameter[] parameters = { new SqlParameter("ORDER_ID", orderID ?? string.Empty) };
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parameters) > 0 ? true : false;
        }
        //产品订单生成
        public static bool AddOrder(OrderInfo order)
        {
            // Keys are product IDs, or promotion IDs for repeated products that carry a promotion;
            // each value is an ArrayList of name, vPrice, price, count, promotion ID and product
            // ID in that order, which the write loop below reads by index.
            Hashtable htable = new Hashtable();//放置产品名称及数量的哈希表

            //判定订单号是否已存在，保持唯一
            int testCount = 0;
            // Each clash calls CreateNewOrderID and checks again; the eleventh regeneration
            // returns false without a check, so at most ten fresh IDs are tested, and nothing has
            // been written at that point.
            while (CheckOrderID(order.OrderID))
            {
                order.CreateNewOrderID();
                testCount++;
                if (testCount > 10)
                {
                    return false; //10次以上仍重复，退出
                }
            }

            #region 插入商品列表

            //分析列表，产品组合或赠品
            for (int i = 0; i < order.ProductTable.Rows.Count; i++)
            {
                string prodID = order.ProductTable.Rows[i]["ITEM_VALUE"].ToString();
                string prodName = order.ProductTable.Rows[i]["PRODUCT_NAME"].ToString(); ;
                // vPrice is set to 0 here and stored as is, so VPRICE is written as 0 for every
                // detail row; the casts below need PRICE to hold a decimal and COUNT an int.
                decimal vPrice = 0;
                decimal price = (decimal)order.ProductTable.Rows[i]["PRICE"];
                int cout = (int)order.ProductTable.Rows[i]["COUNT"];
                string promID = order.ProductTable.Rows[i]["DISCOUNT_ID"].ToString(); ;
                ArrayList getValue = new ArrayList();
                // Example: rows A×2 and A×3 without promotion merge into one entry for A with
                // count 5; if the second A row carries promotion 88 instead, it is stored as its
                // own entry under key "88". A first occurrence is always keyed by its product ID,
                // with or without a promotion.
                if (htable.Contains(prodID))
                {
                    if (promID != "" && promID != "0")
                    {
                        getValue.Add(prodName);
                        getValue.Add(vPrice);
                        getValue.Add(price);
                        getValue.Add(cout);
                        getValue.Add(promID);
                        getValue.Add(prodID);
                        htable.Add(promID, getValue);

                    }
                    else
                    {
                        // The stored ArrayList is changed in place, and the assignment writes the
                        // same reference back.
                        getValue = (ArrayList)htable[prodID];
                        getValue[3] = (int)getValue[3] + cout;//数量增加
                        htable[prodID] = getValue;
                    }

                }
                else
                {
                    getValue.Add(prodName);
                    getValue.Add(vPrice);
                    getValue.Add(price);
                    getValue.Add(cout);
                    getValue.Add(promID);
                    getValue.Add(prodID);
                    htable.Add(prodID, getValue);

                }
            }
            if (htable != null)
            {
                // Each merged entry becomes one WEB_ORDER_DETAIL row, written before the WEB_ORDER
                // row; Hashtable defines no order for these inserts.
                foreach (object key in htable.Keys)
                {
                    ArrayList getValue = (ArrayList)htable[key];
                    string prodName = getValue[0].ToString();
                    decimal vPrice = (decimal)getValue[1];
                    decimal price = (decimal)getValue[2];
                    int cout = (int)getValue[3];
                    // An empty DISCOUNT_ID, as for a product without promotion, is written as 0.
                    int promID = getValue[4].ToString() == "" ? 0 : Convert.ToInt32(getValue[4].ToString());
                    string prodID = getValue[5].ToString();
                    AddOrderDetail(order.OrderID, prodID, prodName, vPrice, price, cout, promID);
                }

            }
            #endregion

            // Every column comes from the OrderInfo, including coupon ID and coupon value, and no
            // PAY_TYPE_SUB_ID is sent.
            SqlParameter[] parameters = {
                        new SqlParameter("ORDER_ID",order.OrderID ),    //订单号

                        new SqlParameter("USER_ID",order.UserID ), //用户登录账号码  
                        new SqlParameter("USER_NAME",order.UserName ), //联系人姓名
                        new SqlParameter("CONSIGNEE",order.Consignee),  //收货人姓名
                        new SqlParameter("TELPHONE",order.Telphone ),     //联系电话
                        new SqlParameter("MOBILE",order.Mobile),  //手机号码
                        new SqlParameter("PROVINCE",order.Province ),   //省份
                        new SqlParameter("CITY",order.City ),     //城市
                        new SqlParameter("AREA",order.Area ),       //区
                        new SqlParameter("ADDRESS", order.Address),//联系地址
                        new SqlParameter("SUM_MONEY", order.SumMoney),    // decimal(20, 2)  --商品金额
                        new SqlParameter("FREIGHT", order.Freight),  // decimal(20, 2) --运费
                        new SqlParameter("SUM_PAY",  order.SumPay),    //decimal(20, 2)  --应付款金额
                        new SqlParameter("SUM_PAIED", order.SumPaied ),//decimal(20, 2)  --已付款金额
                        new SqlParameter("SOURCE", order.Source), //订单来源
                        new SqlParameter("SOURT_IP", order.IP),  //访问IP
                        new SqlParameter("PAY_TYPE_ID",order.PayTypeID ) ,  //支付方式ID
                        new SqlParameter("PAY_TYPE", order.PayTypeName),  //支付方式名称
                        new SqlParameter("DELIVER_TIME",order.DeliverTime),//送货时间
		       
                        new SqlParameter("STATUS",order.Status),  //订单状态
                        new SqlParameter("CREATE_TIME", order.CreateTime),  //创建时间

                        new SqlParameter("ORDER_TYPE", order.OrderType),    //订单类型
                        new SqlParameter("COUPON_ID", order.Coupon),    //优惠券ID

                        new SqlParameter("DISCOUNT_SUM", order.DiscountSum),//折扣实际支付高出的金额
		        new SqlParameter("COUPON_VALUE", order.CouponValue), //优惠券价值

                        new SqlParameter("ORDER_NOTE",order.Note),    // '订单备注'
                     };
            return SqlHelper.ExecuteInsertNoIdentity("WEB_ORDER", parameters) > 0;
        }

        public static bool AddOrderDetail(string orderID, string prodID, string prodName, decimal vPrice, decimal price, int cout, int promID)
        {
            // Writes a single detail row; PROMOTION_ID gets the int that AddOrder derived.
            SqlParameter[] parameters = {
                        new SqlParameter("ORDER_ID",orderID ),    //订单号
                        new SqlParameter("PRODUCT_ID", prodID),			//产品id
                        new SqlParameter("PRODUCT_NAME", prodName),		//产品名称
                        new SqlParameter("VPRICE", vPrice),				//推荐价
                        new SqlParameter("PRICE", price),					//市场价	
                        new SqlParameter("COUNT", cout),				//单数量
                        new SqlParameter("PROMOTION_ID", promID),			//促销ID
                     };
            return SqlHelper.ExecuteInsertNoIdentity("WEB_ORDER_DETAIL", parameters) > 0;
        }

        /// <summary>
        /// 从地址薄中获取用户的地址
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static DataTable GetAddress(int userID)
        {
            // userID is an int, so only its digits reach the SQL text.
            string sqlGetAddress = "select CONSIGNEE,ADDRESS,TELPHONE,MOBILE from WEB_ADDRESS where USER_ID=" + userID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sqlGetAddress);
        }

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static DataTable GetOrderInfo(string orderID)
        {
            // Returns null without querying when Verify.IsNumber rejects the ID, so callers have
            // to handle null as well as an empty table.
            if (!Verify.IsNumber(orderID))
            {
                return null;
            }
            string sql = " select ORDER_ID,USER_ID,SUM_MONEY,SUM_PAY ,SUM_PAIED,PAY_TYPE_ID,PAY_TYPE,STATUS,CONSIGNEE,USER_NAME,ADDRESS,TELPHONE,MOBILE,FREIGHT,COUPON_ID,GIFT_CARD_ID FROM WEB_ORDER WHERE ORDER_ID='" + orderID + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        public static DataTable GetOrderInfo(string orderID, int orderType)
        {
            if (!Verify.IsNumber(orderID))
            {
                return null;
            }
            // Matches only when both the order type and the ID fit, so an order of another type
            // reads as not found.
            string sql = " select ORDER_ID,USER_ID,SUM_MONEY,SUM_PAY ,SUM_PAIED,PAY_TYPE_ID,PAY_TYPE,STATUS,CONSIGNEE,USER_NAME,ADDRESS,TELPHONE,MOBILE,FREIGHT,COUPON_ID,GIFT_CARD_ID FROM WEB_ORDER WHERE   ORDER_TYPE=" + orderType + " and ORDER_ID='" + orderID + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        public static DataTable GetOrderInfo(int userID,int orderType)
        {
            // Returns every order of the given type for one user, not a single order.
            string sql = " select ORDER_ID,USER_ID,SUM_MONEY,SUM_PAY ,SUM_PAIED,PAY_TYPE_ID,PAY_TYPE,STATUS,CONSIGNEE,USER_NAME,ADDRESS,TELPHONE,MOBILE,FREIGHT,COUPON_ID,GIFT_CARD_ID FROM WEB_ORDER WHERE   ORDER_TYPE=" + orderType + " and USER_ID='" + userID + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 获取订单详细信息
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static DataTable GetOrderDetail(string orderID)
        {
            if (!Verify.IsNumber(orderID))
            {
                return null;
            }
            // Reads the detail lines with a fixed column list, while GetOrderDetails below returns
            // every column of v_order.
            string sql = " select ORDER_ID,PRODUCT_ID,PRODUCT_NAME,VPRICE,PRICE,COUNT FROM WEB_ORDER_DETAIL WHERE ORDER_ID='" + orderID + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 获取订单详细信息
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public static DataTable GetOrderDetails(string orderID)
        {
            if (!Verify.IsNumber(orderID))
            {
                return null;
            }
            string sql = " select * FROM v_order WHERE ORDER_ID='" + orderID + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }
        /// <summary>
        /// 插入订单日志信息
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public static bool InsertOrderOPLog(OrderOPLog log)
        {
            // CREATE_TIME comes from the server clock at insert time, not from the log object.
            SqlParameter[] parameters = {
                     new SqlParameter("ORDER_ID",log.OrderID ),    //订单号
                     new SqlParameter("PAYTYPE_ID",log.PayTypeID ),    //支付方式ID
                     new SqlParameter("PAY_TYPE",log.PayType ),    //支付方式
                     new SqlParameter("STATUS",log.Status ),    //订单状态   
                     new SqlParameter("OLD_SUM_PAY",log.OldSumPay ),    //原始应付金额
                     new SqlParameter("SUM_PAY",log.SumPay ),    //最新应付金额
                     new SqlParameter("USER_NAME",log.UserName ),    //操作人
                     new SqlParameter("IP",log.IP), //操作IP
                     new SqlParameter("CREATE_TIME",DateTime.Now),    //创建时间
                     };
            return SqlHelper.ExecuteInsertNoIdentity("WEB_ORDER_LOG", parameters) > 0;
        }

        /// <summary>
        /// 修改收货确认状态
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static bool UpdateOrderStatus(string orderID,int status)
        {
            if (!Verify.IsNumber(orderID))
                return false;
            // Only rows whose STATUS is -1, 0 or 1 change, so false covers both an unknown order
            // and an order outside those states.
            string strsql = " update WEB_ORDER set STATUS=" + status +
               " where STATUS in(-1,0,1) and ORDER_ID='" + orderID + "'";
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strsql) > 0;
        }

        /// <summary>
        /// 修改订单的付款方式
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="typeID"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool UpdateOrderPayType(string orderID, string typeID, string type)
        {
            if (!Verify.IsNumber(orderID))
                return false;
            // A null type ID or name is written as an empty string; the same status window as
            // UpdateOrderStatus applies.
            SqlParameter[] parameters = {
                new SqlParameter("PAY_TYPE_ID", typeID ?? string.Empty),
                new SqlParameter("PAY_TYPE", type ?? string.Empty),
                new SqlParameter("ORDER_ID", orderID)
            };
            string strsql =  "update WEB_ORDER set PAY_TYPE_ID=@PAY_TYPE_ID ,PAY_TYPE=@PAY_TYPE" +
               " where STATUS in(-1,0,1) and ORDER_ID=@ORDER_ID";
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strsql, parameters) > 0;
        }

        public static bool CheckOrderStatus(string orderID)
        {
            if (!Verify.IsNumber(orderID))
                return false;
            // True when the order exists and either its STATUS is neither 2 nor 9, or its
            // PAY_TYPE_ID is not '02' while ifpay is not 1; a non-numeric ID or no matching row
            // gives false.
            string sql = "select count(order_id) from WEB_ORDER  where (STATUS not in(2,9) or (PAY_TYPE_ID <>'02' and ifpay<>1)) and ORDER_ID='" + orderID + "'";
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0;
        }
        public static int GetOrderStatus(string orderID)
        {
            // -2 marks a non-numeric ID or an unknown order.
            if (!Verify.IsNumber(orderID))
                return -2;
            string sql = "select STATUS from WEB_ORDER  where ORDER_ID='" + orderID + "'";
            // ExecuteScalar yields null when no row matches, and that case maps to -2 like a
            // rejected ID.
            object orderStatus= SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
            return orderStatus == null ? -2 : (int)orderStatus;
        }
        public static bool UpdateOrderOByID(string orderID,string fieldName,object value)
        {
            // Single quotes become underscores, and the name then serves as both column and
            // parameter name, so "STATUS" yields "update web_order set STATUS=@STATUS where
            // ORDER_ID=@ORDER_ID"; no numeric ID check or status window applies here.
            fieldName = fieldName.Replace('\'','_');
            SqlParameter[] parameters = {
                new SqlParameter(fieldName, value),         //类型
                new SqlParameter("ORDER_ID", orderID)      //对应值
            };
            string sql = " update web_order set " + fieldName + "=@" + fieldName + " where ORDER_ID=@ORDER_ID";
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parameters) > 0;
        }

    }
}
