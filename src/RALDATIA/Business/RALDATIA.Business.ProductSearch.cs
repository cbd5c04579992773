/*
 * Filters products by matching facet-value pairs and an optional keyword, then sorts, pages and
 * summarizes the matches. Callers add query pairs with AddQuery and a keyword with AddKeyword,
 * then call ExcuteSearch, which intersects the ID sets for those pairs (from
 * ProductProperty.PRODUCT_PROPERTIES_LIST) with the Sphinx keyword hits and loads the surviving
 * products into ProductList. GetSearchResult then sorts that list in place and returns one page,
 * setting PageCount and RowsCount. GetSort derives brand, category and price-range facets from the
 * same list, so both depend on ExcuteSearch having run first.
 */
namespace RALDATIA.Business {
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALDATIA.Common;
using RALDATIA.DAO;
using RALDATIA.Model;
using SphinxSearchApi;

/// <summary>
/// 对商品的检索。
/// </summary>
public class ProductSearch
{
    /// <summary>
    /// Stays null unless AddKeyword is called, and only a non-null value triggers the Sphinx query.
    /// </summary>
    string keyWord; //关键字检索字段
    /// <summary>
    /// Keys are facet names and values are facet values; assigning through the indexer means a
    /// repeated key replaces its earlier value.
    /// </summary>
    Dictionary<string, string> queryList; //具有explorer过程得到的查询列表.
    /// <summary>
    /// Holds the product IDs left after intersection until LoadProductInfo turns them into
    /// ProductList and clears it.
    /// </summary>
    List<string> resultProdList; //第一次查询得到的结果集合.
    /// <summary>
    /// Filled by LoadProductInfo and reordered in place by GetProductSortList, so paging and
    /// GetSort both read the last sorted order.
    /// </summary>
    List<ProductInfo> ProductList;
    int pageLimit; //页数的上限
    int rowsLimit; //行数的上限

    /// <summary>
    /// 页数的上限
    /// PageCount
    /// </summary>
    public int PageCount
    {
        get { return pageLimit; }
        private set { pageLimit = value; }
    }
    /// <summary>
    /// 行数的上限
    /// RowsCount
    /// </summary>
    public int RowsCount
    {
        get { return rowsLimit; }
        private set { rowsLimit = value; }
    }

    #region 构造函数
    /// <summary>
    /// The default "RALDATIA" / "ALL" pair guarantees at least one set in ExcuteSearch, so
    /// slist[minIndex] exists even when no keyword and no other query is given.
    /// </summary>
    public ProductSearch()
    {
        this.queryList = new Dictionary<string, string>();
        this.resultProdList = new List<string>();
        this.ProductList = new List<ProductInfo>();
        queryList.Add("RALDATIA", "ALL"); //增加默认的查询关键字。
    }
    #endregion

    /// <summary>
    /// 添加搜索关键字
    /// AddKeyword
    /// </summary>
    public void AddKeyword(string keyWord)
    {
        this.keyWord = keyWord;
    }

    /// <summary>
    /// 设置查询的条件。
    /// 通过指定的key来查询。
    /// AddQuery
    /// </summary>
    /// <param name="key">用ProductProperty.cs对应的FRONT，Brand, Sort, Price, Index.</param>
    /// <param name="value">可以为0, value显示为全部</param>
    public void AddQuery(string key, string value)
    {
        this.queryList[key] = value; //查询
    }

    #region 通过搜索条件,执行搜索.
    /// <summary>
    /// 执行查询商品列表.
    /// </summary>
    public void ExcuteSearch()
    {
        List<string> shortList = new List<string>();
        List<HashSet<string>> slist = new List<HashSet<string>>();

        //找出最小的一个集合
        int minCount = int.MaxValue;
        int minIndex = 0;


        // Each pair is looked up as "key:value"; for example AddQuery("Brand", "5") becomes
        // "Brand:5".
        foreach (KeyValuePair<string, string> query in this.queryList)
        {
            //如果存在，则是ALL.
            string insKey = query.Key + ":" + query.Value;
            if (!ProductProperty.PRODUCT_PROPERTIES_LIST.ContainsKey(insKey))
            {
                // One unknown pair ends the search without touching ProductList, so the caller
                // gets no new results instead of partial matches.
                return;
            }
            HashSet<string> hashSet = ProductProperty.PRODUCT_PROPERTIES_LIST[insKey];
            //寻找最短的一个集合
            if (minCount > hashSet.Count)
            {
                minCount = hashSet.Count;
                // Records the position the set is about to take in slist, since the Add below
                // appends it there.
                minIndex = slist.Count;  //最小的一个集合
            }
            slist.Add(hashSet);
        }

        if (this.keyWord != null)
        {
            //获取SPHINX关键词的查询
            HashSet<string> hashSet = this.GetSearchResult(this.keyWord);
            // No keyword hits means the intersection must be empty, so the search stops early.
            if (hashSet.Count == 0)
            {
                return;
            }
            else
            {
                // A strict less-than keeps the earlier set when sizes tie.
                if (hashSet.Count < minCount)
                {
                    minCount = hashSet.Count;
                    minIndex = slist.Count;
                }
                slist.Add(hashSet);
            }
        }


        //匹配多个输入的.. 找出的是短的TABLE
        shortList = slist[minIndex].ToList(); //最短的一个.
        // The smallest set is removed so it is not checked against itself; with sets of 500, 20
        // and 80 IDs only the 20 IDs are tested against the other two.
        slist.RemoveAt(minIndex);

        //找出包含号的序列.
        for (int i = 0; i < slist.Count; i++)
        {
            for (int j = 0; j < shortList.Count; j++)
            {
                if (!slist[i].Contains(shortList[j]))
                {
                    // Decrementing j after RemoveAt makes the loop test the item that slid into
                    // position j.
                    shortList.RemoveAt(j--);
                }
            }
        }
        resultProdList = shortList; //赋值给结果集合
        LoadProductInfo();
    }

