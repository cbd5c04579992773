<%@ Application Language="C#" %>
<script runat="server">
    // Loads what nothing else starts: the legacy catalogue that Product.GetProductFromCache reads,
    // the promotion prices and the trade-up promotions. ProductPropertyV2 loads itself in its
    // static constructor.
    void Application_Start(object sender, EventArgs e)
    {
        RALDATIA.DAO.ProductProperty.LoadProductList();
        RALDATIA.Business.Promotion.LoadProductPromotion();
        RALDATIA.Business.Promotion.LoadHGPromotion();
    }
</script>
