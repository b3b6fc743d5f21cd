<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Canvas" %>
<%@ Register Src="~/controls/admin/canvas.ascx" TagPrefix="uc" TagName="canvas" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Canvas</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Canvas</h1>
        <uc:canvas runat="server" ID="canvas1" />
    </form>
</body>
</html>
