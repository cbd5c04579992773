using System;
using System.Collections.Generic;

namespace RALDATIA.Model
{
    /// <summary>
    /// Represents a discount
    /// </summary>
    public class Discount
    {
        private string _name;
        private int _discountId;
        /// <summary>
        /// Nullable, so a discount may carry no start or no end time.
        /// </summary>
        private DateTime? _startTime;
        private DateTime? _endTime;
        /// <summary>
        /// Backing value for DiscountType. That property reads and writes through this id, so the
        /// two never disagree.
        /// </summary>
        private int _discountTypeId;
        private ICollection<DiscountRequirement> _discountRequirements;
        private DiscountLimitationType _discountLimitation;
        private decimal _discountPercentage;
        private decimal _discountAmount;
        private decimal _fixedAmount;
        private bool _requiresCouponCode;
        private bool _usePercentage;

        /// <summary>
        /// A new Discount has zero amounts, both flags false and DiscountTypeId 0.
        /// </summary>
        public Discount()
        {

        }

        /// <summary>
        /// Gets or sets the discount name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Gets or sets the discount identifier
        /// </summary>
        public int DiscountID
        {
            get { return _discountId; }
            set { _discountId = value; }
        }
        /// <summary>
        /// Gets or sets the start date and time
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
        /// <summary>
        /// Gets or sets the end date and time
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }


        /// <summary>
        /// Gets or sets the discount type identifier
        /// </summary>
        public int DiscountTypeId
        {
            get { return _discountTypeId; }
            set { _discountTypeId = value; }
        }
        /// <summary>
        /// Gets or sets the discount type
        /// </summary>
        public virtual DiscountType DiscountType
        {
            get
            {
                // Casting an int that DiscountType does not define does not throw; it yields an
                // unnamed enum value.
                return (DiscountType)this.DiscountTypeId;
            }
            set
            {
                this.DiscountTypeId = (int)value;
            }
        }
        /// <summary>
        /// The setter is protected, so outside code cannot replace the collection, only change the
        /// list it gets back.
        /// </summary>
        public virtual ICollection<DiscountRequirement> DiscountRequirements
        {
            // Created on first read, so the getter never returns null. A null set through the
            // protected setter becomes a new empty list on the next read.
            get { return _discountRequirements ?? (_discountRequirements = new List<DiscountRequirement>()); }
            protected set { _discountRequirements = value; }
        }


        /// <summary>
        /// Gets or sets the discount limitation
        /// </summary>
        public DiscountLimitationType DiscountLimitation
        {
            get { return _discountLimitation; }
            set { _discountLimitation = value; }
        }

        /// <summary>
        /// Gets or sets the discount percentage
        /// </summary>
        public decimal DiscountPercentage
        {
            get { return _discountPercentage; }
            set { _discountPercentage = value; }
        }

        /// <summary>
        /// Gets or sets a discount amount which is applied to entire order total
        /// </summary>
        public virtual decimal DiscountAmount
        {
            get { return _discountAmount; }
            set { _discountAmount = value; }
        }
        /// <summary>
        /// Gets or sets the fixed discount amount
        /// </summary>
        public decimal FixedAmount
        {
            get { return _fixedAmount; }
            set { _fixedAmount = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether discount requires coupon code
        /// </summary>
        public bool RequiresCouponCode
        {
            get { return _requiresCouponCode; }
            set { _requiresCouponCode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use percentage or fixed entered amount
        /// </summary>
        public bool UsePercentage
        {
            get { return _usePercentage; }
            set { _usePercentage = value; }
        }



    }
}
