<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_Tariffs" %>
<%@ Register Src="~/controls/medical/tariffs.ascx" TagPrefix="uc" TagName="tariffs" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Tariffs</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Tariffs</h1>
        <uc:tariffs runat="server" ID="tariffs1" />
    </form>
</body>
</html>
