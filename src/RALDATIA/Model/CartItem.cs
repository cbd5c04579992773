/*
 * Holds one shopping-cart entry: an item ID and value, a cart type, timestamps, a count and an
 * optional discount. Apart from the CartType property, which casts to and from the stored
 * CartTypeID integer, every member is a plain field-backed property.
 */
using System;

namespace RALDATIA.Model {
    public class CartItem {
        private String _ItemID;
        private String _ItemValue;
        private Int32 _CartTypeID;
        /// <summary>
        /// Both timestamps are non-nullable, so they read DateTime.MinValue until a caller sets
        /// them.
        /// </summary>
        private DateTime _CreateTime;
        private DateTime _UpdateTime;
        private Int32 _Count;
        private Nullable<Int32> _DiscountID;
        private Discount _Discount;


        public CartItem() {
        }


        public System.String ItemID {
            get { return _ItemID; }
            set { _ItemID = value; }
        }

        public String ItemValue {
            get {
                return _ItemValue;
            }
            set {
                _ItemValue = value;
            }
        }

        public System.Int32 CartTypeID {
            get { return _CartTypeID; }
            set { _CartTypeID = value; }
        }

        /// <summary>
        /// A cast in both directions with no range check. An integer that matches no
        /// ShoppingCartType member still converts and is returned as that unnamed enum value.
        /// </summary>
        public ShoppingCartType CartType {
            get { return (ShoppingCartType)CartTypeID; }
            set { CartTypeID = (int)value; }
        }

        public System.DateTime CreateTime {
            get { return _CreateTime; }
            set { _CreateTime = value; }
        }

        public System.DateTime UpdateTime {
            get { return _UpdateTime; }
            set { _UpdateTime = value; }
        }

        public System.Int32 Count {
            get { return _Count; }
            set { _Count = value; }
        }

        /// <summary>
        /// DiscountID and Discount are stored separately. Setting one never fills in or clears the
        /// other.
        /// </summary>
        public Nullable<System.Int32> DiscountID {
            get { return _DiscountID; }
            set { _DiscountID = value; }
        }

        public Discount Discount {
            get {
                return _Discount;
            }
            set {
                _Discount = value;
            }
        }
    }
}
