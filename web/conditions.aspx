<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_Conditions" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Conditions</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Conditions</h1>
    </form>
</body>
</html>
