<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_ProductBrands" %>
<%@ Register Src="~/controls/admin/productBrands.ascx" TagPrefix="uc" TagName="productBrands" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Product Brands</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Product Brands</h1>
        <uc:productBrands runat="server" ID="productBrands1" />
    </form>
</body>
</html>