    /// <summary>
    /// Adds each found, on-sale product to ProductList in the order of resultProdList, skipping IDs
    /// that ProductProperty.GetProduct cannot resolve.
    /// </summary>
    private List<ProductInfo> LoadProductInfo()
    {
        for (int i = 0; i < resultProdList.Count; i++)
        {
            ProductInfo prod = ProductProperty.GetProduct(resultProdList[i]);
            if (prod == null || !prod.IsOnSale || !prod.IsOnSale)
            {
                continue;
            }
            ProductList.Add(prod);
        }
        resultProdList.Clear();
        return ProductList.ToList();
    }
    #endregion

    #region 检索后得到的结果列表
    /// <summary>
    /// 获取检索后得到的结果列表
    /// GetSearchResult
    /// </summary>
    /// <param name="index"></param>
    /// <param name="pageSize"></param>
    /// <param name="rowsCount"></param>
    /// <param name="pageCount"></param>
    /// <returns></returns>
    public List<ProductInfo> GetSearchResult(int index, int pageSize, string sortBy, bool isUp, out int rowsCount, out int pageCount)
    {
        // Both out values are zeroed first so the early null return still leaves them assigned.
        rowsCount = 0;
        pageCount = 0;
        // index is zero-based, so 0 is the first page.
        if (pageSize <= 0 || index < 0)
        {
            return null; //出错.交由前台处理异常情况.
        }

        rowsCount = ProductList.Count;
        RowsCount = rowsCount;
        pageCount = Utility.GetPageCount(rowsCount, pageSize);  //计算总页数
        PageCount = pageCount;
        //页数的上界和下界...
        List<ProductInfo> list = GetProductSortList(sortBy, isUp);

        // Sorting happens before this bound check, so ProductList is reordered even when no page
        // is returned.
        if (index > pageCount - 1)
        {
            //以安全模式返回
            return null; //超过页上界，安全返回.
        }

        // For example 23 products, pageSize 10 and index 2 give itemIndex 20, and since 23 is not
        // greater than 30 the length is 23 - 20 = 3.
        int itemIndex = index * pageSize; //开始位置的索引
        int len = list.Count > itemIndex + pageSize ? pageSize : list.Count - itemIndex; //最后可以获取的长度
        return list.GetRange(itemIndex, len);  //每页pageSize个
    }

    /// <summary>
    /// 按条件对ProductList进行排序
    /// GetProductSortList
    /// </summary>
    /// <param name="property"></param>
    /// <param name="isUp"></param>
    /// <returns></returns>
    private List<ProductInfo> GetProductSortList(string property, bool isUp)
    {
        // "0" maps to click count, "1" to price, and any other value, including null, to add time.
        if (property == "0") property = "click"; //点击率
        else if (property == "1") property = "price"; //价格
        else property = "time"; //时间
        // List.Sort is not stable, so products with equal keys may change relative order between
        // calls.
        this.ProductList.Sort(this.GetProductCompare(property, isUp));
        return this.ProductList;
    }

