/*
 * Lists every report by name and, on a first load with a numeric ?report=id, hands that report to
 * the embedded report module before the module's own Page_Load draws it.
 */
using System;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>Lists the reports and hands the one chosen (?report=id) to the report module, which draws its grid.</summary>
public partial class controls_admin_report : System.Web.UI.UserControl
{
    protected Repeater rptReports;
    protected controls_module_report reportModule;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (IsPostBack)
            return;
        rptReports.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oReport), "", "", "name", "pal_", false);
        rptReports.DataBind();

        int reportId;
        if (int.TryParse(Request.QueryString["report"], out reportId))
        {
            // If no report has that id, Report stays null and the module shows its "could not be
            // loaded" message.
            foreach (oReport report in xData.GetTypedByCriteriaSpecific("recId", typeof(oReport), "recId", reportId.ToString(), "", "pal_", false))
                reportModule.Report = report;
            reportModule.Visible = true;
        }
    }
}
