<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Surface" %>
<%@ Register Src="~/controls/admin/surface.ascx" TagPrefix="uc" TagName="surface" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Surface</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Surface</h1>
        <uc:surface runat="server" ID="surface1" />
    </form>
</body>
</html>
