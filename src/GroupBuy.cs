/*
 * Holds the data of one group-buy offer, filled either property by property or from a Hashtable
 * keyed by upper-case column names. IsValid then decides from the current clock, the offer's time
 * window and its sold versus maximum counts whether the offer can still be sold.
 */
using System;
using System.Collections;

/// <summary>
/// Summary description for GroupBuy
/// </summary>
public class GroupBuy
{
    public GroupBuy()
	{
	}
    /// <summary>
    /// Each key is read and cast directly, so every listed key except COMMENTS must be present with
    /// a value of exactly the cast type. A missing key yields null, which is fine for the string
    /// properties but throws when unboxed into int, decimal or DateTime. CreateTime, CreateUser,
    /// UpdateUser, UpdateTime, DefaultCount and Sort are not set here.
    /// </summary>
    public GroupBuy(Hashtable htInfo)
    {
        ID = (int)htInfo["ID"];
        Title = (string)htInfo["TITLE"];
        SubTitle = (string)htInfo["SUBTITLE"];
        VPrice = (decimal)htInfo["VPRICE"];
        Price = (decimal)htInfo["PRICE"];
        Note = (string)htInfo["NOTE"];
        Description = (string)htInfo["DESCRIPTION"];
        StartTime = (DateTime)htInfo["START_TIME"];
        EndTime = (DateTime)htInfo["END_TIME"];
        MaxCount = (int)htInfo["MAX_COUNT"];
        SaleCount = (int)htInfo["SALE_COUNT"];
        BigImg = (string)htInfo["BIG_IMG"];
        SmallImg = (string)htInfo["SMALL_IMG"];
        ProductID = (string)htInfo["PRODUCT_ID"];
        if (htInfo.ContainsKey("COMMENTS"))
        {
            Comments = (string)htInfo["COMMENTS"];
        }
    }
    private int _SaleCount;
    public int ID { get;  set; }
    public String Title { get;  set; }
    public String SubTitle { get;  set; }
    public Decimal VPrice { get;  set; }
    public Decimal Price { get;  set; }
    public String Note { get;  set; }
    public String Description { get;  set; }
    public String Comments { get;  set; }
    public DateTime StartTime { get;  set; }
    public DateTime EndTime { get; set; }
    public String CreateTime { get;  set; }
    public String CreateUser { get;  set; }
    public String UpdateUser { get;  set; }
    public String UpdateTime { get;  set; }
    public int SaleCount
    {
        get
        {
            return _SaleCount;
        }
        set
        {
            _SaleCount = value;
        }
    }
    public int MaxCount { get; set; }
    public int DefaultCount { get;  set; }
    public String SmallImg { get;  set; }
    public String BigImg { get;  set; }
    public String ProductID { get; set; }

    public bool IsValid
    {
        get
        {
            DateTime dt = DateTime.Now;//当前时间
            // Both time bounds are inclusive. For example, with StartTime 10:00, EndTime 18:00 and
            // now 12:00, MaxCount 100 and SaleCount 99 gives true, while SaleCount 100 gives false
            // because the offer is sold out.
            if (StartTime > dt || dt > EndTime || MaxCount <= SaleCount)
                return false;
            return true;
        }
    }
    public int Sort { get; set; }

}
