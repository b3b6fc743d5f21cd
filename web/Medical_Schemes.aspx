<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_Schemes" %>
<%@ Register Src="~/controls/medical/schemes.ascx" TagPrefix="uc" TagName="schemes" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Medical Schemes</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Medical Schemes</h1>
        <uc:schemes runat="server" ID="schemes1" />
    </form>
</body>
</html>
