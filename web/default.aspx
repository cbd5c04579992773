<%@ Page Language="C#" Inherits="RALDATIA.PageBase.PageBase" %>
<%-- The storefront: PageBase fills the header (head, search box, category menu, mini cart) and
     the footer; the Literals must sit directly under the page. --%>
<!DOCTYPE html>
<html>
<asp:Literal ID="ltCommonHeaderV2" runat="server" />
<div id="fw_main"></div>
<asp:Literal ID="ltlCommonFooterV2" runat="server" />
</html>
