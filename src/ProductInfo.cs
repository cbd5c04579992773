/*
 * Carries one product's catalog, price, stock and status data and derives display values from it.
 * Image URLs come from ImgList by inserting a size suffix into each stored path, and the Full*
 * properties join the category IDs into dotted paths. CommentCount and Star load lazily through
 * InitComment, which fills both cached fields in one pass. ImageTag lazily consults the promotion
 * lookup and falls back to ImageTagID.
 */
using System;
using System.Collections.Generic;

public class ProductInfo
{
    public ProductInfo()
    { }

    #region Variables Decalaration
    /// <summary>
    /// 商品编号
    /// </summary>
    public string ProductID { get; set; }
    /// <summary>
    /// 商品名称
    /// </summary>
    public string ProductName { get; set; }
    /// <summary>
    /// 市场价
    /// </summary>
    public decimal Vprice { get; set; }
    /// <summary>
    /// 会员价
    /// </summary>
    public decimal Price { get; set; }
    /// <summary>
    /// 品牌ID
    /// </summary>
    public int BrandID { get; set; }
    public string BrandName { get; set; }
    /// <summary>
    /// 小类ID
    /// </summary>
    public int DepartmentID { get; set; }
    /// <summary>
    /// 中类ID
    /// </summary>
    public int SortID { get; set; }
    /// <summary>
    ///商品类别ID
    /// </summary>
    public int SortSubID { get; set; }
    /// <summary>
    /// 小类名称
    /// </summary>
    public string DepartmentName { get; set; }
    /// <summary>
    /// 中类名称
    /// </summary>
    public string SortName { get; set; }
    /// <summary>
    /// 商品类别名称
    /// </summary>
    public string SortSubName { get; set; }
    /// <summary>
    /// 大类ID
    /// </summary>
    public int BranchID { get; set; }
    /// <summary>
    /// 大类名称
    /// </summary>
    public string BranchName { get; set; }
    /// <summary>
    /// 点击
    /// </summary>     
    public int ClickCount { get; set; }
    /// <summary>
    /// 商品介绍
    /// </summary>
    public string Description { get; set; }
    /// <summary>
    /// 添加时间
    /// </summary>
    public DateTime AddDate { get; set; }
    /// <summary>
    /// 库存数量
    /// </summary>
    public int Stock { get; set; }
    /// <summary>
    /// 图片列表
    /// </summary>
    public List<string> ImgList { get; set; }

    /// <summary>
    /// Returns null when ImgList is null or index is past the last entry. Otherwise it puts a fixed
    /// image host in front of the stored path and inserts "_" plus size before every dot, so
    /// "/p/a.jpg" with size 200 becomes "/p/a_200.jpg".
    /// </summary>
    public string GetImage(int index, int size)
    {
        if (ImgList == null || index > ImgList.Count - 1) return null;
        string imgpath = ImgList[index];
        return "http://img.shop.example" + imgpath.Replace(".", "_" + size + ".");
    }

    /// <summary>
    /// Always returns a list, empty when ImgList is null, with one URL per stored path in the same
    /// order, each built by GetImage.
    /// </summary>
    public List<string> GetImgList(int size)
    {
        List<string> imgUrlList = new List<string>();
        if (ImgList == null) return imgUrlList;

        for (int i = 0; i < ImgList.Count; i++)
        {
            imgUrlList.Add(GetImage(i, size));
        }
        return imgUrlList;
    }
    public string FullDept { get { return BranchID + "." + DepartmentID; ; } }
    public string FullSortID { get { return FullDept + "." + SortID; ; } }
    public string FullSortSubID { get { return FullSortID + "." + SortSubID; ; } }

    public string Tags { get; set; }

    /// <summary>
    /// 6：操作禁止，5：截至，4：已下架，3：下架，2：暂不销售，1：准备中，0：上架
    /// </summary>
    public int LimitType { get; set; }
    /// <summary>
    /// 是否赠品
    /// </summary>
    public bool IsGift { get; set; }
    /// <summary>
    /// 是否上架
    /// </summary>
    public bool IsOnSale { get; set; }

