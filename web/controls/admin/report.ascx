<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_admin_report" %>
<%@ Register Src="~/controls/module/report.ascx" TagPrefix="uc" TagName="report" %>
<div class="reports">
    <ul class="list-unstyled">
    <asp:Repeater ID="rptReports" runat="server">
        <ItemTemplate>
            <li><asp:HyperLink ID="lnkReport" runat="server" NavigateUrl='<%# "~/Admin_Report.aspx?report=" + Eval("recId") %>' Text='<%# Eval("name") %>' /></li>
        </ItemTemplate>
    </asp:Repeater>
    </ul>
    <uc:report ID="reportModule" runat="server" Visible="false" />
</div>
