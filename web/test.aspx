<%@ Page Language="C#" AutoEventWireup="true" Inherits="Test" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Test</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Test</h1>
        <asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" />
    </form>
</body>
</html>
