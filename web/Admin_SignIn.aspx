<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_SignIn" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sign in</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Sign in</h1>
        <p><asp:Label ID="lblMessage" runat="server" /></p>
        <p><label>E-mail <asp:TextBox ID="txtEmail" runat="server" /></label></p>
        <p><label>Password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></label></p>
        <p><asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="btnSignIn_Click" /></p>
    </form>
</body>
</html>
