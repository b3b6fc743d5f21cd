<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_LoyaltyStores" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Loyalty Stores</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Loyalty Stores</h1>
    </form>
</body>
</html>
