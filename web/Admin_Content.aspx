<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Content" %>
<%@ Register Src="~/controls/admin/content.ascx" TagPrefix="uc" TagName="content" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Content</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Content</h1>
        <uc:content runat="server" ID="content4" />
    </form>
</body>
</html>
