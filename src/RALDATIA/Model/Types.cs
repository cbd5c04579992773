namespace RALDATIA.Model
{
    /// <summary>
    /// 购物车项目类型(CART_ITEM_TYPE)：0-产品 1-产品包
    /// </summary>
    public enum ShoppingCartType
    {
        Product = 0,
        ProductGroup = 1
    }

    /// <summary>
    /// 旧购物车的项目类型，与 ShoppingCartType 同值
    /// </summary>
    public enum ShopCartItemType
    {
        PRODUCT = 0,
        GROUP_PRODUCT = 1
    }

    /// <summary>
    /// 可用的支付方式：不限，或只能在线支付
    /// </summary>
    public enum PayType
    {
        NoLimit,
        OnLineOnly
    }

    /// <summary>
    /// 促销类型(PROM_TYPE)：满赠，换购
    /// </summary>
    public enum PromotionType
    {
        GIFT = 1,
        HG = 2
    }

    /// <summary>
    /// 折扣类型(Discount.DiscountTypeId)
    /// </summary>
    public enum DiscountType
    {
        AssignedToOrderSubTotal = 1
    }

    /// <summary>
    /// 折扣限制类型(Discount.DiscountLimitationId)
    /// </summary>
    public enum DiscountLimitationType
    {
    }

    /// <summary>
    /// 优惠券类型(WEB_COUPON_BATCH.COUPON_TYPE)：10 指定产品可用
    /// </summary>
    public enum CouponType
    {
        SumLimited = 0,
        Product = 10,
        SumLimitedWeight = 30,
        FGift = 40
    }

    /// <summary>
    /// 产品限制位(ProductInfo.LimitType)，4 为不可用优惠券
    /// </summary>
    public static class LimitType
    {
        public const int NoBrandActivity = 1;
    }

    /// <summary>
    /// 页面编号(PageBase.PageID)
    /// </summary>
    public static class PageType
    {
        public const int TuanNow = 1;
        public const int TuanHistory = 2;
        public const int TuanMy = 3;
    }

    /// <summary>
    /// 阶梯价格：买满 Quantity 件的单价 Price
    /// </summary>
    public class TierPrice
    {
        public int Quantity { get; set; }
        public decimal Price { get; set; }
    }
}
