<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_ICD10" %>
<%@ Register Src="~/controls/medical/icd10.ascx" TagPrefix="uc" TagName="icd10" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>ICD-10 Codes</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>ICD-10 Codes</h1>
        <uc:icd10 runat="server" ID="icd1" />
    </form>
</body>
</html>
