<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_SurfaceCode" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Surface Codes</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Surface Codes</h1>
    </form>
</body>
</html>
