/*
 * Keeps each product's tier prices as one JSON-serialized list of TierPrice entries, and passes
 * product scheduling calls straight through to LadderPriceDao. Every tier change reads the whole
 * list with GetItemPriceList, edits it in memory and writes the whole list back through
 * SaveCmsContent, so the stored string is replaced, not patched. Tiers are keyed by Quantity:
 * adding refuses a quantity that is already present, and deleting removes by quantity.
 */
using System;
using System.Collections.Generic;
using RALDATIA.DAO;
using RALDATIA.Model;

namespace RALDATIA.Business
{
   public class LadderPriceOp
    {
        #region 阶梯价格
        /// <summary>
        /// Returns false for a null tier or when a tier with the same Quantity is already stored.
        /// Otherwise the tier is appended at the end, unsorted, and the result is whatever saving
        /// the full list returns.
        /// </summary>
        public static bool AddProdIDItem(string prodID, TierPrice tp)
        {
            if (tp == null)
            {
                return false;
            }
            List<TierPrice> itemList = GetItemPriceList(prodID);
            if (itemList == null)
            {
                // A product with no stored content starts from an empty list, so its first tier is
                // saved as a one-element list.
                itemList = new List<TierPrice>();
            }
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i].Quantity == tp.Quantity)
                {
                    return false;
                }
            }
            itemList.Add(tp);
            return SaveCmsContent(prodID, itemList);
        }

        public static bool SaveCmsContent(string prodID, List<TierPrice> itemList)
        {
            System.Web.Script.Serialization.JavaScriptSerializer s = new System.Web.Script.Serialization.JavaScriptSerializer();
            string result = s.Serialize(itemList);
            return LadderPriceDao.SavaContent(prodID, result);
        }

        public static bool DeletePriceItem(string prodID, int count)
        {
            List<TierPrice> itemList = GetItemPriceList(prodID);
            if (itemList == null || itemList.Count == 0)
            {
                return false;
            }
            // Every tier with this quantity is removed. When none matches, the unchanged list is
            // still saved and that result is returned.
            itemList.RemoveAll(item => item.Quantity == count);
            return SaveCmsContent(prodID, itemList);
        }
        #endregion

        #region 读取商品的列表

        public static List<TierPrice> GetItemPriceList(string prodID)
        {
            string s = LadderPriceDao.GetContentList(prodID);
            // A product with no stored content yields null, not an empty list.
            if (s != null)
            {
                System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                List<TierPrice> oReturn = js.Deserialize(s, typeof(List<TierPrice>)) as List<TierPrice>;
                if (oReturn != null)
                {
                    return oReturn;
                }
                return oReturn;
            }
            return null;
        }
        #endregion


        #region 阶梯价格
        public static System.Data.DataTable GetInformation(string id)
        {
            return LadderPriceDao.GetInformation(id);
        }
        #endregion

        #region 读取产品列表
        public static bool DelProduct(string id)
        {
            return LadderPriceDao.DelProduct(id);
        }

        public static bool AddProduct(string prodcutID, DateTime starttime, DateTime endtime, string username)
        {
            return LadderPriceDao.AddProduct(prodcutID, starttime, endtime, username);
        }


        public static bool CheckProdExits(string prodcutID)
        {
            return LadderPriceDao.CheckProdExits(prodcutID);
        }

        public static bool UpdateProduct(string prodcutID, DateTime starttime, DateTime endtime, string username)
        {
            return LadderPriceDao.UpdateProduct(prodcutID, starttime, endtime, username);
        }
        #endregion

    }
}
