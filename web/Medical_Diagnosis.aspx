<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_Diagnosis" %>
<%@ Register Src="~/controls/medical/diagnosis.ascx" TagPrefix="uc" TagName="diagnosis" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Diagnosis</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Diagnosis</h1>
        <uc:diagnosis runat="server" ID="diagnosis" />
    </form>
</body>
</html>
