<%@ Page Language="C#" AutoEventWireup="true" Inherits="Cart" %>
<%@ Register Src="~/controls/module/cart.ascx" TagPrefix="uc" TagName="cart" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Cart</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Cart</h1>
        <uc:cart runat="server" ID="cart1" />
    </form>
</body>
</html>
