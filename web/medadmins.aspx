<%@ Page Language="C#" AutoEventWireup="true" Inherits="Medical_MedAdmins" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Medical Administrators</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Medical Administrators</h1>
    </form>
</body>
</html>
