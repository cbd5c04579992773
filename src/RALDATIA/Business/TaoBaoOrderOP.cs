/*
 * Pulls sold trades from the Taobao TOP API and writes the new ones into the shop database.
 * AddTaoBaoOrder posts "taobao.trades.sold.get", parses the XML into the order model, then inserts
 * unseen trades whose statusText is 1. For a buyer nick it has not seen, it first registers a
 * user. In a second pass it parses each trade's sub-orders from the same response, and
 * AddDetailOrder stores them as detail lines keyed by the trade id.
 */
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using RALDATIA.OrderAPI;
using RALDATIA.Dao;
using RALDATIA.Model;
using RALDATIA.Common;

namespace RALDATIA.Business
{
    public class TaoBaoOrderOP
    {
        public TaoBaoOrderOP()
        {
        }

        /// <summary>
        /// 从淘宝下载订单到网站
        /// </summary>
        public static bool AddTaoBaoOrder(string session, out string msg)
        {
            msg = string.Empty;
            // The field list is sent as the API's fields parameter. It names the trade and
            // sub-order fields asked of the API.
            Dictionary<string, string> param = new Dictionary<string, string>()
            {   
                { "fields", "seller_nick,buyer_nick,title,type,created,sid,tid,seller_rate,buyer_rate,status,payment,discount_fee,adjust_fee,post_fee,total_fee,pay_time,end_time,modified,consign_time,buyer_obtain_point_fee,point_fee,real_point_fee,received_payment,commission_fee,buyer_memo,seller_memo,alipay_no,buyer_message,pic_path,iid,num,price,buyer_alipay_no,receiver_name,receiver_state,receiver_city,receiver_district,receiver_address,receiver_zip,receiver_mobile,receiver_phone,buyer_email,seller_alipay_no,seller_mobile,seller_phone,seller_name,seller_email,available_confirm_fee,has_post_fee,timeout_action_time,snapshot_url,cod_fee,cod_status,shipping_type,trade_memo,is_3D,orders.title,orders.pic_path,orders.price,orders.num,orders.iid,orders.sku_id,orders.refund_status,orders.status,orders.oid,orders.total_fee,orders.payment,orders.discount_fee,orders.adjust_fee,orders.snapshot_url,orders.timeout_action_time,orders.sku_properties_name,orders.item_meal_name,item_memo,orders.buyer_rate,orders.seller_rate,orders.seller_type,orders" }
            };

            string response = TopAPI.Post("taobao.trades.sold.get", session, param);

            Parser parser = new Parser();
            RALDATIA.Model.Trade trade = new RALDATIA.Model.Trade();
            RALDATIA.Model.ErrorRsp error = new RALDATIA.Model.ErrorRsp();
            RALDATIA.Model.Order order = new RALDATIA.Model.Order();

            List<RALDATIA.Model.Trade> trades = new List<RALDATIA.Model.Trade>();
            // tradeList is the same list instance later handed to the parser as order.order, so
            // whatever the parser puts into that list is what the loops below walk.
            List<RALDATIA.Model.Trade> tradeList = order.order;
            List<RALDATIA.Model.Order> orderList = null;
            if (tradeList == null)
                return false;

            // The parser takes the trades from the trades/trade nodes under trades_sold_get and
            // records any API error in error.
            parser.XmlToObject2<RALDATIA.Model.Trade>(response,
                "trades_sold_get", "trades/trade", order.order, error);

            if (error.IsError)
            {
                // The message carries the API's code, msg, sub_code and sub_msg for the caller to
                // show.
                msg = string.Format("\"错误代码：{0}\\r错误原因：{1}\\r错误描述：{2}-{3}\")",
                    error.code, error.msg, error.sub_code, error.sub_msg);
                return false;
            }
            else
            {
                using (SqlConnection conn = new SqlConnection(SqlHelper.SHOP_CONN_STR))
                {
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    try
                    {
                        for (int i = 0; i < tradeList.Count; i++)
                        {
                            //账票已经存在
                            if (OrderDao.CheckOrderID(tradeList[i].tid))
                                continue;
                            //已成交
                            if (tradeList[i].statusText == 1)
                            {
                                // A buyer is registered before the order is added. The receiver's
                                // mobile and the configured MemberDefaultPwd are used for the new
                                // account.
                                if (!RALDATIA.Business.User.CheckTaoBaoUserExist(tradeList[i].buyer_nick))
                                {
                                    int userID = RALDATIA.Business.User.RegisterTaoBaoUser(tradeList[i].receiver_mobile, System.Configuration.ConfigurationManager.AppSettings["MemberDefaultPwd"], "taobao", tradeList[i].buyer_nick);
                                }
                                OrderDao.AddTaoBaoOrder(tradeList[i]);
                            }
                        }
                        foreach (RALDATIA.Model.Trade t in tradeList)
                        {
                            // The sub-orders of trade t are parsed into t.orders, found under that
                            // trade's orders/order nodes.
                            parser.XmlToObject2<RALDATIA.Model.Order>(response, "trades_sold_get", "trades/trade", t.tid, "orders/order", t.orders);

                            // A trade that already has detail rows is skipped, so running the
                            // import again does not duplicate details.
                            if (OrderDao.CheckDetailOrderID(t.tid))
                                continue;
                            else
                                AddDetailOrder(t.tid, t.orders);
                        }
                        tran.Commit();
                    }
                    catch (SqlException)
                    {
                        // Only a SqlException is caught here. It ends in Rollback and false, and
                        // any other exception propagates out of the method.
                        tran.Rollback();
                        return false;
                    }
                    finally
                    {
                        // The using block also disposes the connection. The close here just ends
                        // it as soon as the work is done.
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The sub-orders become the details of the trade's web order: ORDER_ID is the trade's tid,
        /// the key CheckDetailOrderID looks them up by.
        /// </summary>
        private static bool AddDetailOrder(string tid, List<RALDATIA.Model.Order> list)
        {
            // A trade without parsed sub-orders writes no details and returns false. The caller
            // ignores that result.
            if (list == null)
                return false;

            for (int i = 0; i < list.Count; i++)
            {
                // outer_iid is used as the SKU, and outer_sku_id only when it is null or empty.
                string sku = list[i].outer_iid;
                if (string.IsNullOrEmpty(sku))
                {
                    sku = list[i].outer_sku_id;
                }
                int count = list[i].num;
                decimal price = list[i].price;
                string title = string.Empty;

                // Titles are cut to 25 characters, so a 30-character title keeps its first 25.
                if (list[i].title.Length > 25)
                {
                    title = list[i].title.Substring(0, 25);
                }
                else
                {
                    title = list[i].title;
                }

                // Only sub-orders whose statusText is 1 become detail rows. The others are read
                // and skipped.
                if (list[i].statusText == 1)
                {
                    OrderDao.AddOrderDetail(tid, sku, title, 0, price, count, -1);
                }
            }
            return true;
        }
    }
}
