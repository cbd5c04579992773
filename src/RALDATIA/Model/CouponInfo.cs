/*
 * Describes a coupon: its ID, password, batch, type, time window, limit, value, product and error
 * or note text. All members are plain field-backed properties except IsValid. IsValid works out
 * its answer on each read from IsUsed, the time window and a stored flag. The setter only changes
 * that flag, so setting IsValid to true does not make later reads return true.
 */
using System;

namespace RALDATIA.Model
{
    /// <summary>
    /// This is the business object class which can be used to manage Coupons.
    /// </summary>
    public class CouponInfo
    {
        private System.String _couponID;
        private System.String _password;
        private System.String _batchID;
        private System.Int32 _type;
        /// <summary>
        /// Both window bounds default to DateTime.MinValue. A new CouponInfo therefore reads
        /// IsValid as false, because the current time is after EndTime.
        /// </summary>
        private System.DateTime _startTime;
        private System.DateTime _endTime;
        private System.Decimal _sumLimited;
        private System.Boolean _isUsed;
        private System.Decimal _value;
        private System.String _productID;
        private System.String _error;
        private System.String _note;
        /// <summary>
        /// Protected and true by default, so a derived class can also clear it. Clearing it only
        /// ever makes IsValid false.
        /// </summary>
        protected Boolean _isValid = true;

        public CouponInfo()
        {
        }

        public System.String CouponID
        {
            get { return _couponID; }
            set { _couponID = value; }
        }

        public System.String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public System.String BatchID
        {
            get { return _batchID; }
            set { _batchID = value; }
        }

        public System.Int32 Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public System.DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public System.DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        public System.Decimal SumLimited
        {
            get { return _sumLimited; }
            set { _sumLimited = value; }
        }

        public System.Boolean IsUsed
        {
            get { return _isUsed; }
            set { _isUsed = value; }
        }

        /// <summary>
        /// Inside this setter, the name value is the setter's incoming parameter, not this
        /// property.
        /// </summary>
        public System.Decimal value
        {
            get { return _value; }
            set { _value = value; }
        }

        public System.Boolean IsValid
        {
            get
            {
                // A used coupon, or one whose flag has been cleared, is invalid whatever its time
                // window.
                if (IsUsed || !_isValid) return false;

                // Uses local time, so StartTime and EndTime are compared as local times.
                DateTime now = DateTime.Now;
                // The bounds are inclusive: a coupon whose EndTime equals the current instant
                // still passes. If EndTime is one hour in the past, the result is false.
                if (now > EndTime || now < StartTime) return false;

                return true;
            }
            set
            {
                _isValid = value;
            }
        }

        public System.String ProductID
        {
            get { return _productID; }
            set { _productID = value; }
        }

        public System.String Error
        {
            get { return _error; }
            set { _error = value; }
        }

        public System.String Note
        {
            get { return _note; }
            set { _note = value; }
        }

    }
}
