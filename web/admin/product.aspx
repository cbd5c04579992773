<%@ Page Language="C#" Inherits="RALDATIA.PageBase.ErpBase" %>
<%-- One module page: a login is needed (else index.aspx), and the module "Product" must be in
     the group's access (else error.htm). --%>
<script runat="server">
    protected override void OnInit(EventArgs e)
    {
        ModuleName = "Product";
        PageTitle = "商品管理";
        base.OnInit(e);
    }
</script>
<!DOCTYPE html>
<html>
<asp:Literal ID="ltlCommonHeader" runat="server" />
<body>
<p id="admin_user"><%= HttpUtility.HtmlEncode(UserName) %> (<%= UserID %>)</p>
<p><a href="/admin/index.aspx?action=logout">退出</a></p>
<asp:Literal ID="ltlCommonFooter" runat="server" />
</html>
