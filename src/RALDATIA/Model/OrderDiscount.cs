/*
 * Describes an order-level discount for one brand, or for all brands when BrandID is "*", active
 * between StartTime and EndTime. JietiJia maps spending thresholds to discount values and keeps
 * them sorted by threshold. GetOrderDisCount sums the qualifying cart total, and GetDiscount picks
 * the tier that total reaches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALDATIA.Dao;
using RALDATIA.Common;
using RALDATIA.Business;
using System.Data.SqlClient;
using System.Data;


namespace RALDATIA.Model
{
   public class OrderDiscount
   {
       
        
        /// <summary>
        /// Set through the IsValid setter; the getter combines it with the time window.
        /// </summary>
        private bool _IsValid;

        public OrderDiscount()
        {
            JietiJia = new SortedDictionary<int, int>();
        }

        public int ID { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 返回该类别的名称
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
        public int DiscountType { get; set; }
        public string BrandID { get; set; }

         /// <summary>
        /// 是否有效
        /// </summary>
        public bool IsValid
        {
            get
            {
                DateTime currentTime = DateTime.Now;
                // True only when the flag is set and now lies within StartTime to EndTime, both
                // ends included.
                if (!_IsValid || StartTime > currentTime || currentTime > EndTime)
                    return false;
                else
                    return true;

            }
            set
            {
                this._IsValid = value;
            }
        }
        public SortedDictionary<int,int> JietiJia{ get; set; }
        public int GetOrderDisCount(System.Data.DataTable shopTable)
        {
            decimal brandSum = 0;
            // Each cart row adds COUNT times the price that Promotion.GetPromotionPrice returns at
            // index 1. Only products found in the cache count, and only if they are not in the
            // fixed id list, not marked NoBrandActivity, and either match this BrandID or this
            // BrandID is "*".
            for (int i = 0; i < shopTable.Rows.Count; i++)
            {
                string ItemID = shopTable.Rows[i]["ITEM_VALUE"].ToString();
                int Count = (int)shopTable.Rows[i]["COUNT"];
                ProductInfo product = RALDATIA.Business.Product.GetProductFromCache(ItemID, true);
                if (product == null) continue;//如果产品不存在

                string[] ProdID={"1000686","1001003","1000643","1000644","1000698","1001614","1001429",
                                 "1000604","1001422","1001423","1001345","1001346","1001347","1001348",
                                 "1000603","1001443","1001442","1000107","1000084","1000085","1000088",
                                 "1001557","1001551","1001635","1000378","1000174","1000643","1001429",
                                 "1000905","1001344","1000947","1000727","1000176","1001572","1000911",
                                 "1000913","1001383","1001387","1001397","1001572","1001275","1001274","1001005"
                };
                if (Utility.CheckStrInArrayList(ItemID,ProdID))
                     continue;                
                //如果不是品牌产品，继续
                if ((product.LimitType & RALDATIA.Model.LimitType.NoBrandActivity) == RALDATIA.Model.LimitType.NoBrandActivity) continue;
                ArrayList promList = Promotion.GetPromotionPrice(product);//返回产品的最终最低价格
                decimal m_ProdPrice = (decimal)promList[1];
                int m_ProductPriceType = (int)promList[0];
                if (product.BrandID.ToString() == this.BrandID || this.BrandID == "*")            
                    brandSum += Count * m_ProdPrice; //计算已有品牌金额
            }
            return GetDiscount(brandSum);
        }

        private int GetDiscount(decimal brandSum)
        {
            // Keys are ascending, so LastOrDefault finds the highest threshold not above the sum.
            // With 100 mapped to 5 and 300 to 15, a sum of 250 gives 5 and 300 gives 15; a sum
            // below 100 finds no pair, and the default pair's value, 0, is returned.
            KeyValuePair<int, int> item = JietiJia.LastOrDefault(key => brandSum >= key.Key);
            return item.Value;
        }
   }
}
