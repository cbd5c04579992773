/*
 * Builds static in-memory indexes of products for listing and navigation pages. LoadProductList
 * replaces the shared static dictionaries and fills the fixed navigation and price-band names. It
 * then loads the products and calls LoadProductProperty, which files product IDs under property,
 * price, brand and category keys, and LoadSort, which fills the category and brand name lookups.
 * The lookup and paging methods only read these dictionaries, so they throw NullReferenceException
 * if called before LoadProductList has run. PRODUCT_PROPERTIES_LIST is the central index: each key
 * names a filter and maps to the set of product IDs that match it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.Business;
using System.Data;

namespace RALDATIA.DAO
{
    /// <summary>
    /// v9 显示列表操作
    /// </summary>
    public class ProductProperty
    {
        /// <summary>
        /// 品牌列表集合
        /// </summary>
        public static IDictionary<string, string> PROPERTY_BRAND_LIST = null;
        /// <summary>
        /// 分类属性列表集合
        /// </summary>
        public static IDictionary<string, string> PROPERTY_SORT_LIST = null;
        /// <summary>
        /// 分类与子分类缓存
        /// </summary>
        public static IDictionary<string, HashSet<string>> SORT_LIST = null;

        /// <summary>
        /// 导航列表
        /// </summary>
        public static IDictionary<string, string> NAV_LIST = null;
        /// <summary>
        /// 产品属性索引列表
        /// </summary>
        public static IDictionary<string, HashSet<string>> PRODUCT_PROPERTIES_LIST = null;
        /// <summary>
        /// 产品列表
        /// </summary>
        public static IDictionary<string, ProductInfo> PRODUCT_LIST = null;

        static ProductProperty()
        {
        }

        public ProductProperty()
        {

        }

        /// <summary>
        /// 索引产品属性，库存以不为零的为有效产品
        /// </summary>
        public static void LoadProductList()
        {

            // New dictionaries replace the old ones rather than being cleared, so each load starts
            // empty and re-adding the fixed entries below cannot hit duplicate keys.
            SORT_LIST = new Dictionary<string, HashSet<string>>();
            PROPERTY_SORT_LIST = new Dictionary<string, string>();
            NAV_LIST = new Dictionary<string, string>();
            PROPERTY_BRAND_LIST = new Dictionary<string, string>();
            NAV_LIST.Add("0", "办公零食");
            NAV_LIST.Add("1", "郊游美食");
            NAV_LIST.Add("2", "养生饮食");
            NAV_LIST.Add("3", "地方美食");
            NAV_LIST.Add("4", "办公茶歇");
            NAV_LIST.Add("5", "机关福利");
            PROPERTY_SORT_LIST.Add("n0", "办公室零食");
            PROPERTY_SORT_LIST.Add("p1", "0-30元");
            PROPERTY_SORT_LIST.Add("p2", "30-100元");
            PROPERTY_SORT_LIST.Add("p3", "100-200元");
            PROPERTY_SORT_LIST.Add("p4", "200元以上");
            // PRODUCT_LIST must be assigned before LoadProductProperty, which iterates its values
            // and fills SORT_LIST. LoadSort must come after the resets above because it only adds
            // into PROPERTY_SORT_LIST and PROPERTY_BRAND_LIST, and a second LoadSort without a
            // reset would throw on duplicate keys.
            PRODUCT_LIST = ProductDao.GetProductList(true);
            LoadProductProperty();
            LoadSort();
        }

        public static void LoadProductProperty()
        {
            // Builds the index in two passes: first the database property rows, then keys derived
            // from each product. The second pass also fills SORT_LIST through AddSortCache, so
            // SORT_LIST must already exist.
            PRODUCT_PROPERTIES_LIST = new Dictionary<string, HashSet<string>>();
            DataTable propertyDt = ProductDao.GetProductProperty();
            if (propertyDt != null && propertyDt.Rows.Count > 0)
            {
                for (int i = 0; i < propertyDt.Rows.Count; i++)
                {
                    string propertyName = propertyDt.Rows[i]["PROPERTY_NAME"].ToString();
                    string propertyId = propertyDt.Rows[i]["PROPERTY_ID"].ToString();
                    string prodId = propertyDt.Rows[i]["PRODUCT_ID"].ToString();
                    // Database properties are keyed "NAME:ID"; the keys built below
                    // ("RALDATIA:ALL", "PRICE:", "BRAND:", "SORT:") share this dictionary and rely
                    // on not colliding with them.
                    string key = propertyName + ":" + propertyId;
                    // Rows with the same NAME:ID accumulate into one set, and a product listed
                    // twice for that key is stored once because the set is a HashSet.
                    if (!PRODUCT_PROPERTIES_LIST.ContainsKey(key))
                    {
                        PRODUCT_PROPERTIES_LIST.Add(key, new HashSet<string>());
                    }
                    PRODUCT_PROPERTIES_LIST[key].Add(prodId);
                }
            }
            DataTable imgDt = ProductDao.GetProductImg();
            Dictionary<string, List<string>> prodImgDic = GetImgDic(imgDt);
            // Add throws if the property table already produced a "RALDATIA:ALL" key.
            PRODUCT_PROPERTIES_LIST.Add("RALDATIA:ALL", new HashSet<string>());
            foreach (ProductInfo prod in PRODUCT_LIST.Values)
            {
                PRODUCT_PROPERTIES_LIST["RALDATIA:ALL"].Add(prod.ProductID);
                // The band comes from GetPriceRang, so a product priced 45 lands under "PRICE:p2".
                string priceLevel = GetPriceRang(prod);
                string key = "PRICE:" + priceLevel;
                if (!PRODUCT_PROPERTIES_LIST.ContainsKey(key))
                {
                    PRODUCT_PROPERTIES_LIST.Add(key, new HashSet<string>());
                }
                PRODUCT_PROPERTIES_LIST[key].Add(prod.ProductID);
                // Products with no image rows keep whatever ImgList they already had.
                if (prodImgDic.ContainsKey(prod.ProductID))
                {
                    prod.ImgList = prodImgDic[prod.ProductID];
                }
                key = "BRAND:" + prod.BrandID;
                if (!PRODUCT_PROPERTIES_LIST.ContainsKey(key))
                {
                    PRODUCT_PROPERTIES_LIST.Add(key, new HashSet<string>());
                }
                PRODUCT_PROPERTIES_LIST[key].Add(prod.ProductID);
                // Each product is filed under its branch, department, sort and sub-sort IDs with
                // the same "SORT:" prefix, so one lookup can list the products at any category
                // level.
                AddProductToSort(prod.BranchID.ToString(), prod.ProductID);
                AddProductToSort(prod.FullDept, prod.ProductID);
                AddProductToSort(prod.FullSortID, prod.ProductID);
                AddProductToSort(prod.FullSortSubID, prod.ProductID);
                AddSortCache(prod);
            }
        }

        /// <summary>
        /// Adds one product ID to the "SORT:" set for a category ID, creating the set the first
        /// time that ID is seen.
        /// </summary>
        protected static void AddProductToSort(string sort, string prodid)
        {
            string key = "SORT:" + sort;
            if (!PRODUCT_PROPERTIES_LIST.ContainsKey(key))
            {
                PRODUCT_PROPERTIES_LIST.Add(key, new HashSet<string>());
            }
            PRODUCT_PROPERTIES_LIST[key].Add(prodid);
        }

        protected static void AddSortCache(ProductInfo prod)
        {
            string branch = prod.BranchID.ToString();
            string dept = prod.FullDept;
            string sort = prod.FullSortID;
            string subsort = prod.FullSortSubID;
            // Each new child is registered both in its parent's set and as its own key, so the
            // next level can hang off it. The check against the parent's set adds a child only the
            // first time it appears under that parent.
            if (!SORT_LIST.ContainsKey(branch))
            {
                SORT_LIST.Add(branch, new HashSet<string>());
            }
            if (!SORT_LIST[branch].Contains(dept))
            {
                SORT_LIST[branch].Add(dept);
                SORT_LIST.Add(dept, new HashSet<string>());
            }
            if (!SORT_LIST[dept].Contains(sort))
            {
                SORT_LIST[dept].Add(sort);
                SORT_LIST.Add(sort, new HashSet<string>());
            }
            // Sub-sorts are leaves: they join their sort's set but get no key of their own.
            if (!SORT_LIST[sort].Contains(subsort))
            {
                SORT_LIST[sort].Add(subsort);
            }
        }

        protected static Dictionary<string, List<string>> GetImgDic(DataTable imgDt)
        {
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
            // A null table yields an empty dictionary. Otherwise each product's images are kept in
            // table row order.
            if (imgDt == null) return dic;
            for (int i = 0; i < imgDt.Rows.Count; i++)
            {
                string prodId = imgDt.Rows[i]["PRODUCT_ID"].ToString();
                string img = imgDt.Rows[i]["IMAGE"].ToString();
                if (!dic.ContainsKey(prodId))
                {
                    dic.Add(prodId, new List<string>());
                }
                dic[prodId].Add(img);
            }
            return dic;
        }

        /// <summary>
        /// Returns null for an unknown ID. A null ID makes Dictionary.ContainsKey throw
        /// ArgumentNullException.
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
        /// 获取多个产品
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="pageSize">产品个数</param>
        /// <param name="rowsCount">总个数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns></returns>
        public static List<ProductInfo> GetProducList(int index, int pageSize, out int rowsCount, out int pageCount)
        {
            // The outputs are zeroed first, so the invalid-argument return reports 0 rows and 0
            // pages.
            rowsCount = 0;
            pageCount = 0;
            if (pageSize <= 0 || index < 0) return null;

            rowsCount = PRODUCT_LIST.Count;
            pageCount = Utility.GetPageCount(rowsCount, pageSize);

            // The index is zero-based. If GetPageCount gives 3 for 25 rows at pageSize 10, index 0
            // takes GetRange(0, 10) and index 1 takes GetRange(10, 10). Index 2 is the last page
            // and takes GetRange(20, 5), and index 3 returns null.
            if (index > pageCount - 1)
            {
                return null;
            }
            else if (index == pageCount - 1)
            {
                // The last page takes only the remaining rows, so GetRange does not run past the
                // end of the list.
                return PRODUCT_LIST.Values.ToList().GetRange(index * pageSize, rowsCount - index * pageSize);
            }

            return PRODUCT_LIST.Values.ToList().GetRange(index * pageSize, pageSize);
        }

        /// <summary>
        /// 获取分类属性
        /// </summary>
        public static void LoadSort()
        {
            // Each Add throws ArgumentException on a key that is already present, including the
            // fixed "n0" and "p1" to "p4" entries added by LoadProductList.
            DataTable branchDt = ProductDao.GetBranch();
            for (int i = 0; i < branchDt.Rows.Count; i++)
            {
                string branchID = branchDt.Rows[i]["BRANCHID"].ToString();
                string branch = branchDt.Rows[i]["BRANCH"].ToString();
                PROPERTY_SORT_LIST.Add(branchID, branch);
            }

            DataTable sortDt = ProductDao.GetSort();
            for (int i = 0; i < sortDt.Rows.Count; i++)
            {
                string branchID = sortDt.Rows[i]["BRANCHID"].ToString();
                string deptsortID = sortDt.Rows[i]["DEPARTMENTID"].ToString();
                string sortID = sortDt.Rows[i]["SORTID"].ToString();
                string sort = sortDt.Rows[i]["SORT"].ToString();
                // Sort names are keyed "branch.dept.sort", so branch 1, department 2, sort 3 gives
                // "1.2.3". Departments below use "1.2", so the three levels share
                // PROPERTY_SORT_LIST without overlapping as long as the IDs contain no dots.
                PROPERTY_SORT_LIST.Add(branchID + "." + deptsortID + "." + sortID, sort);
            }

            DataTable deptDt = ProductDao.GetDept();
            for (int i = 0; i < deptDt.Rows.Count; i++)
            {
                string branchID = deptDt.Rows[i]["BRANCHID"].ToString();
                string deptsortID = deptDt.Rows[i]["DEPARTMENTID"].ToString();
                string dept = deptDt.Rows[i]["DEPARTMENT"].ToString();
                PROPERTY_SORT_LIST.Add(branchID + "." + deptsortID, dept);
            }

            DataTable brandDt = ProductDao.GetBrand();
            for (int i = 0; i < brandDt.Rows.Count; i++)
            {
                string brandID = brandDt.Rows[i]["BRANDID"].ToString();
                string brand = brandDt.Rows[i]["BRAND"].ToString();
                PROPERTY_BRAND_LIST.Add(brandID, brand);
            }
        }

        public static Dictionary<string, List<ProdProperty>> GetNavSort(string sort, string value)
        {
            // Builds two-level navigation for the products that match one filter. The sort
            // argument is upper-cased and joined to value, so ("brand", "12") reads "BRAND:12".
            // The result has a "DEPT" list naming each department once, plus a "DEPT:" list per
            // department holding its sorts. An unknown key returns only an empty "DEPT" list.
            Dictionary<string, List<ProdProperty>> navDic = new Dictionary<string, List<ProdProperty>>();
            navDic.Add("DEPT", new List<ProdProperty>());
            HashSet<string> hashDept = new HashSet<string>();
            if (PRODUCT_PROPERTIES_LIST.ContainsKey(sort.ToUpper() + ":" + value))
            {
                foreach (string prodid in PRODUCT_PROPERTIES_LIST[sort.ToUpper() + ":" + value])
                {
                    // Index entries whose product is missing from PRODUCT_LIST are skipped.
                    if (!PRODUCT_LIST.ContainsKey(prodid)) continue;
                    ProductInfo prod = PRODUCT_LIST[prodid];
                    string dept = prod.FullDept;
                    string subDept = prod.FullSortID;
                    // One set tracks both the department IDs and the sort IDs already emitted, so
                    // each appears only once in the result.
                    if (!hashDept.Contains(dept))
                    {
                        navDic["DEPT"].Add(new ProdProperty(dept, prod.DepartmentName));
                        navDic.Add("DEPT:" + dept, new List<ProdProperty>());
                        hashDept.Add(prod.FullDept);
                    }
                    if (!hashDept.Contains(subDept))
                    {
                        navDic["DEPT:" + dept].Add(new ProdProperty(subDept, prod.SortName));
                        hashDept.Add(subDept);
                    }
                }
            }
            return navDic;
        }

        public static Dictionary<string, List<ProdProperty>> GetNavSort(string nav)
        {
            // Groups products the same way as the other overload, but nav is used as the whole
            // index key. An absent key makes the indexer throw KeyNotFoundException instead of
            // returning an empty result.
            Dictionary<string, List<ProdProperty>> navDic = new Dictionary<string, List<ProdProperty>>();
            navDic.Add("DEPT", new List<ProdProperty>());
            HashSet<string> hashDept = new HashSet<string>();
            foreach (string prodid in PRODUCT_PROPERTIES_LIST[nav])
            {
                if (!PRODUCT_LIST.ContainsKey(prodid)) continue;
                ProductInfo prod = PRODUCT_LIST[prodid];
                string dept = prod.FullDept;
                string subDept = prod.FullSortID;
                if (!hashDept.Contains(dept))
                {
                    navDic["DEPT"].Add(new ProdProperty(dept, prod.DepartmentName));
                    navDic.Add("DEPT:" + dept, new List<ProdProperty>());
                    hashDept.Add(prod.FullDept);
                }
                if (!hashDept.Contains(subDept))
                {
                    navDic["DEPT:" + dept].Add(new ProdProperty(subDept, prod.SortName));
                    hashDept.Add(subDept);
                }
            }
            return navDic;
        }

        public static string GetPropertyName(string propertyID)
        {
            // All three name lookups return null for a null or unknown ID instead of throwing.
            if (propertyID == null) return null;
            if (PROPERTY_SORT_LIST.ContainsKey(propertyID))
            {
                return PROPERTY_SORT_LIST[propertyID];
            }
            return null;
        }

        public static string GetBrandName(string brandID)
        {
            if (brandID == null) return null;
            if (PROPERTY_BRAND_LIST.ContainsKey(brandID))
            {
                return PROPERTY_BRAND_LIST[brandID];
            }
            return null;
        }

        public static string GetNavName(string navID)
        {
            if (navID == null) return null;
            if (NAV_LIST.ContainsKey(navID))
            {
                return NAV_LIST[navID];
            }
            return null;
        }

        /// <summary>
        /// 获取某产品的价格区间
        /// </summary>
        /// <param name="prod"></param>
        /// <returns></returns>
        public static string GetPriceRang(ProductInfo prod)
        {
            // The bands match the p1 to p4 names set in LoadProductList. A price of 30 or less is
            // p1, above 30 and below 100 is p2, from 100 up to below 200 is p3, and 200 or more is
            // p4. So 30 gives p1 and 100 gives p3.
            string propertyId = string.Empty;
            if (prod.Price <= 30)
                propertyId = "p1";
            else if (prod.Price < 100)
            {
                propertyId = "p2";
            }
            else if (prod.Price < 200)
            {
                propertyId = "p3";
            }
            else
            {
                propertyId = "p4";
            }
            return propertyId;
        }

        public static List<ProdProperty> GetProductSort(string sortID)
        {
            // Lists the distinct sub-sorts, with their names, of the products filed under a
            // category ID, in the order first met. Products are fetched through
            // Product.GetProductFromCache, not PRODUCT_LIST. Returns null when there is no "SORT:"
            // entry for the ID.
            if (!PRODUCT_PROPERTIES_LIST.ContainsKey("SORT:" + sortID)) return null;
            HashSet<string> sortList = PRODUCT_PROPERTIES_LIST["SORT:" + sortID];
            if (sortList == null) return null;
            List<ProdProperty> list = new List<ProdProperty>();
            HashSet<string> hashSort = new HashSet<string>();
            foreach (string prodid in sortList)
            {
                ProductInfo prod = Product.GetProductFromCache(prodid, true);
                if (prod == null) continue;
                string subID = prod.FullSortSubID;
                if (!hashSort.Contains(subID))
                {
                    list.Add(new ProdProperty(subID, prod.SortSubName));
                    hashSort.Add(subID);
                }
            }
            hashSort.Clear();
            return list;
        }

        public static List<ProdProperty> GetProductDept(string deptID)
        {
            // Works like GetProductSort one level up, returning distinct sort IDs with their
            // names. The "DEPT:" key it needs exists only if LoadProductProperty met a property
            // row named DEPT; otherwise this returns null.
            if (!PRODUCT_PROPERTIES_LIST.ContainsKey("DEPT:" + deptID)) return null;
            HashSet<string> sortList = PRODUCT_PROPERTIES_LIST["DEPT:" + deptID];
            if (sortList == null) return null;
            List<ProdProperty> list = new List<ProdProperty>();
            HashSet<string> hashSort = new HashSet<string>();
            foreach (string prodid in sortList)
            {
                ProductInfo prod = Product.GetProductFromCache(prodid, true);
                if (prod == null) continue;
                string subID = prod.FullSortID;
                if (!hashSort.Contains(subID))
                {
                    list.Add(new ProdProperty(subID, prod.SortName));
                    hashSort.Add(subID);
                }
            }
            hashSort.Clear();
            return list;
        }
    }
}
