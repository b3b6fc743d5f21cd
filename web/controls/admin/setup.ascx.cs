/*
 * Fills the setup labels from the stored setup and shows only the panel that ActivePanel names;
 * ActivePanel lives in ViewState, so it survives postbacks.
 */
using System;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>The practice's setup, one panel at a time: ActivePanel names the panel ("company", "licence") that ReloadControl shows.</summary>
public partial class controls_admin_setup : System.Web.UI.UserControl
{
    protected Panel pnlCompany, pnlLicence;
    protected Label lblCode, lblSecurePath, lblIsWebsite, lblLicenceKey;

    public string ActivePanel
    {
        get { return (string)ViewState["ActivePanel"] ?? ""; }
        set { ViewState["ActivePanel"] = value; }
    }

    public void ReloadControl()
    {
        oSetup setup = handler.ReturnSetup(true);
        lblCode.Text = setup.code;
        lblSecurePath.Text = setup.securePath;
        lblIsWebsite.Text = setup.isWebsite ? "Yes" : "No";
        lblLicenceKey.Text = setup.licenceKey;
        // ActivePanel "licence" gives "pnllicence", which matches pnlLicence when case is ignored.
        // The empty default matches neither panel, so both stay hidden.
        foreach (Panel panel in new[] { pnlCompany, pnlLicence })
            panel.Visible = string.Equals(panel.ID, "pnl" + ActivePanel, StringComparison.OrdinalIgnoreCase);
    }
}
