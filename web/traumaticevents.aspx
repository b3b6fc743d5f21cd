<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_Trauma" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Traumatic Events</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Traumatic Events</h1>
    </form>
</body>
</html>
