<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Releases" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Releases</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Releases</h1>
    </form>
</body>
</html>
