<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Tasks" %>
<%@ Register Src="~/controls/module/task.ascx" TagPrefix="uc" TagName="task" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Tasks</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Tasks</h1>
        <uc:task runat="server" ID="ucTask" />
    </form>
</body>
</html>