    /// <summary>
    /// 是否删除
    /// </summary>
    public bool IsShow { get; set; }

    public string ProdUrl
    {
        // Relative page path built from ProductID, so ProductID "A1" gives "/product/A1.html".
        get { return "/product/" + ProductID + ".html"; }
    }


    /// <summary>
    /// The CommentCount and Star getters each call InitComment when their own cache is null.
    /// InitComment sets both fields, so the first read of either fills both and the lookup runs
    /// once per instance.
    /// </summary>
    int? _commentCount;
    public int CommentCount
    {
        get
        {
            if (_commentCount == null)
            {
                InitComment();
            }
            return (int)_commentCount;
        }
    }

    int? _star;
    public int Star
    {
        get
        {
            if (_star == null)
            {
                InitComment();
            }
            return (int)_star;
        }
    }

    private void InitComment()
    {
        // The lookup result must hold at least three entries that parse as integers. A null result
        // means zero comments and zero stars.
        System.Collections.ArrayList modInfo = RALDATIA.Business.CommentProduct.GetDefaultComment(ProductID);
        if (modInfo == null)
        {
            _star = 0;
            _commentCount = 0;
            return;
        }
        int level1 = int.Parse(modInfo[0].ToString());
        int level2 = int.Parse(modInfo[1].ToString());
        int level3 = int.Parse(modInfo[2].ToString());
        _commentCount = level1 + level2 + level3;
        // When comments were looked up but none were counted, the product shows the full five
        // stars, unlike the null case above.
        if (_commentCount == 0)
        {
            _star = 5;
            return;
        }

        // The share is rounded to two places before scaling. For example, level1=1, level2=0,
        // level3=2 gives 0.67, which is 67 and so 4 stars. level1=1, level2=1, level3=3 gives 80,
        // which is 5 stars.
        double starPercent = (100 * Math.Round((double)(level3 + level2) / (double)_commentCount, 2));
        // Only level2 and level3 count toward the share, so level1 lowers it. Each 20-point band
        // drops one star: level1=3, level2=1, level3=0 gives 25 and so 2 stars, and anything under
        // 20 still gets 1.
        if (starPercent >= 80)
        {
            _star = 5;
        }
        else if (starPercent >= 60)
        {
            _star = 4;
        }
        else if (starPercent >= 40)
        {
            _star = 3;
        }
        else if (starPercent >= 20)
        {
            _star = 2;
        }
        else
        {
            _star = 1;
        }

    }

    int? _imageTag;
    public int ImageTag
    {
        get
        {
            if (_imageTag == null)
            {
                System.Collections.ArrayList modInfoPromo = RALDATIA.Business.Promotion.GetPromotionPrice(this);
                if (modInfoPromo == null)
                {
                    _imageTag = ImageTagID;
                }
                else
                {
                    // The first entry of the promotion result must be a boxed int. 2 maps to tag 1
                    // and 1 maps to tag 10; any other value, or a null result, falls back to
                    // ImageTagID.
                    if ((int)modInfoPromo[0] == 2)
                    {
                        _imageTag = 1;
                    }
                    else if ((int)modInfoPromo[0] == 1)
                    {
                        _imageTag = 10;
                    }
                    else
                    {
                        _imageTag = ImageTagID;
                    }
                }
            }

            return (int)_imageTag;
        }
        // Writes the public ImageTagID field, which the getter uses only as its fallback.
        set { ImageTagID = value; }
    }

    public int ImageTagID;
    /// <summary>
    /// 副标题
    /// </summary>
    public string SubTitle { get; set; }
    /// <summary>
    /// 可销售地区
    /// </summary>
    public string SaleRegion { get; set; }
    /// <summary>
    /// 毛重
    /// </summary>
    public virtual decimal Weight { get; set; }
    /// <summary>
    /// 最小采购量
    /// </summary>
    public int MiniSaleUnit { get; set; }

    #endregion
}
