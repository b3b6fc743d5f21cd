<%@ Page Language="C#" AutoEventWireup="true" Inherits="Media" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Media</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Media</h1>
    </form>
</body>
</html>
