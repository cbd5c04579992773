/*
 * Holds one promotion record: an ID, a type, a title, a start and end time, an integer limit and a
 * validity flag. It can be built empty and filled through its setters, or filled in one step by
 * the seven-argument constructor. Every property is a plain field-backed accessor. IS_VALID is
 * simply the stored flag and is never computed from the time window.
 */
namespace RALDATIA.Model
{
    using System;
    
    public class ProdPromoInfo
    {
        private int pROMOTION_IDField;
        private int tYPEField;

        private string tITLEField;

        private System.DateTime sTART_TIMEField;

        private System.DateTime eND_TIMEField;

        private int lIMITED_SUMField;
        private bool iS_VALIDField;

        /// <summary>
        /// Leaves the ints at 0, TITLE null, both times at DateTime.MinValue and IS_VALID false.
        /// </summary>
        public ProdPromoInfo()
        { }
        /// <summary>
        /// Assigns through the public properties in the order the arguments come. Nothing is
        /// checked, so a start time later than the end time is accepted as given.
        /// </summary>
        public ProdPromoInfo(int promoID, int type, string title, DateTime starttime, DateTime endtime, int limit, bool availability)
        {
            this.PROMOTION_ID = promoID;
            this.TYPE = type;
            this.TITLE = title;
            this.START_TIME = starttime;
            this.END_TIME = endtime;
            this.LIMITED_SUM = limit;
            // The availability argument is stored as is. Nothing compares it with START_TIME or
            // END_TIME.
            this.IS_VALID = availability;
        }
        public int PROMOTION_ID
        {
            get
            {
                return this.pROMOTION_IDField;
            }
            set
            {
                this.pROMOTION_IDField = value;
            }
        }
        public int TYPE
        {
            get
            {
                return this.tYPEField;
            }
            set
            {
                this.tYPEField = value;
            }
        }

        public string TITLE
        {
            get
            {
                return this.tITLEField;
            }
            set
            {
                this.tITLEField = value;
            }
        }

        public System.DateTime START_TIME
        {
            get
            {
                return this.sTART_TIMEField;
            }
            set
            {
                this.sTART_TIMEField = value;
            }
        }
        public System.DateTime END_TIME
        {
            get
            {
                return this.eND_TIMEField;
            }
            set
            {
                this.eND_TIMEField = value;
            }
        }
        public int LIMITED_SUM
        {
            get
            {
                return this.lIMITED_SUMField;
            }
            set
            {
                this.lIMITED_SUMField = value;
            }
        }
        public bool IS_VALID
        {
            get
            {
                return this.iS_VALIDField;
            }
            set
            {
                this.iS_VALIDField = value;
            }
        }


    }
}
