<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin" %>
<%@ Register Src="~/controls/module/medicalPatientQue.ascx" TagPrefix="uc" TagName="medicalPatientQue" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Administration</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Administration</h1>
        <uc:medicalPatientQue runat="server" ID="patientQue1" />
    </form>
</body>
</html>
