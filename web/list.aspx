<%@ Page Language="C#" Inherits="RALDATIA.PageBase.PageBase" %>
<%-- The older storefront layout: PageBase fills the first header and footer (PageHelper). --%>
<!DOCTYPE html>
<html>
<asp:Literal ID="ltCommonHeader" runat="server" />
<div id="fw_main"></div>
<asp:Literal ID="ltlCommonFooter" runat="server" />
</html>
