/*
 * Holds a product property as an ID, a value and an optional tag name.
 */
namespace RALDATIA.Model
{
	public class ProdProperty
	{

        /// <summary>
        /// The second argument, propertyName, is stored in PropertyValue.
        /// </summary>
        public ProdProperty(string propertyID, string propertyName)
        {
            this.PropertyID = propertyID;
            this.PropertyValue = propertyName;
        }
        /// <summary>
        /// Sets ID and value through the two-argument constructor, then adds the tag.
        /// </summary>
        public ProdProperty(string tag, string propertyID, string propertyName)
            : this(propertyID, propertyName)
        {
            this.TagName = tag;
        }

        public string TagName { get; set; }
        public string PropertyID { get; set; }
        public string PropertyValue { get; set; }
    }

}
