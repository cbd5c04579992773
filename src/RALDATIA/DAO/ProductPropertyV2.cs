/*
 * In-memory catalogue index built from ProductDao when the class is first used. SORT_NAME_LIST
 * maps a typed key to a display name, PRODUCT_PROPERTIES_LIST maps the same kind of key to the set
 * of product IDs under it, and PRODUCT_LIST holds the products themselves. Keys take four shapes:
 * "S:branch-dept-sort-sub" for category levels with "n" filling unused levels, "P:n" for a price
 * band, "B:n" for a brand and "N:n" for a navigation property. The query methods walk these sets
 * back to the product records to build category menus and channel trees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using RALDATIA.Common;
using System.Web.Management;
using RALDATIA.Model;
using System.Linq;

namespace RALDATIA.DAO
{
    public class ProductPropertyV2
    {
        /// <summary>
        /// Category key; e.g. branch 1 and department 3, padded with "n", give "S:1-3-n-n".
        /// </summary>
        private static string sortFormate = "S:{0}-{1}-{2}-{3}";
        private static string priceFormate = "P:{0}";
        private static string brandFormate = "B:{0}";
        private static string navFormate = "N:{0}";

        public static IDictionary<string, ProductInfo> PRODUCT_LIST;
        public static IDictionary<string, string> SORT_NAME_LIST;
        public static IDictionary<string, HashSet<string>> PRODUCT_PROPERTIES_LIST;
        /// <summary>
        /// Runs LoadProductList before any static member is first used, so readers find the
        /// dictionaries populated.
        /// </summary>
        static ProductPropertyV2()
        {
            LoadProductList();
        }

        public static void LoadProductList()
        {
            // Both dictionaries are replaced rather than cleared, so a reload starts again from
            // the fixed names and rebuilds membership from scratch.
            PRODUCT_PROPERTIES_LIST = new Dictionary<string, HashSet<string>>();
            SORT_NAME_LIST = new Dictionary<string, string>();
            
			// Fixed names go in before the database ones; SetNavName and SetPriceSection use Add,
			// so registering the same ID twice would throw.
			SetNavName(0, "办公零食");
			SetNavName(1, "郊游美食");
			SetNavName(2, "养生饮食");
			SetNavName(3, "地方美食");
			SetNavName(4, "办公茶歇");
			SetNavName(5, "机关福利");

			// Names the all-products key S:n-n-n-n, which every product joins in
			// AddProductToSortCache.
			SetSortName("n", "n", "n", "n", "全部分类");

			SetPriceSection(1, "0-30元");
			SetPriceSection(2, "30-100元");
			SetPriceSection(3, "100-200元");
			SetPriceSection(4, "200元以上");
            

            // PRODUCT_LIST has to be loaded before LoadProductProperty, which iterates it to
            // attach images and index each product.
            PRODUCT_LIST = ProductDao.GetProductList();
			LoadProductProperty();
            LoadSort();

		}
		/// <summary>
		/// Fills PRODUCT_PROPERTIES_LIST: first an N: set per navigation property from the property
		/// rows, then, for each product in PRODUCT_LIST, its image list and its price, category and
		/// brand sets.
		/// </summary>
		public static void LoadProductProperty()
		{
			//加载商品属性信息
			DataTable propertyDt = ProductDao.GetProductProperty();
			if (propertyDt != null && propertyDt.Rows.Count > 0)
			{
				for (int i = 0; i < propertyDt.Rows.Count; i++)
				{
					string propName = propertyDt.Rows[i]["PROPERTY_NAME"].ToString();
					string propID = propertyDt.Rows[i]["PROPERTY_ID"].ToString();
					string productID = propertyDt.Rows[i]["PRODUCT_ID"].ToString();
					string navId = string.Format(navFormate, propID);
					// Property rows are indexed even when their product ID is not in PRODUCT_LIST;
					// GetNavSort and GetChannelSort skip such IDs when they look products up.
					AddProductToSortCache(navId, productID);
				}
			}

			//加载产品图片信息
			DataTable imgDt = ProductDao.GetProductImg();
			var imgList = GetImgDic(imgDt);

			foreach (var prod in PRODUCT_LIST.Values)
			{
				// Products without image rows keep whatever ImgList they were loaded with.
				if (imgList.ContainsKey(prod.ProductID))
				{
					prod.ImgList = imgList[prod.ProductID];
				}                
				AddProductToSortCache(prod);
			}
		}

		/// <summary>
		/// Groups image paths by product ID in row order; a null table gives an empty dictionary
		/// rather than null.
		/// </summary>
		protected static Dictionary<string, List<string>> GetImgDic(DataTable imgDt)
		{
			Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
			if (imgDt == null) return dic;
			for (int i = 0; i < imgDt.Rows.Count; i++)
			{
				string prodID = imgDt.Rows[i]["PRODUCT_ID"].ToString();
				string img = imgDt.Rows[i]["IMAGE"].ToString();
				if (!dic.ContainsKey(prodID))
				{
					dic.Add(prodID, new List<string>());
				}
				dic[prodID].Add(img);
			}
			return dic;
		}

        /// <summary>
        /// Returns null for an unknown ID; a null ID makes ContainsKey throw.
        /// </summary>
        public static ProductInfo GetProduct(string productID)
        {
            if (PRODUCT_LIST.ContainsKey(productID))
            {
                return PRODUCT_LIST[productID];
            }
            return null;
        }

        /// <summary>
        /// Loads display names for every category level and for brands. SetSortName keeps the first
        /// name for a key, so repeated rows do not overwrite it, while SetBrandName uses Add and so
        /// needs unique brand IDs.
        /// </summary>
        public static void LoadSort()
        {
            DataTable branchDt = ProductDao.GetBranch();
            for (int i = 0; i < branchDt.Rows.Count; i++)
            {
                string branchId = branchDt.Rows[i]["BRANCHID"].ToString();
                string branchName = branchDt.Rows[i]["BRANCH"].ToString();
                SetSortName(branchId, branchName);
            }

            DataTable sortDt = ProductDao.GetSort();
            for (int i = 0; i < sortDt.Rows.Count; i++)
            {
                string branchId = sortDt.Rows[i]["BRANCHID"].ToString();
                string deptId = sortDt.Rows[i]["DEPARTMENTID"].ToString();
                string sortId = sortDt.Rows[i]["SORTID"].ToString();
                string sortName = sortDt.Rows[i]["SORT"].ToString();
                SetSortName(branchId, deptId, sortId, sortName);
            }

            DataTable subSortDt = ProductDao.GetSubSort();
            for (int i = 0; i < subSortDt.Rows.Count; i++)
            {
                string branchId = subSortDt.Rows[i]["BRANCHID"].ToString();
                string deptId = subSortDt.Rows[i]["DEPARTMENTID"].ToString();
                string sortId = subSortDt.Rows[i]["SORTID"].ToString();
                string subId = subSortDt.Rows[i]["SORTSUBID"].ToString();
                string subName = subSortDt.Rows[i]["SORTSUB"].ToString();
                SetSortName(branchId, deptId, sortId, subId, subName);
            }

            DataTable departmentDt = ProductDao.GetDept();
            for (int i = 0; i < departmentDt.Rows.Count; i++)
            {
                string branchId = departmentDt.Rows[i]["BRANCHID"].ToString();
                string deptId = departmentDt.Rows[i]["DEPARTMENTID"].ToString();
                string deptName = departmentDt.Rows[i]["DEPARTMENT"].ToString();
                SetSortName(branchId, deptId, deptName);
            }

            DataTable brandDt = ProductDao.GetBrand();
            for (int i = 0; i < brandDt.Rows.Count; i++)
            {
                string id = brandDt.Rows[i]["BRANDID"].ToString();
                string name = brandDt.Rows[i]["BRAND"].ToString();
                SetBrandName(id, name);
            }
            
        }

        /// <summary>
        /// Maps a price to the band number used in P: keys: up to and including 30 is 1, below 100
        /// is 2, below 200 is 3, otherwise 4. E.g. 30 gives "1", 30.5 gives "2" and 200 gives "4".
        /// </summary>
        public static string GetPriceRang(ProductInfo prod)
        {
            string price = string.Empty;
            if (prod.Price <= 30)
            {
                price = "1";
            }
            else if (prod.Price < 100)
            {
                price = "2";
            }
            else if (prod.Price < 200)
            {
                price = "3";
            }
            else
            {
                price = "4";
            }
            return price;
        }

        private static void SetNavName(int id, string value)
        {
            string nav = string.Format(navFormate, id);
			SORT_NAME_LIST.Add(nav, value);
        }

		private static void SetPriceSection(int id, string value)
		{
			// Only the first format argument is used, so the key is "P:" plus the ID.
			string sort = string.Format(priceFormate, id, "n");
			SORT_NAME_LIST.Add(sort, value);
		}

        private static void SetBrandName(string id, string value)
        {
            string brand = string.Format(brandFormate, id);
			
			SORT_NAME_LIST.Add(brand, value);
        }

        public static string GetSortName(string sid)
        {
            // Callers pass the key without its prefix; e.g. "1-3-n-n" finds the name stored under
            // "S:1-3-n-n".
            sid = "S:" + sid;
            if (SORT_NAME_LIST.ContainsKey(sid)) 
				return SORT_NAME_LIST[sid];
            else 
				return null;
        }
        public static string GetNavName(string nid)
        {
            var nav = string.Format(navFormate, nid);
            if (SORT_NAME_LIST.ContainsKey(nav))
                return SORT_NAME_LIST[nav];
            else
                return null;
        }
        public static string GetPriceSectionName(string pid)
        {
            var price = string.Format(priceFormate, pid);
            if (SORT_NAME_LIST.ContainsKey(price))
                return SORT_NAME_LIST[price];
            else
                return null;
        }

        /// <summary>
        /// These overloads pad missing levels with "n", so a branch name lands on S:branch-n-n-n
        /// and a department on S:branch-dept-n-n, the same keys AddProductToSortCache builds.
        /// </summary>
        private static void SetSortName(string branchID, string value)
        {
            SetSortName(branchID, "n", "n", "n", value);
        }

        private static void SetSortName(string branceID, string deptID, string value)
        {
            SetSortName(branceID, deptID, "n", "n", value);
        }


        private static void SetSortName(string branchID, string deptID, string sortID, string value)
        {
            SetSortName(branchID, deptID, sortID, "n", value);
        }

        private static void SetSortName(string branchID, string deptID, string sortID, string subID, string value)
        {
            string sort = string.Format(sortFormate, branchID, deptID, sortID, subID);
            // First name wins; a later row with the same key is ignored rather than throwing.
            if (!SORT_NAME_LIST.ContainsKey(sort))
            {
                SORT_NAME_LIST.Add(sort, value);
            }
        }


        private static void AddProductToSortCache(string sortID, string productID)
        {
            // Creates the set on first use; the HashSet ignores a product added to the same key
            // twice.
            if (!PRODUCT_PROPERTIES_LIST.ContainsKey(sortID))
            {
                PRODUCT_PROPERTIES_LIST.Add(sortID, new HashSet<string>());
            }
			
            PRODUCT_PROPERTIES_LIST[sortID].Add(productID);
        }

        private static void AddProductToPriceSection(ProductInfo product)
        {
            var rang = GetPriceRang(product);
			var key = string.Format(priceFormate, rang);


            AddProductToSortCache(key, product.ProductID);
        }

        /// <summary>
        /// Indexes one product under seven keys. E.g. branch 1, department 3, sort 12, sub-sort 5,
        /// brand 8 and price 45 give P:2, S:n-n-n-n, S:1-n-n-n, S:1-3-n-n, S:1-3-12-n, S:1-3-12-5
        /// and B:8.
        /// </summary>
        private static void AddProductToSortCache(ProductInfo product)
        {
            string price = GetPriceRang(product);
            string priceSort = string.Format(priceFormate, price);
            string branceID = product.BranchID.ToString();
            string deptID = product.DepartmentID.ToString();
            string sortID = product.SortID.ToString();
            string sortSubID = product.SortSubID.ToString();

            string navSort = string.Format(sortFormate, branceID, "n", "n", "n");
            string deptSort = string.Format(sortFormate, branceID, deptID, "n", "n");
            string sidSort = string.Format(sortFormate, branceID, deptID, sortID, "n");
            string ssidSort = string.Format(sortFormate, branceID, deptID, sortID, sortSubID);
            string totalSort = string.Format(sortFormate, "n", "n", "n", "n");

			var brandKey = string.Format(brandFormate, product.BrandID);
            string productID = product.ProductID;
            AddProductToSortCache(priceSort, productID);
            AddProductToSortCache(totalSort, productID);
            AddProductToSortCache(navSort, productID);
            AddProductToSortCache(deptSort, productID);
            AddProductToSortCache(sidSort, productID);
            AddProductToSortCache(ssidSort, productID);
            AddProductToSortCache(brandKey, productID);
        }

        /// <summary>
        /// Builds a two-level department and sort menu for the products under one key, formed as
        /// the upper-cased sort plus ":" plus value; e.g. ("n", "2") reads N:2. "DEPT" lists
        /// [deptKey, departmentName] pairs in first-seen order, and each "DEPT:" + deptKey entry
        /// lists that department's [sortKey, sortName] pairs. The keys carry no "S:" prefix,
        /// matching what GetSortName expects. An unknown key yields only an empty "DEPT" list.
        /// </summary>
        public static Dictionary<string, List<string[]>> GetNavSort(string sort, string value)
        {
            Dictionary<string, List<string[]>> dic = new Dictionary<string, List<string[]>>();
            dic.Add("DEPT", new List<string[]>());
            
            HashSet<string> hashDept = new HashSet<string>();

            if (PRODUCT_PROPERTIES_LIST.ContainsKey(sort.ToUpper() + ":" + value))
            {
                var prodIdList = PRODUCT_PROPERTIES_LIST[sort.ToUpper() + ":" + value];
                foreach (string id in prodIdList)
                {

                    if (!PRODUCT_LIST.ContainsKey(id)) continue;
                    
                    var prod = PRODUCT_LIST[id];
                    // Products in branch 2 and products that are off sale are left out of the
                    // menu.
                    if (prod.BranchID == 2 || !prod.IsOnSale) continue;

                    var deptkey = string.Format("{0}-{1}-{2}-{3}", prod.BranchID, prod.DepartmentID, "n", "n");
                    var sortkey = string.Format("{0}-{1}-{2}-{3}", prod.BranchID, prod.DepartmentID, prod.SortID, "n");
                    // hashDept records department and sort keys alike, so each department and each
                    // sort is listed once.
                    if (!hashDept.Contains(deptkey))
                    {
                        dic["DEPT"].Add(new string[] { deptkey, prod.DepartmentName });
                        dic.Add("DEPT:" + deptkey, new List<string[]>());
                        hashDept.Add(deptkey);
                    }

                    if (!hashDept.Contains(sortkey))
                    {
                        dic["DEPT:" + deptkey].Add(new string[] { sortkey, prod.SortName });
                        hashDept.Add(sortkey);
                    }
                }

				
            }
			
            return dic;
        }

        /// <summary>
        /// Lists the distinct sub-sorts within the product's own sort as ProdProperty entries keyed
        /// "branch-dept-sort-sub" with the sub-sort name. Null comes back for a null product or a
        /// sort with no set; otherwise the list may be empty.
        /// </summary>
        public static List<ProdProperty> GetProductSort(ProductInfo prod)
        {
            if (prod == null) return null;

            var key = string.Format(sortFormate, prod.BranchID, prod.DepartmentID, prod.SortID, "n");

            if (!PRODUCT_PROPERTIES_LIST.ContainsKey(key)) return null;
            var prodIdList = PRODUCT_PROPERTIES_LIST[key];
            if (prodIdList == null) return null;
            List<ProdProperty> list = new List<ProdProperty>();

            HashSet<string> hashSort = new HashSet<string>();

            foreach (string id in prodIdList)
            {

                // Products are fetched through Business.Product.GetProductFromCache, which reads
                // ProductProperty's cache rather than PRODUCT_LIST and returns null for products
                // missing there or off sale.
                var pr = Business.Product.GetProductFromCache(id);
                if (pr == null) continue;
                var sort = string.Format("{0}-{1}-{2}-{3}", pr.BranchID, pr.DepartmentID, pr.SortID, pr.SortSubID);
                if (!hashSort.Contains(sort))
                {
                    list.Add(new ProdProperty(sort, pr.SortSubName));
                    hashSort.Add(sort);
                }
            }
            hashSort.Clear();
            return list;
        }

        /// <summary>
        /// Groups the products under key sort + ":" + Id by sort level, mapping each sort-level key
        /// to a SortedSet of its sub-sort keys, plus "root" mapped to all the sort-level keys.
        /// Unlike GetNavSort, the prefix is not upper-cased and off-sale products are kept.
        /// SortedSet orders keys as strings, so "1-10-3-n" comes before "1-2-3-n".
        /// </summary>
        public static Dictionary<string, SortedSet<string>> GetChannelSort(string sort, string Id)
        {
            Dictionary<string, SortedSet<string>> chanList = new Dictionary<string, SortedSet<string>>();
            SortedSet<string> sortList = new SortedSet<string>();
            string key = sort + ":" + Id;
            if (PRODUCT_PROPERTIES_LIST.ContainsKey(key))
            {
                var prodIdList = PRODUCT_PROPERTIES_LIST[key];

                foreach (string id in prodIdList)
                {
                    if (!PRODUCT_LIST.ContainsKey(id)) continue;
                    var prod = PRODUCT_LIST[id];
                    var sortkey = string.Format("{0}-{1}-{2}-{3}", prod.BranchID, prod.DepartmentID, prod.SortID, "n");
                    var ssortkey = string.Format("{0}-{1}-{2}-{3}", prod.BranchID, prod.DepartmentID, prod.SortID, prod.SortSubID);

                    if (!sortList.Contains(sortkey))
                    {
                        SortedSet<string> productList = new SortedSet<string>();
                        sortList.Add(sortkey);
                        chanList.Add(sortkey, productList);
                    }

                    if (!chanList[sortkey].Contains(ssortkey))
                    {
                        chanList[sortkey].Add(ssortkey);
                    }

                }
            }
            // "root" is added even when the key has no set, so callers always find it, possibly
            // empty.
            chanList.Add("root", sortList);
            return chanList;
        }
    }
}
