using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

/// <summary>The fixed controls of every surface's markup (~/controls/surface/surface.ascx and the files BuildControl writes).</summary>
public partial class controls_surface_surface
{
    protected Label lblPanelHeading, lblSurfaceMessage, lblPageCount, lblCount;
    protected Panel pnlSurfaceGrid, pnlSurfaceGridFilter, pnlSurfaceForm, pnlSurfaceView, pnlInlineButtons, pnlFormButtons,
        pnlFormButtonsSingleItem, pnlWizzardButtons, pnlParentSurfaceOptions, pnlSurfaceFieldModal;
    protected HtmlInputText txbSearchSurface, txbPageNumber;
    protected HtmlGenericControl divFilterColumns, spnSurfaceAttachments, spnSurfaceNotes, spnSurfaceAttachmentsView, spnSurfaceNotesView;
    protected Button btnSearch, btnFilter, btnNew, btnPageBack, btnPageGo, btnPageNext, btnFieldTools, btnSave, btnSaveAndNew, btnSaveBack,
        btnSaveSingle, btnWizardBack, btnWizardNext;
    protected Repeater rptSurfaceGrid;
    protected DropDownList ddSurfaceEntries, ddlFieldTypes, ddlSequence, ddlLookupCategories, ddlSurfaceApps, ddlContent, ddlComposite, ddlActionTypes;
    protected CheckBox chkToggleLayout;
    protected LinkButton lnkSave, lnkRefresh, lnkBack;
}
