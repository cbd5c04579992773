/*
 * Manages fixed-price product groups, each a UniformDao row with a price, start and end time, a
 * limit count, a name and a JSON list of product IDs. Group create, read, update and delete pass
 * straight to UniformDao. Membership changes load the product-ID list through GetUniformItemList,
 * change it and write it back with SaveContent. GetAllGroupProduct turns every group row into a
 * ProductVariant for callers that work with variants.
 */
using RALDATIA.Common;
using RALDATIA.DAO;
using RALDATIA.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace RALDATIA.Business
{
    public class UniformProduct
    {
        public static bool AddUniform(decimal price, DateTime starttime, DateTime endtime, int limitCount, string name)
        {
            return UniformDao.AddUniform(price, starttime, endtime, limitCount, name);
        }

        public static DataTable GetInformation(int id)
        {
            return UniformDao.GetInformation(id);
        }

        public static bool UpdateInformation(decimal price, DateTime starttime, DateTime endtime, int limitCount, int id, string name)
        {
            return UniformDao.UpdateInformation(price, starttime, endtime, limitCount, id, name);
        }

        public static bool DelUniformProduct(int id)
        {
            return UniformDao.DelUniformProduct(id);
        }
        //添加一个商品到统一定价列表
        public static bool AddProductItem(int ID, string productID)
        {
            // A missing or empty list becomes a new ArrayList. Duplicates are found by comparing
            // each stored entry's ToString with productID. For example, with stored "12" and "15",
            // adding "15" returns false and nothing is saved.
            ArrayList itemlist = GetUniformItemList(ID);
            if (itemlist == null || itemlist.Count == 0)
            {
                itemlist = new ArrayList();
            }
            for (int i = 0; i < itemlist.Count; i++)
            {
                if (productID == itemlist[i].ToString())
                    return false;
            }
            itemlist.Add(productID);
            return SaveContent(ID, itemlist);
        }

        //删除统一定价列表里的一个商品
        public static bool Del_item(int ID, string productID)
        {
            // ArrayList.Remove drops only the first element equal to productID. The list is saved
            // whether or not anything was removed.
            ArrayList itemlist = GetUniformItemList(ID);
            if (itemlist != null)
                itemlist.Remove(productID);
            return SaveContent(ID, itemlist);
        }


        //保存统一定价列表
        public static bool SaveContent(int ID, ArrayList itemList)
        {
            string jsonString = Json.toJSON(itemList);
            return UniformDao.SavaContent(ID, jsonString);
        }

        //获取统一定价列表

        public static ArrayList GetUniformItemList(int ID)
        {
            // Null or empty stored JSON gives null. The direct cast throws InvalidCastException if
            // the parsed value is not an ArrayList.
            string jsonString = UniformDao.GetContentList(ID);
            if (string.IsNullOrEmpty(jsonString))
                return null;
            return (ArrayList)Json.fromJSON(jsonString);
        }
        //获取所有统一定价列表
        public static List<ProductVariant> GetAllGroupProduct()
        {
            // A null table gives null, and a table with no rows gives an empty list.
            System.Data.DataTable dt =UniformDao.GetAllProductGroup();
            if (dt == null)
                return null;
            List<ProductVariant> collection = new List<ProductVariant>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // These direct casts throw if a column holds DBNull or a different type, for
                // example LIMITED_COUNT stored as a non-int.
                decimal price = (decimal)dt.Rows[i]["VALUE"];
                int maxCount = (int)dt.Rows[i]["LIMITED_COUNT"];
                string name = dt.Rows[i]["NAME"].ToString();
                DateTime start= (DateTime)dt.Rows[i]["START_TIME"];
                DateTime end = (DateTime)dt.Rows[i]["END_TIME"];
                string listId =dt.Rows[i]["PRODUCT_LIST"] as string;
                int ID = (int)dt.Rows[i]["ID"];
                // The group's own ID goes into ProductID and its limit count into
                // MaxNumberOfGroup. Member product IDs are added below only when the JSON list
                // parses to non-null.
                ProductVariant pv = new ProductVariant() { StartTime = start, EndTime = end, ProductName = name, MaxNumberOfGroup = maxCount, Price = price, ProductID = ID.ToString() };
                ArrayList itemlist = (ArrayList)Json.fromJSON(listId);
                if (itemlist != null)
                {
                    // Convert.ToString turns each parsed element into text before the array is
                    // joined by Utility.CovertListToString.
                    string[] strArray = itemlist.ToArray().Select(x => Convert.ToString(x)).ToArray();
                    pv.RequiredProductVariantIds = Utility.CovertListToString(strArray);
                }
                collection.Add(pv);
            }
            
            
            return collection;
        }
    }
}
