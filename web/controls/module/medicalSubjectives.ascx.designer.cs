public partial class controls_module_medicalSubjectives
{
    protected global::System.Web.UI.WebControls.GridView grdSubjectives;
    protected global::System.Web.UI.WebControls.PlaceHolder HtmlChartHolder;
    protected global::Telerik.Web.UI.RadHtmlChart ScatterChart;
}
