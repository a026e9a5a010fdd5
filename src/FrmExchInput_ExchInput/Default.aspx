<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="ExchInput.Web.FrmExchInput_ExchInput.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>傳票號碼輸入</title>
</head>
<body>
<form id="form1" runat="server">
    <asp:Panel ID="pnlSearch" runat="server">
        申請文號 <asp:TextBox ID="txttsbApplyWordNum" runat="server" />
        種類 <asp:DropDownList ID="ddlExchType" runat="server">
            <asp:ListItem Value="">全部</asp:ListItem>
            <asp:ListItem>預撥</asp:ListItem>
            <asp:ListItem>估列</asp:ListItem>
            <asp:ListItem>核銷(實支)</asp:ListItem>
            <asp:ListItem>核銷(轉正)</asp:ListItem>
            <asp:ListItem>預撥繳回</asp:ListItem>
            <asp:ListItem>估列繳回</asp:ListItem>
            <asp:ListItem>核銷繳回</asp:ListItem>
        </asp:DropDownList>
        傳票號碼 <asp:TextBox ID="txttsbExchNo" runat="server" />
        狀態 <asp:DropDownList ID="ddlExchStatus" runat="server">
            <asp:ListItem Value="">全部</asp:ListItem>
            <asp:ListItem Value="Y">已有傳票號碼</asp:ListItem>
            <asp:ListItem Value="N">尚無傳票號碼</asp:ListItem>
        </asp:DropDownList>
        傳票編號 <asp:TextBox ID="txtViewCode" runat="server" />
        估列批號 <asp:TextBox ID="txttsbEstiTranBatchNo" runat="server" />
        受款人 <asp:TextBox ID="txttsbPayeeName" runat="server" />
        <asp:Button ID="btnSearch" runat="server" Text="查詢" OnClick="btnSearch_Click" />
        <asp:Button ID="btnSearchClear" runat="server" Text="清除" OnClick="btnSearchClear_Click" />
        <asp:Button ID="btnSave" runat="server" Text="儲存" OnClick="btnSave_Click" />
    </asp:Panel>
    金額合計 <asp:Label ID="lblTotal" runat="server" />
    <input type="hidden" id="hdfMenuID" runat="server" />
    <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" OnRowDataBound="GridView1_RowDataBound">
        <Columns>
            <asp:TemplateField><ItemTemplate><asp:HyperLink ID="hlkSelect" runat="server" Text="選" /></ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="年度-申請-序-核定-序-傳票年-號-繳回序">
                <ItemTemplate>
                    <asp:Label ID="lbltsbYear" runat="server" Text='<%# Eval("tsbYear") %>' />-<asp:Label ID="lbltsbApplyNO" runat="server" Text='<%# Eval("tsbApplyNO") %>' />-<asp:Label ID="lbltsbApplySeq" runat="server" Text='<%# Eval("tsbApplySeq") %>' />-<asp:Label ID="lbltsbDecideNo" runat="server" Text='<%# Eval("tsbDecideNo") %>' />-<asp:Label ID="lbltsbDecideSeq" runat="server" Text='<%# Eval("tsbDecideSeq") %>' />-<asp:Label ID="lblViewYear" runat="server" Text='<%# Eval("ViewYear") %>' />-<asp:Label ID="lblViewNo" runat="server" Text='<%# Eval("ViewNo") %>' />-<asp:Label ID="lbltsbReceiveSeq" runat="server" Text='<%# Eval("tsbReceiveSeq") %>' />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="種類"><ItemTemplate><asp:Label ID="lblExchType" runat="server" Text='<%# Eval("ExchType") %>' /></ItemTemplate></asp:TemplateField>
            <asp:BoundField DataField="tsbApplyWordNum" HeaderText="申請文號" />
            <asp:BoundField DataField="ViewCode" HeaderText="傳票編號" />
            <asp:BoundField DataField="tsbEstiTranBatchNo" HeaderText="估列批號" />
            <asp:BoundField DataField="tsbPayeeName" HeaderText="受款人" />
            <asp:BoundField DataField="tsbMoney" HeaderText="金額" DataFormatString="{0:N0}" />
            <asp:TemplateField HeaderText="傳票號碼"><ItemTemplate><asp:TextBox ID="txttsbExchNo" runat="server" Text='<%# Eval("tsbExchNo") %>' /></ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="製票日"><ItemTemplate><asp:TextBox ID="txttsbExchMakeDate" runat="server" Text='<%# Eval("tsbExchMakeDate", "{0:yyyy-MM-dd}") %>' /></ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="過帳日"><ItemTemplate><asp:TextBox ID="txttsbExchPassDate" runat="server" Text='<%# Eval("tsbExchPassDate", "{0:yyyy-MM-dd}") %>' /></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:Panel ID="divPagination" runat="server" />
</form>
<script>
    // divPagination 的 PageIndex、PageSize、ItemsCount 轉成頁碼連結（pageIndex=N，其餘查詢字串保留）
    (function () {
        var div = document.getElementById('divPagination');
        var pages = Math.ceil(div.getAttribute('ItemsCount') / div.getAttribute('PageSize'));
        for (var i = 0; i < pages; i++) {
            var query = new URLSearchParams(location.search);
            query.set('pageIndex', i);
            var link = document.createElement('a');
            link.href = '?' + query;
            link.textContent = (i + 1) + ' ';
            if (i == div.getAttribute('PageIndex'))
                link.style.fontWeight = 'bold';
            div.appendChild(link);
        }
    })();
</script>
</body>
</html>
