<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Campaigns" %>
<%@ Register Src="~/controls/admin/campaigns.ascx" TagPrefix="uc" TagName="campaigns" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Campaigns</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Campaigns</h1>
        <uc:campaigns runat="server" ID="campaigns1" />
    </form>
</body>
</html>
