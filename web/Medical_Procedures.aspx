<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_Procedures" %>
<%@ Register Src="~/controls/medical/procedures.ascx" TagPrefix="uc" TagName="procedures" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Procedures</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Procedures</h1>
        <uc:procedures runat="server" ID="procedures1" />
    </form>
</body>
</html>
