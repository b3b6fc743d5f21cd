<%@ Control Language="C#" AutoEventWireup="true" Inherits="controls_surface_surface" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%--REGISTER--%>
<div class="surface">
    <h2><asp:Label ID="lblPanelHeading" runat="server" /></h2>
    <asp:Label ID="lblSurfaceMessage" runat="server" CssClass="text-danger" EnableViewState="false" />
    <asp:Panel ID="pnlSurfaceGrid" runat="server">
        <asp:Panel ID="pnlSurfaceGridFilter" runat="server" CssClass="surface-grid-filter">
            <input type="text" id="txbSearchSurface" runat="server" placeholder="Search" />
            <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" CausesValidation="false" />
            <div id="divFilterColumns" runat="server" visible="false" class="surface-filters"><%--FILTERS--%>
                <asp:Button ID="btnFilter" runat="server" Text="Filter" OnClick="btnSearch_Click" CausesValidation="false" />
            </div>
        </asp:Panel>
        <asp:Button ID="btnNew" runat="server" Text="New" OnClick="btnNew_Click" CausesValidation="false" />
        <asp:Repeater ID="rptSurfaceGrid" runat="server" OnItemCommand="rptSurfaceGrid_ItemCommand">
            <HeaderTemplate><table class="table surface-grid"><thead><tr><%--GRIDHEAD--%><th></th></tr></thead><tbody></HeaderTemplate>
            <ItemTemplate><tr><%--GRIDROW--%><td><asp:LinkButton ID="lnkView" runat="server" Text="View" CommandName="View" CommandArgument='<%# Eval("itemID") %>' CausesValidation="false" /> <asp:LinkButton ID="lnkEdit" runat="server" Text="Edit" CommandName="Edit" CommandArgument='<%# Eval("itemID") %>' CausesValidation="false" /></td></tr></ItemTemplate>
            <FooterTemplate></tbody><%--GRIDFOOT--%></table></FooterTemplate>
        </asp:Repeater>
        <div class="surface-paging">
            <asp:Button ID="btnPageBack" runat="server" Text="&lt;" OnClick="btnPageBack_Click" CausesValidation="false" />
            Page <input type="text" id="txbPageNumber" runat="server" size="3" value="1" /> of <asp:Label ID="lblPageCount" runat="server" Text="1" />
            <asp:Button ID="btnPageGo" runat="server" Text="Go" OnClick="btnSearch_Click" CausesValidation="false" />
            <asp:Button ID="btnPageNext" runat="server" Text="&gt;" OnClick="btnPageNext_Click" CausesValidation="false" />
            Rows per page <asp:DropDownList ID="ddSurfaceEntries" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddSurfaceEntries_SelectedIndexChanged">
                <asp:ListItem Value="10" /><asp:ListItem Value="25" /><asp:ListItem Value="50" Selected="True" /><asp:ListItem Value="100" />
            </asp:DropDownList>
            Items <asp:Label ID="lblCount" runat="server" Text="0" />
        </div>
    </asp:Panel>
    <asp:Panel ID="pnlSurfaceForm" runat="server" Visible="false">
        <asp:CheckBox ID="chkToggleLayout" runat="server" Text="Alternate layout" Visible="false" />
        <asp:Panel ID="pnlInlineButtons" runat="server"><asp:Button ID="btnFieldTools" runat="server" Text="Field tools" OnClick="btnFieldTools_Click" CausesValidation="false" /></asp:Panel>
<%--FORM--%>
        <div class="surface-attachments"><span id="spnSurfaceAttachments" runat="server"></span><span id="spnSurfaceNotes" runat="server"></span></div>
        <asp:Panel ID="pnlFormButtons" runat="server">
            <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
            <asp:Button ID="btnSaveAndNew" runat="server" Text="Save and new" OnClick="btnSaveAndNew_Click" />
            <asp:Button ID="btnSaveBack" runat="server" Text="Save and back" OnClick="btnSaveBack_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlFormButtonsSingleItem" runat="server" Visible="false">
            <asp:Button ID="btnSaveSingle" runat="server" Text="Save" OnClick="btnSave_Click" />
        </asp:Panel>
        <asp:Panel ID="pnlWizzardButtons" runat="server" Visible="false">
            <asp:Button ID="btnWizardBack" runat="server" Text="Previous" OnClick="btnWizardBack_Click" CausesValidation="false" />
            <asp:Button ID="btnWizardNext" runat="server" Text="Next" OnClick="btnWizardNext_Click" />
        </asp:Panel>
    </asp:Panel>
    <asp:Panel ID="pnlSurfaceView" runat="server" Visible="false">
<%--VIEW--%>
        <div class="surface-attachments"><span id="spnSurfaceAttachmentsView" runat="server"></span><span id="spnSurfaceNotesView" runat="server"></span></div>
    </asp:Panel>
    <div class="surface-links">
        <asp:LinkButton ID="lnkSave" runat="server" Text="Save" OnClick="btnSave_Click" Visible="false" />
        <asp:LinkButton ID="lnkRefresh" runat="server" Text="Refresh" OnClick="lnkRefresh_Click" Visible="false" CausesValidation="false" />
        <asp:LinkButton ID="lnkBack" runat="server" Text="Back" OnClick="lnkBack_Click" Visible="false" CausesValidation="false" />
    </div>
    <asp:Panel ID="pnlParentSurfaceOptions" runat="server" />
    <asp:Panel ID="pnlSurfaceFieldModal" runat="server" Visible="false" CssClass="surface-field-tools">
        <h4>Field tools</h4>
        <p>Type <asp:DropDownList ID="ddlFieldTypes" runat="server" /> Sequence <asp:DropDownList ID="ddlSequence" runat="server" />
           Lookup category <asp:DropDownList ID="ddlLookupCategories" runat="server" /> Surface <asp:DropDownList ID="ddlSurfaceApps" runat="server" />
           Content <asp:DropDownList ID="ddlContent" runat="server" /> Composite <asp:DropDownList ID="ddlComposite" runat="server" />
           Action <asp:DropDownList ID="ddlActionTypes" runat="server" /></p>
    </asp:Panel>
</div>
