<%@ Page Language="C#" Inherits="RALDATIA.PageBase.ErpBase" %>
<%-- Admin login: ErpSessionBase lets index.aspx through without a login; the form posts the
     user name and password to SetUserLogin. --%>
<script runat="server">
    protected int LoginResult = 1;

    protected override void OnInit(EventArgs e)
    {
        ModuleName = "Index";
        base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["action"] == "logout")
            Logout();
        if (Request.HttpMethod == "POST")
        {
            LoginResult = SetUserLogin(Request.Form["username"], Request.Form["password"]);
            if (LoginResult == 1)
                Response.Redirect("/admin/product.aspx");
        }
    }
</script>
<!DOCTYPE html>
<html>
<asp:Literal ID="ltlCommonHeader" runat="server" />
<body>
<% if (LoginResult != 1) { %><p id="login_error">登录失败 (<%= LoginResult %>)</p><% } %>
<form method="post" action="/admin/index.aspx">
    <input type="text" name="username" />
    <input type="password" name="password" />
    <button type="submit">登录</button>
</form>
<asp:Literal ID="ltlCommonFooter" runat="server" />
</html>
