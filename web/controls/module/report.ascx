<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_module_report" %>
<div class="report">
    <h3><asp:Label ID="lblReportHeading" runat="server" /></h3>
    <asp:Panel ID="pnlResult" runat="server" Visible="false" />
    <asp:GridView ID="gvReport" runat="server" AutoGenerateColumns="true" CssClass="table" OnRowDataBound="gvReport_RowDataBound" />
</div>
