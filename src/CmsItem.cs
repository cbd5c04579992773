/*
 * Holds one content item (image address, description, link, sort key, color, creation time and
 * publish flag) as plain get/set properties over private fields. The two populating constructors
 * stamp CreateTime with the current local time and start IsPublish at false. The shorter one
 * generates ItemID through a random-number helper instead of taking it as a parameter. No
 * constructor sets Color.
 */
using System;


public class CmsItem
{
    //排序
    private string sort;
    //唯一id
    private string itemID;
    //图片地址
    private string imgUrl;
    //图片描述
    private string desciption;
    //图片链接
    private string href;
    //颜色
    private string color;
    //第三模块的创建时间--备用
    private DateTime createTime;
    //第三模块是否发布
    private bool isPublish;

    /// <summary>
    /// Leaves every field at its default: null strings, DateTime.MinValue for createTime and false
    /// for isPublish.
    /// </summary>
    public CmsItem()
    {

    }
    /// <summary>
    /// 初始化cmsitem，这里是指明全部的属性的情况
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="imgUrl"></param>
    /// <param name="desciption"></param>
    /// <param name="href"></param>
    /// <param name="sort"></param>
    public CmsItem(string itemID, string imgUrl, string desciption, string href, string sort)
    {
        this.ItemID = itemID;
        this.ImgUrl = imgUrl;
        this.Desciption = desciption;
        this.Href = href;
        // Both populating constructors take CreateTime from the clock rather than from a
        // parameter, so a caller that needs a stored time must set the property afterwards.
        this.CreateTime = DateTime.Now;
        this.Sort = sort;
        this.IsPublish = false;
    }
    /// <summary>
    /// /初始化cmsitem，这里是指明某些部分的属性值，id自动
    /// </summary>
    /// <param name="imgUrl"></param>
    /// <param name="desciption"></param>
    /// <param name="href"></param>
    /// <param name="sort"></param>
    public CmsItem(string imgUrl, string desciption, string href, string sort)
    {
        this.ItemID = CreateItemID(8);//纯数字的id。长度为8
        this.ImgUrl = imgUrl;
        this.Desciption = desciption;
        this.Href = href;
        this.CreateTime = DateTime.Now;
        this.Sort = sort;
        this.IsPublish = false;
    }
    /// <summary>
    /// 产生指定长度的数字id
    /// </summary>
    /// <returns></returns>
    private string CreateItemID(int length)
    {
        // Forwards the requested length unchanged to Utility.GetRandomNum; the only caller, the
        // four-argument constructor, passes 8.
        return RALDATIA.Common.Utility.GetRandomNum(length);
    }

    public string Sort
    {
        get { return sort; }
        set { sort = value; }
    }
    public string ItemID
    {
        get { return itemID; }
        set { itemID = value; }
    }

    public string ImgUrl
    {
        get { return imgUrl; }
        set { imgUrl = value; }
    }

    public string Desciption
    {
        get { return desciption; }
        set { desciption = value; }
    }

    public string Href
    {
        get { return href; }
        set { href = value; }
    }

    /// <summary>
    /// Color has no constructor parameter, so it stays null until it is assigned through this
    /// property.
    /// </summary>
    public string Color
    {
        get { return color; }
        set { color = value; }
    }

    public DateTime CreateTime
    {
        get { return createTime; }
        set { createTime = value; }
    }
    public bool IsPublish
    {
        get { return isPublish; }
        set { isPublish = value; }
    }

}
