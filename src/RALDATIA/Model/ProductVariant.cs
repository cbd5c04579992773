/*
 * Describes one product variant as a plain settable object: identity and SKU, a nullable start and
 * end time, price and optional special price, stock, publish and group flags, and a collection of
 * group entries.
 */
using System;
using System.Collections.Generic; 

namespace RALDATIA.Model
{

    /// <summary>
    /// 产品款式属性
    /// </summary>
    public class ProductVariant
    {
        /// <summary>
        /// Stays null until ProductGroup is first read or a subclass assigns it.
        /// </summary>
        private ICollection<string> _productGroup;
        #region public members
        public string ProductID { get; set; }
        public string  Sku { get; set; }
        public string  ProductName { get; set; }
        public ProductInfo Product { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int? MaxNumberOfGroup{ get; set; }
        public virtual bool Published { get; set; }
        public decimal Price { get; set; }
        public int Stock { get; set; }
        public string ProductUrl { get; set; }
        public int  ProductTypeID { get; set; }
        public virtual string RequiredProductVariantIds { get; set; }
        public bool IsGroup { get; set; }
        public decimal? SpecialPrice { get; set; }
        public ICollection<string> ProductGroup
        {
            // Created empty on first read, so readers never get null, even after a subclass sets
            // it to null.
            get { return _productGroup ?? (_productGroup = new List<string>()); }
            protected set { _productGroup = value; }
        }
        #endregion
        #region public method
        public string GetProductList()
        {
            return null;
        }
        #endregion
    }
}
