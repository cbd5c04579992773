/*
 * Describes one promotion: its ID, title, an int limit and a start and end time, plus a set of
 * product IDs. AddProduct inserts an ID, with repeats having no effect. ContainProd tests
 * membership and returns false for a null ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDATIA.Model;
namespace RALDATIA.Model
{
    public class ProductPromotion
    {
        private HashSet<string> productList;

        public ProductPromotion()
        {
            productList = new HashSet<string>();
        }
        public string PromotionID { get; set; }
        public string Title { get; set; }
        public int LimtSum { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public void AddProduct(string prodID)
        {
            this.productList.Add(prodID);
        }
        public bool ContainProd(string prodID)
        {
            if (prodID == null) return false;
            return this.productList.Contains(prodID);
        }
    }
}
