/*
 * Holds a delivery address with region IDs, postcode and contact details.
 */
namespace RALDATIA.Model
{
    public class Subscription
    {
        public string Consignee { get; set; }
        public int ProvinceID { get; set; }
        public int CityID { get; set; }
        public int AreaID { get; set; }
        /// <summary>
        /// The region names are not stored. Each read calls Business.Address.GetRegionName with the
        /// ID as a string, so an unset ID passes "0".
        /// </summary>
        public string ProvinceName { get { return Business.Address.GetRegionName(ProvinceID.ToString()); } }
        public string CityName { get { return Business.Address.GetRegionName(CityID.ToString()); } }
        public string AreaName { get { return Business.Address.GetRegionName(AreaID.ToString()); } }
        public string PostCode { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Mobile { get; set; }
        public string Telphone { get; set; }
    }
}
