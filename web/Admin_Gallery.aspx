<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Gallery" %>
<%@ Register Src="~/controls/admin/gallery.ascx" TagPrefix="uc" TagName="gallery" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Gallery</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Gallery</h1>
        <uc:gallery runat="server" ID="gallery1" />
    </form>
</body>
</html>
