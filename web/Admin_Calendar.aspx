<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Calendar" %>
<%@ Register Src="~/controls/module/calendar.ascx" TagPrefix="uc" TagName="calendar" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Calendar</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Calendar</h1>
        <uc:calendar runat="server" ID="calendar" />
    </form>
</body>
</html>
