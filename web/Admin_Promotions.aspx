<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Promotions" %>
<%@ Register Src="~/controls/admin/promotions.ascx" TagPrefix="uc" TagName="promotions" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Promotions</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Promotions</h1>
        <uc:promotions runat="server" ID="promotions" />
    </form>
</body>
</html>
