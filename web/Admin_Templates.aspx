<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Templates" %>
<%@ Register Src="~/controls/admin/templates.ascx" TagPrefix="uc" TagName="templates" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Templates</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Templates</h1>
        <uc:templates runat="server" ID="templates1" />
    </form>
</body>
</html>
