<%@ Page Language="C#" %>
<%-- Stand-in for the larger system's sign-in: it keeps the user number in Session["default_UserSysNo"]
     and goes on to the screen. It checks no password; rights still come from user_power only. --%>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["UserSysNo"] == null)
            return;
        Session["default_UserSysNo"] = Request.QueryString["UserSysNo"];
        Response.Redirect("~/src/FrmExchInput_ExchInput/Default.aspx?MenuID=" + Server.UrlEncode(Request.QueryString["MenuID"]));
    }
</script>
<!DOCTYPE html>
<html><body><form method="get">
    使用者編號 <input name="UserSysNo" /> 選單 <input name="MenuID" value="ExchInput" /> <button>登入</button>
</form></body></html>
