/*
 * Holds one freight price rule, carrying a region id and a company id, and prices a weight with
 * it: a flat charge up to a first weight, then a per-unit charge for each started unit beyond it.
 */
using System;

namespace RALDATIA.Model
{
    public class FreightRate 
    {
        private int id;
        private int regionId;
        private int companyId;
        private decimal originalWeight;
        private decimal originalPrice;
        private decimal subsequentPrice;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int RegionId
        {
            get { return regionId; }
            set { regionId = value; }
        }

        public int CompanyId
        {
            get { return companyId; }
            set { companyId = value; }
        }

        public decimal OriginalWeight
        {
            get { return originalWeight; }
            set { originalWeight = value; }
        }

        public decimal OriginalPrice
        {
            get { return originalPrice; }
            set { originalPrice = value; }
        }

        public decimal SubsequentPrice
        {
            get { return subsequentPrice; }
            set { subsequentPrice = value; }
        }

        /// <summary>
        /// 计算出该重量对应的运费
        /// </summary>
        /// <param name="weight"></param>
        /// <returns></returns>
        public decimal CalculateAmount(decimal weight)
        {
            // At or under the first weight, zero and negative weights included, the charge is
            // flat.
            if (weight <= OriginalWeight)
            {
                return OriginalPrice;
            }
            // Each started unit over the first weight costs one SubsequentPrice: with
            // OriginalWeight 1, OriginalPrice 10, SubsequentPrice 5 and weight 2.3, the excess 1.3
            // rounds up to 2, so the charge is 10 + 2 × 5 = 20.
            return OriginalPrice + Math.Ceiling(weight - OriginalWeight) * SubsequentPrice;
        }
    }
}
