<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_ProductCategories" %>
<%@ Register Src="~/controls/admin/productCategories.ascx" TagPrefix="uc" TagName="productCategories" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Product Categories</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Product Categories</h1>
        <uc:productCategories runat="server" ID="productCategories1" />
    </form>
</body>
</html>