    /// <summary>
    /// Any property other than "click", "price" or "time" falls back to click count descending.
    /// </summary>
    private Comparison<ProductInfo> GetProductCompare(string property, bool isUp)
    {
        if (property == null)
        {
            return new Comparison<ProductInfo>(CompareProductByClickDesc);
        }
        if (property == "click")
        {
            if (isUp) return new Comparison<ProductInfo>(CompareProductByClickAsc);
            else return new Comparison<ProductInfo>(CompareProductByClickDesc);
        }
        else if (property == "price")
        {
            if (isUp) return new Comparison<ProductInfo>(CompareProductByPriceAsc);
            else return new Comparison<ProductInfo>(CompareProductByPriceDesc);
        }
        else if (property == "time")
        {
            if (isUp) return new Comparison<ProductInfo>(CompareProductByTimeAsc);
            else return new Comparison<ProductInfo>(CompareProductByTimeDesc);
        }
        else
        {
            return new Comparison<ProductInfo>(CompareProductByClickDesc);
        }
    }

    /// <summary>
    /// The Desc comparers swap the operands of CompareTo to put larger values first.
    /// </summary>
    static int CompareProductByPriceDesc(ProductInfo a, ProductInfo b)
    {
        return b.Price.CompareTo(a.Price); //进行比较..
    }

    static int CompareProductByPriceAsc(ProductInfo a, ProductInfo b)
    {
        return a.Price.CompareTo(b.Price); //进行比较..
    }

    static int CompareProductByClickDesc(ProductInfo a, ProductInfo b)
    {
        return b.ClickCount.CompareTo(a.ClickCount); //进行比较..
    }

    static int CompareProductByClickAsc(ProductInfo a, ProductInfo b)
    {
        return a.ClickCount.CompareTo(b.ClickCount); //进行比较..
    }

    static int CompareProductByTimeDesc(ProductInfo a, ProductInfo b)
    {
        return b.AddDate.CompareTo(a.AddDate); //进行比较..
    }

    static int CompareProductByTimeAsc(ProductInfo a, ProductInfo b)
    {
        return a.AddDate.CompareTo(b.AddDate); //进行比较..
    }

    #endregion

    #region 获取对关键字的排序结果

    /// <summary>
    /// 产生排序后的排序列表.
    /// GetSort
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> GetSort()
    {
        // Returns three maps under "brand", "price" and "sort", each from a facet key to its
        // display name, covering only the current ProductList.
        Dictionary<string, Dictionary<string, string>> SortList = new Dictionary<string, Dictionary<string, string>>();

        Dictionary<string, string> brandDir = new Dictionary<string, string>();
        Dictionary<string, string> priceDir = new Dictionary<string, string>();
        Dictionary<string, string> sortDir = new Dictionary<string, string>();
        for (int i = 0; i < this.ProductList.Count; i++)
        {
            ProductInfo prod = this.ProductList[i];
            //添加商品的品牌列表
            if (!brandDir.ContainsKey(prod.BrandID.ToString()))
            {
                // The first product seen for a brand ID supplies its name; later products with the
                // same ID are ignored.
                brandDir.Add(prod.BrandID.ToString(), prod.BrandName);
            }

            if (!sortDir.ContainsKey(prod.FullSortSubID))
            {
                sortDir.Add(prod.FullSortSubID, prod.SortSubName);
            }

            //添加商品的价格列表
            string priceRang = ProductProperty.GetPriceRang(prod);
            if (!priceDir.ContainsKey(priceRang))
            {
                string pn = ProductProperty.GetPropertyName(priceRang);
                priceDir.Add(priceRang, pn);
            }
        }
        SortList.Add("brand", brandDir);
        SortList.Add("price", priceDir);
        SortList.Add("sort", sortDir);
        return SortList;
    }
    #endregion

    #region 调用SPHINX实现检索
    /// <summary>
    /// 获取商品检索ID列表
    /// 使用Sphinx设计引擎
    /// GetSearchResult
    /// </summary>
    /// <param name="keyWord"></param>
    /// <returns></returns>
    private HashSet<string> GetSearchResult(string keyWord)
    {
        // Connects to a Sphinx search daemon on the local machine at port 9312.
        string host = "127.0.0.1";
        int port = 9312;
        HashSet<string> retList = new HashSet<string>();
        SphinxClient sphinxClient = new SphinxClient(host, port);
        // Offset 0 with a limit of 3000 and max matches 3000 caps the keyword hits at 3000
        // products.
        sphinxClient.SetLimits(0, 3000, 3000);
        // The index name "*" queries every index the daemon serves.
        SphinxResult result = sphinxClient.Query(keyWord, "*");
        if (result == null)
        {
            // A null result yields an empty set, which makes ExcuteSearch stop with no new
            // results.
            return retList;
        }
        for (int i = 0; i < result.matches.Length; i++)
        {
            // Document IDs are turned into strings so they compare equal to the product ID strings
            // in the facet sets.
            retList.Add(result.matches[i].docId.ToString()); //读出的ID信息.
        }

        return retList;
    }
    #endregion
} //end class
}
