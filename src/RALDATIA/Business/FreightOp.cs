/*
 * Passes a region ID and a delivery-company ID straight to FreightDao and returns the rate it
 * gives, without adding any logic of its own.
 */
using RALDATIA.Dao;
using RALDATIA.Model;

namespace RALDATIA.Business
{
    /// <summary>
    /// 运费业务类
    /// </summary>
    public class FreightOp
    {
        /// <summary>
        /// 取某地区某配送公司的运费费率，没有时为 null
        /// </summary>
        public static FreightRate GetFreightRate(int regionID, int companyID)
        {
            return FreightDao.GetFreightRate(regionID, companyID);
        }
    }
}
