/*
 * Business layer for gift cards. Most methods pass straight through to GirfCardDao. GetGriftCard
 * and UseGiftCard add checks of their own. UseGiftCard loads the order and the card, checks that
 * they belong together, splits the order total between the card and what is still owed, and hands
 * both amounts to the DAO in one call.
 */
using System.Data;
using System.Web;
using RALDATIA.Common;
using RALDATIA.DAO;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    public class GiftCardOp
    {


        public GiftCardOp()
        {
        }

        //生成礼品卡
        public void GenGiftCard(string batchID)
        {
            GirfCardDao.GenGiftCard(batchID);
        }

        //通过ID查找礼品卡
        public static GiftCard GetGriftCardByID(string gifeCardID)
        {
            return GirfCardDao.GetGriftCardByID(gifeCardID);
        }

        //通过ID查找礼品卡
        public static GiftCard GetGriftCard(string gifeCardID, string password)
        {
            // A null or empty ID or password returns null without reaching the DAO.
            if (string.IsNullOrEmpty(gifeCardID) || string.IsNullOrEmpty(password))
            {
                return null;
            }
            return GirfCardDao.GetGriftCard(gifeCardID, password);
        }


        public static DataTable GetGriftCardByUser(int userID)
        {
            return GirfCardDao.GetGriftCardByUser(userID);
        }
        public static bool ActivateGirfCart(int userID, string gifeCardID, string password)
        {
            return GirfCardDao.ActivateGirfCart(userID, gifeCardID, password);
        }


        public static System.Data.DataTable GetUsedGiftCard(string cardID)
        {
            return GirfCardDao.GetUsedGiftCard(cardID);
        }

        public static System.Data.DataTable GetAllUsedGiftCard(int userId)
        {
            return GirfCardDao.GetAllUsedGiftCard(userId);
        }

        public static bool UpdateGiftUsedHistory(string orderID, int userID)
        {
            // An empty order ID returns false before the DAO is called; otherwise the result is
            // whatever DeleteGiftUsedHistory reports.
            if (string.IsNullOrEmpty(orderID)) return false;
            return GirfCardDao.DeleteGiftUsedHistory(orderID, userID);
        }
        //使用礼品卡
        public static bool UseGiftCard(string orderID, string giftCardID, string password)
        {
            var orderInfo = Order.GetOrderInfo(orderID);
            var giftCard = GirfCardDao.GetGriftCard(giftCardID, password);
            // The card is looked up by ID and password and must report IsValid. A missing order,
            // an order with no rows or an unusable card all give false with nothing written.
            if (orderInfo == null || orderInfo.Rows.Count == 0 || giftCard == null || !giftCard.IsValid)
                return false;
            decimal money = (decimal)orderInfo.Rows[0]["SUM_PAY"];
            var userId = (int)orderInfo.Rows[0]["USER_ID"];
            var orderStatus = (int)orderInfo.Rows[0]["STATUS"];
            // A zero total leaves nothing to pay. The card may only be spent on an order whose
            // USER_ID matches the card's UserID.
            if (money == 0 || userId != giftCard.UserID)
                return false;
            decimal giftCardValue = 0;
            // Example: a balance of 100 on an order of 80 gives giftCardValue 80 and money 0. A
            // balance of 50 on the same order gives giftCardValue 50 and money 30. When balance
            // and total are equal, the else branch runs and spends the whole card, leaving money
            // 0.
            if (giftCard.Banlance > money)
            {
                giftCardValue = money;
                money = 0;
            }
            else
            {
                giftCardValue = giftCard.Banlance;
                money -= giftCardValue;
            }
            //更新数据库
            return GirfCardDao.UseGiftCard(giftCardID, orderID, userId, money, giftCardValue);
        }

    }
}
