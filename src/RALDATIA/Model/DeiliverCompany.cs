/*
 * Plain data holder for a delivery company: a numeric id, a name and a note, each a pass-through
 * property.
 */
namespace RALDATIA.Model
{
    public class DeiliverCompany
    {
        private int companyID;
        private string companyName;
        private string note;

        /// <summary>
        /// Exposes the companyID field under the lowercase name id.
        /// </summary>
        public int id
        {
            get { return companyID; }
            set { companyID = value; }
        }
        public string CompanyName
        {
            get { return companyName; }
            set { companyName = value; }
        }
        public string Note
        {
            get { return note; }
            set { note = value; }
        }
    }
}
