<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_admin_setup" %>
<div class="setup">
    <asp:Panel ID="pnlCompany" runat="server" Visible="false">
        <h3>Company</h3>
        <p>Code: <asp:Label ID="lblCode" runat="server" /></p>
        <p>Secure path: <asp:Label ID="lblSecurePath" runat="server" /></p>
        <p>Public website: <asp:Label ID="lblIsWebsite" runat="server" /></p>
    </asp:Panel>
    <asp:Panel ID="pnlLicence" runat="server" Visible="false">
        <h3>Licence</h3>
        <p>Licence key: <asp:Label ID="lblLicenceKey" runat="server" /></p>
    </asp:Panel>
</div>
