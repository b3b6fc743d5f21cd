<%@ Page Language="C#" AutoEventWireup="true" Inherits="Canvas" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Canvas</title>
    <script src="/scripts/surface.js"></script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Label ID="lblMessage" runat="server" />
        <asp:PlaceHolder ID="plcSurface" runat="server" />
        <div id="modChildApp" class="modal surface-child-dialog">
            <asp:UpdatePanel ID="upChildApp" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <h3><asp:Label ID="lblChildAppTitle" runat="server" /></h3>
                    <asp:PlaceHolder ID="plcChildApp" runat="server" />
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
        <div id="modChildAppSub" class="modal surface-child-dialog">
            <asp:UpdatePanel ID="upChildAppSub" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <h3><asp:Label ID="lblChildAppTitleSub" runat="server" /></h3>
                    <asp:PlaceHolder ID="plcChildAppSub" runat="server" />
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
    </form>
</body>
</html>
