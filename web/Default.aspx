<%@ Page Language="C#" AutoEventWireup="true" Inherits="_Default" %>
<%@ Register Src="~/controls/module/featuredProducts.ascx" TagPrefix="uc" TagName="featuredProducts" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Home</title>
    <script src="/scripts/snapshot.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
        <h1>Home</h1>
        <asp:UpdatePanel ID="upAddTask" runat="server">
            <ContentTemplate>
                <div id="divAddTask" runat="server">
                    <asp:LinkButton ID="btnAddTask" runat="server" Text="Add Task" OnClick="btnAddTask_Click" />
                    <asp:LinkButton ID="btnNewSnapshot" runat="server" Text="New Snapshot" />
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
        <div id="divTop" runat="server">
            <asp:Label ID="lblHomeTop" runat="server" />
        </div>
        <asp:Label ID="lblBanners" runat="server" />
        <asp:Label ID="lblHomeContent" runat="server" />
        <asp:Panel ID="pnlPromotion" runat="server" Visible="false">
            <asp:PlaceHolder ID="plcPromotion" runat="server" />
        </asp:Panel>
        <uc:featuredProducts runat="server" ID="featuredProducts1" />
    </form>
</body>
</html>
