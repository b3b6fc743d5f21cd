<%@ Page Language="C#" AutoEventWireup="true" Inherits="Error" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Error</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Error</h1>
        <p>An error occurred while processing your request.</p>
        <p><asp:Label ID="lblException" runat="server" /></p>
    </form>
</body>
</html>
