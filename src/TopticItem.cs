/*
 * Holds one display entry, with an image, a description, a link, a colour, a group and a creation
 * time. Its constructors stamp CreateTime with the current time. The constructor without an ID
 * fills ItemID from Utility.GetRandomNum.
 */
using System;
using RALDATIA.Common;

public class TopticItem
{
    private string _Sort;
    /// <summary>
    /// 组编号
    /// </summary>
    public string Sort
    {
        get { return _Sort; }
        set { _Sort = value; }
    }
    private string _ItemID;

    public string ItemID
    {
        get { return _ItemID; }
        set { _ItemID = value; }
    }
    private string _ImgUrl;

    public string ImgUrl
    {
        get { return _ImgUrl; }
        set { _ImgUrl = value; }
    }
    private string _Desciption;

    public string Desciption
    {
        get { return _Desciption; }
        set { _Desciption = value; }
    }
    private string _Href;

    public string Href
    {
        get { return _Href; }
        set { _Href = value; }
    }
    private string _Color;

    public string Color
    {
        get { return _Color; }
        set { _Color = value; }
    }
    private DateTime _CreateTime;

    public DateTime CreateTime
    {
        get { return _CreateTime; }
        set { _CreateTime = value; }
    }

    /// <summary>
    /// Leaves CreateTime at DateTime.MinValue and every string null.
    /// </summary>
    public TopticItem()
    { }

    public TopticItem(string itemID, string imgUrl, string desciption, string href, string sort)
    {
        this.ItemID = itemID;
        this.ImgUrl = imgUrl;
        this.Desciption = desciption;
        this.Href = href;
        this.CreateTime = DateTime.Now;
        this.Sort = sort;
    }

    /// <summary>
    /// The ItemID is an 8-character value from Utility.GetRandomNum. Nothing here checks that it is
    /// unique.
    /// </summary>
    public TopticItem(string imgUrl, string desciption, string href, string sort)
    {
        this.ItemID = CreateItemID(8);
        this.ImgUrl = imgUrl;
        this.Desciption = desciption;
        this.Href = href;
        this.CreateTime = DateTime.Now;
        this.Sort = sort;
    }

    /// <summary>
    /// 创建商品编号
    /// </summary>
    private string CreateItemID(int length)
    {
        return Utility.GetRandomNum(length);
    }
}
