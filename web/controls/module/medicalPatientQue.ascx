<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_module_medicalPatientQue" %>
<div class="patient-que">
    <h3>Patient queue</h3>
    <table class="table">
        <thead><tr><th>Signed in</th><th>Patient number</th><th>First names</th><th>Surname</th><th></th></tr></thead>
        <tbody>
        <asp:Repeater ID="rptPatientQue" runat="server" OnItemDataBound="rptPatientQue_ItemDataBound">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("signInDate", "{0:dd/MM/yyyy HH:mm}") %><asp:HiddenField ID="hfSurfaceItemId" runat="server" Value='<%# Eval("surfaceItemId") %>' /></td>
                    <td><asp:Label ID="lblPatientNumber" runat="server" /></td>
                    <td><asp:Label ID="lblPatientName" runat="server" /></td>
                    <td><asp:Label ID="lblPatientSurname" runat="server" /></td>
                    <td><asp:LinkButton ID="lnkView" runat="server" Text="View" CommandArgument='<%# Eval("surfaceItemId") %>' OnClick="lnkView_Click" /></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
        </tbody>
    </table>
</div>
