<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_Symptoms" %>
<%@ Register Src="~/controls/medical/symptoms.ascx" TagPrefix="uc" TagName="symptoms" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Symptoms</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Symptoms</h1>
        <uc:symptoms runat="server" ID="symptoms1" />
    </form>
</body>
</html>
