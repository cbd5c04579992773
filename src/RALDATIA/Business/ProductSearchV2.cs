/*
 * Narrows a product catalogue to the items that match a set of property filters and an optional
 * full-text keyword. It then serves that result sorted, paged and summarised into facets. A caller
 * sets the keyword and filters with AddKeyword and AddQuery, runs ExcuteSearch, and then reads
 * pages through GetSearchResult and facet groups through GetSort. ExcuteSearch intersects the
 * product-ID sets from ProductPropertyV2 with the Sphinx keyword hits. LoadProductInfo turns the
 * surviving IDs into ProductInfo objects in ProductList, which every later call reads and sorts in
 * place.
 */
using RALDATIA.DAO;
using RALDATIA.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SphinxSearchApi;

namespace RALDATIA.Business
{
    /// <summary>
    /// ProductSearchV2
    /// </summary>
    public class ProductSearchV2
    {
        /// <summary>
        /// All collections start empty, so GetSort called before any search returns three empty
        /// groups instead of failing on a null list.
        /// </summary>
        public ProductSearchV2()
        {
            queryList = new Dictionary<string, string>();
            resultProdList = new List<string>();
            ProductList = new List<ProductInfo>();
        }

        // 搜索关键词
        private string keyWord;
        // 保存page传来的搜索条件
        private Dictionary<string, string> queryList;

        // 保存符合搜索条件的产品list
        private List<string> resultProdList;
        // 保存产品数量
        private int rowsCount;
        // 保存页数
        private int pageCount;
        // 存储 productionList
        private List<ProductInfo> ProductList;

        /// <summary>
        /// 获取本次搜索产品页数
        /// </summary>
        public int PageCount
        {
            // Only the paging GetSearchResult assigns this, so it stays zero until a page has been
            // requested.
            get { return pageCount; }
            private set { pageCount = value; }
        }

        /// <summary>
        /// 获取本次搜索产品数
        /// </summary>
        public int RowsCount
        {
            get { return rowsCount; }
            private set { rowsCount = value; }
        }

        #region 前端页面调用方法

        /// <summary>
        /// 添加搜索关键词
        /// </summary>
        /// <param name="keyWord"></param>
        public void AddKeyword(string keyWord)
        {
            // A null keyword skips the full-text step in ExcuteSearch, while any non-null value is
            // sent as a query to the search server.
            this.keyWord = keyWord;
        }

        /// <summary>
        /// 添加搜索条件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddQuery(string key, string value)
        {
            // Indexer assignment replaces an earlier value for the same key instead of throwing,
            // so each property filters on a single value.
            queryList[key] = value;
        }

        /// <summary>
        /// 执行搜索将结果放入resultProdList表
        /// </summary>
        public void ExcuteSearch()
        {
            List<string> resultList = new List<string>();
            List<HashSet<string>> hsList = new List<HashSet<string>>();
            
            // These track the smallest set seen so far, so that the intersection below starts from
            // the fewest candidates.
            int minResCount = int.MaxValue;
            int minResIndex = 0;
            
            foreach (KeyValuePair<string, string> entry in queryList)
            {
                // Filters are looked up as "key:value", so AddQuery("brand", "12") is looked up as
                // "brand:12".
                string keyStr = entry.Key + ":" + entry.Value;

                // An unknown key:value pair ends the search at once and leaves ProductList as it
                // was, so no new products are loaded.
                if (!ProductPropertyV2.PRODUCT_PROPERTIES_LIST.ContainsKey(keyStr))
                    return;
                HashSet<string> hs = ProductPropertyV2.PRODUCT_PROPERTIES_LIST[keyStr];
                if (minResCount > hs.Count)
                {
                    minResCount = hs.Count;
                    // hsList.Count before the Add is the index this set is about to take.
                    minResIndex = hsList.Count;
                }
                hsList.Add(hs);
            }

            if (keyWord != null)
            {
                HashSet<string> hs = GetSearchResult(keyWord);
                // A keyword with no hits likewise ends the search with no products loaded.
                if (hs.Count == 0)
                    return;
                if (hs.Count < minResCount)
                {
                    minResCount = hs.Count;
                    minResIndex = hsList.Count;
                }
                hsList.Add(hs);
            }

            // The smallest set becomes the candidate list; for set sizes 50, 3 and 200, the
            // three-element set is copied, so only three IDs are checked against the others.
            resultList = hsList[minResIndex].ToList();

            // The starting set is removed so that it is not tested against itself.
            hsList.RemoveAt(minResIndex);

            for (int j = 0; j < hsList.Count; j++)
            {
                for (int i = 0; i < resultList.Count; i++)
                {
                    if (!hsList[j].Contains(resultList[i]))
                    {
                        // Stepping i back after RemoveAt makes the loop revisit the slot the next
                        // element shifted into; without it, that element would escape the check.
                        resultList.RemoveAt(i--);
                    }
                }
            }


            // The remaining IDs are exactly those present in every filter set and in the keyword
            // set.
            resultProdList = resultList;

            // 装载产品信息
            LoadProductInfo();
        }

