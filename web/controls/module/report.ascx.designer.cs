public partial class controls_module_report
{
    protected global::System.Web.UI.WebControls.Label lblReportHeading;
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.GridView gvReport;
}
