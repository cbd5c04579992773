namespace RALDATIA.Model
{
	/// <summary>
	/// Represents a discount requirement
	/// </summary>
	public class DiscountRequirement
	{
		/// <summary>
		/// Gets or sets the discount identifier
		/// </summary>
		public virtual int DiscountId { get; set; }

		/// <summary>
        /// Gets or sets discount requirement system name
        /// </summary>
        public string DiscountRequirementRuleSystemName { get; set; }

        /// <summary>
        /// RestrictedProductList is a single string field, not a collection.
        /// </summary>
        public string RestrictedProductList { get; set; }

        /// <summary>
        /// Discount is the owning discount, set alongside DiscountId.
        /// </summary>
        public Discount Discount { get; set; }

    }
}
