<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_FAQ" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>FAQ</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>FAQ</h1>
    </form>
</body>
</html>
