<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sales_SalesItems" %>
<%@ Register Src="~/controls/sales/items.ascx" TagPrefix="uc" TagName="items" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Sales Items</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Sales Items</h1>
        <uc:items runat="server" ID="items1" />
    </form>
</body>
</html>
