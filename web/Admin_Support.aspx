<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Support" %>
<%@ Register Src="~/controls/module/task.ascx" TagPrefix="uc" TagName="task" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Support</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Support</h1>
        <uc:task runat="server" ID="ucTask" />
    </form>
</body>
</html>
