/*
 * Data holder for one delivery address row: owner, consignee, region IDs, contact fields, and the
 * default and pay flags, each backed by a private field. The three name properties are computed,
 * not stored. Every read resolves the matching ID through Address.GetRegionName, which checks the
 * Redis name cache and falls back to the database on a miss.
 */
using RALDATIA.Business;

namespace RALDATIA.Model
{
    /// <summary>
    /// t_member_address:可继承的实体类
    /// </summary>
    public class AddressInfo
    {
        /// <summary>
        /// 地址查询的列序号
        /// </summary>
        public enum Fields { AddressID = 0 }

        #region Model
        private int _addressid;
        private int _userid;
        private string _consignee;
        private int _province; 
        private int _city;
        private int _area;
        private string _postcode;
        private string _email;
        private string _address;
        private string _mobile;
        private string _telphone;
        private bool _payonline;
        private bool _isdefault;
        public int AddressID
        {
            set { _addressid = value; }
            get { return _addressid; }
        }
        /// <summary>
        /// 关联MEMBER_ID
        /// </summary>
        public int UserID
        {
            set { _userid = value; }
            get { return _userid; }
        }
        public string Consignee
        {
            set { _consignee = value; }
            get { return _consignee; }
        }
        /// <summary>
        /// Province, city and area are stored as numeric region IDs; the readable names come from
        /// the properties below.
        /// </summary>
        public int ProvinceID
        {
            get { return _province; }
            set { _province = value; }
        }

        public int CityID
        {
            get { return _city; }
            set { _city = value; }
        }

        public int AreaID
        {
            get { return _area; }
            set { _area = value; }
        }

        public string ProvinceName
        {
            get
            {
                // An unset ID of 0 becomes "0", which passes the number check and is looked up
                // like any other ID. An ID with no region row yields null, not an empty string.
                return Business.Address.GetRegionName(this.ProvinceID.ToString());
            }
        }
        public string CityName
        {
            get
            {
                return Business.Address.GetRegionName(this.CityID.ToString());
            }
        }
        public string AreaName
        {
            get
            {
                return Business.Address.GetRegionName(this.AreaID.ToString());
            }
        }
        public string PostCode
        {
            set { _postcode = value; }
            get { return _postcode; }
        }
        public string Email
        {
            set { _email = value; }
            get { return _email; }
        }
        public string Address
        {
            set { _address = value; }
            get { return _address; }
        }
        public string Mobile
        {
            set { _mobile = value; }
            get { return _mobile; }
        }
        public string Telphone
        {
            set { _telphone = value; }
            get { return _telphone; }
        }
        /// <summary>
        /// 可否货到付款
        /// </summary>
        public bool PayOnline
        {
            set { _payonline = value; }
            get { return _payonline; }
        }
        /// <summary>
        /// 是否为默认地址
        /// </summary>
        public bool IsDefault
        {
            // Address.GetDefaultAddress returns the first list entry with this flag set, else the
            // first entry.
            set { _isdefault = value; }
            get { return _isdefault; }
        }
        #endregion Model
    }
}