        /// <summary>
        /// 根据查询条件返回搜索结果并计算页数
        /// </summary>
        /// <param name="index">页码</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="sortBy">排序依据</param>
        /// <param name="rowsCount">Out 产品总数</param>
        /// <param name="pageCount">Out 产品页数</param>
        /// <returns>产品list</returns>
        public List<ProductInfo> GetSearchResult(int index, int pageSize, int sortBy, out int rowsCount, out int pageCount)
        {
            rowsCount = 0;
            pageCount = 0;
            // A negative page index or a non-positive page size returns null, with both out counts
            // left at zero.
            if (pageSize <= 0 || index < 0)
                return null;

            rowsCount = ProductList.Count;
            RowsCount = rowsCount;
            pageCount = Utility.GetPageCount(rowsCount, pageSize);
            PageCount = pageCount;
            // This sorts ProductList itself, so the order chosen here persists for later calls
            // until the next sort.
            List<ProductInfo> productList = GetProductSortList(sortBy);

            // Page indexes are zero-based, and a page past the last returns null even though the
            // counts have already been set.
            if (index > pageCount - 1)
            {
                return null;
            }
            // With 25 products, pageSize 10 and index 2, start is 20; since 25 is not greater than
            // 30, count is 25 - 20 = 5, which gives the short last page.
            int start = index * pageSize;
            int count = productList.Count > start + pageSize ? pageSize
                : productList.Count - start;
            return productList.GetRange(start, count);
        }

        /// <summary>
        /// 为不排序顺序的productList重排序
        /// </summary>
        /// <param name="sortIndex"></param>
        /// <returns></returns>
        private List<ProductInfo> GetProductSortList(int sortIndex)
        {
            // List.Sort is not stable, so products that compare equal, such as those with the same
            // click count, may change their relative order between calls.
            Comparison<ProductInfo> comparison = GetProductCompare(sortIndex);
            ProductList.Sort(comparison);
            
            return ProductList;
        }

        /// <summary>
        /// Builds facet groups from the loaded products under the keys brand, price and sort; in
        /// each group, the first product that produces a key supplies its display name.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetSort()
        {
            Dictionary<string, Dictionary<string, string>> dict = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> brand_dict = new Dictionary<string, string>();
            Dictionary<string, string> price_dict = new Dictionary<string, string>();
            Dictionary<string, string> sort_dict = new Dictionary<string, string>();

            for (int i = 0; i < ProductList.Count; i++)
            {
                ProductInfo product = ProductList[i];
                if (!brand_dict.ContainsKey(product.BrandID.ToString()))
                {
                    brand_dict.Add(product.BrandID.ToString(), product.BrandName);
                }

                // The category key joins the branch, department, sort and sub-sort IDs with
                // hyphens, so the same sub-sort ID under different parents stays a separate entry.
                string sortKey = product.BranchID + "-" + product.DepartmentID + "-" + product.SortID + "-" + product.SortSubID;
                if (!sort_dict.ContainsKey(sortKey))
                {
                    sort_dict.Add(sortKey, product.SortSubName);
                }

                
                // Only the first product that falls in a price range triggers the section-name
                // lookup for that range.
                string priceRang = ProductPropertyV2.GetPriceRang(product);
                if (!price_dict.ContainsKey(priceRang))
                {
                    string priceSectionName = ProductPropertyV2.GetPriceSectionName(priceRang);
                    price_dict.Add(priceRang, priceSectionName);
                }
            }

            dict.Add("brand", brand_dict);
            dict.Add("price", price_dict);
            dict.Add("sort", sort_dict);

            return dict;
        }

