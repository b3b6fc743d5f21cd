<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Projects" %>
<%@ Register Src="~/controls/admin/projects.ascx" TagPrefix="uc" TagName="projects" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Projects</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Projects</h1>
        <uc:projects runat="server" ID="projects1" />
    </form>
</body>
</html>
