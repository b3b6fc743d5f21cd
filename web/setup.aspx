<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Setup" %>
<%@ Register Src="~/controls/admin/setup.ascx" TagPrefix="uc" TagName="setup" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Setup</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Setup</h1>
        <uc:setup runat="server" ID="setup1" />
    </form>
</body>
</html>
