<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_LoyaltyGroups" %>
<%@ Register Src="~/controls/admin/loyaltygroups.ascx" TagPrefix="uc" TagName="loyaltygroups" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Loyalty Groups</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Loyalty Groups</h1>
        <uc:loyaltygroups runat="server" ID="groups1" />
    </form>
</body>
</html>
