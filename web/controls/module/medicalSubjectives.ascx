<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_module_medicalSubjectives" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<div class="medical-subjectives">
    <asp:PlaceHolder ID="HtmlChartHolder" runat="server" Visible="false"><telerik:RadHtmlChart ID="ScatterChart" runat="server" Width="600px" Height="300px" /></asp:PlaceHolder>
    <asp:GridView ID="grdSubjectives" runat="server" AutoGenerateColumns="true" CssClass="table" />
</div>