        private Comparison<ProductInfo> GetProductCompare(int sortIndex)
        {
            // 1 orders by clicks descending, 2 by price ascending and 3 by newest AddDate first;
            // any other value falls back to clicks descending.
            switch (sortIndex)
            {
                case 1:
                    return new Comparison<ProductInfo>(CompareProductByClickDesc);
                case 2:
                    return new Comparison<ProductInfo>(CompareProductByPriceAsc);
                case 3:
                    return new Comparison<ProductInfo>(CompareProductByTimeDesc);
                default:
                    return new Comparison<ProductInfo>(CompareProductByClickDesc);
            }
        }


        private static int CompareProductByPriceDesc(ProductInfo a, ProductInfo b)
        {
            // The Desc comparers swap the argument order so that larger values come first.
            return b.Price.CompareTo(a.Price);
        }

        private static int CompareProductByPriceAsc(ProductInfo a, ProductInfo b)
        {
            return a.Price.CompareTo(b.Price);
        }

        private static int CompareProductByClickDesc(ProductInfo a, ProductInfo b)
        {
            return b.ClickCount.CompareTo(a.ClickCount);
        }

        private static int CompareProductByClickAsc(ProductInfo a, ProductInfo b)
        {
            return a.ClickCount.CompareTo(b.ClickCount);
        }

        private static int CompareProductByTimeDesc(ProductInfo a, ProductInfo b)
        {
            return b.AddDate.CompareTo(a.AddDate);
        }

        private static int CompareProductByTimeAsc(ProductInfo a, ProductInfo b)
        {
            return a.AddDate.CompareTo(b.AddDate);
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 装载搜索到的产品信息
        /// </summary>
        /// <returns></returns>
        private List<ProductInfo> LoadProductInfo()
        {
            for (int i = 0; i < resultProdList.Count; i++)
            {
                // IDs with no product record, or whose product is not on sale, are dropped, so
                // RowsCount can be lower than the number of matched IDs.
                ProductInfo product = ProductProperty.GetProduct(resultProdList[i]);
                if (product != null && product.IsOnSale == true
                    && product.IsOnSale == true)
                {
                    // Products are appended, so a second ExcuteSearch on the same instance adds to
                    // the products already loaded.
                    ProductList.Add(product);
                }
            }

            // Clearing the ID list leaves ProductList as the only record of the search result.
            resultProdList.Clear();
            return ProductList.ToList();
        }

        /// <summary>
        /// 调用词法匹配功能返回匹配产品Hashset
        /// </summary>
        /// <param name="keyWord"></param>
        /// <returns></returns>
        private HashSet<string> GetSearchResult(string keyWord)
        {
            string host = "127.0.0.1";//搜索服务器 
            int port = 9312; //端口

            HashSet<string> hashSet = new HashSet<string>();

            SphinxSearchApi.SphinxClient spc = new SphinxSearchApi.SphinxClient(host, port);
            // The limits ask for up to 3000 matches from offset 0, so a keyword that matches more
            // documents contributes at most 3000 IDs to the intersection.
            spc.SetLimits(0, 3000, 3000);//设置
            // The index name "*" queries every index on the search server.
            SphinxSearchApi.SphinxResult rst = spc.Query(keyWord, "*");//索引名(main)(集合,分表)
            // A null result yields an empty set, which makes ExcuteSearch stop with no products.
            if (rst == null)
            {
                return hashSet;
            }

            for (int index = 0; index < rst.matches.Length; index++)
            {
                // Document IDs are converted to strings so they compare equal to the string IDs
                // held in the property sets.
                hashSet.Add(rst.matches[index].docId.ToString());
            }

            return hashSet;
        }

        #endregion
    }
}
