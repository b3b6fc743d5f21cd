<%@ Page Language="C#" AutoEventWireup="true" Inherits="Products" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Products</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Products</h1>
    </form>
</body>
</html>
