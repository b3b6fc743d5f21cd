<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Users" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Users</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Users</h1>
    </form>
</body>
</html>
