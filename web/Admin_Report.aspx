<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Report" %>
<%@ Register Src="~/controls/admin/report.ascx" TagPrefix="uc" TagName="report" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Report</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Report</h1>
        <uc:report runat="server" ID="report1" />
    </form>
</body>
</html>
