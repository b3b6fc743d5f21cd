/*
 * Shows a patient's subjective measurements for one surface item as a Telerik scatter-line chart
 * and a grid. ReloadControl, the ISurfaceControlBase entry point, stores the item id in ViewState
 * and then fills the chart and the grid, which both read that id. The chart is skipped when the
 * alternate view is asked for. Both fills write DtSubjectives, so after a reload it holds the
 * grid's table. Errors are logged with the user from Session and sent to the error page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net.Mail;
using System.Drawing;
using System.Web.Hosting;
using Telerik.Web.UI;
using framework_business;
using framework_library;

public partial class controls_module_medicalSubjectives : System.Web.UI.UserControl, ISurfaceControlBase
{
    /// <summary>
    /// Kept in ViewState so it survives postbacks; it holds whichever table was loaded last.
    /// </summary>
    public DataTable DtSubjectives
    {
        get { return (DataTable)ViewState["dtSubjectives"]; }
        set { ViewState["dtSubjectives"] = value; }
    }

    public int SurfaceItemId
    {
        // Returns 0 when nothing has been stored yet, as before the first ReloadControl.
        get { return (int)(ViewState["surfaceItemId"] ?? 0); }
        set { ViewState["surfaceItemId"] = value; }
    }

    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        try
        {
            // Must be set first, since FillChart and FillGrid read SurfaceItemId rather than
            // taking it as an argument.
            SurfaceItemId = controlFieldData.surfaceItemId;

            if (!alternateView)
                FillChart();

            FillGrid();
        }
        catch (Exception ex)
        {
            exception.HandleException("medicalSubjectives:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    private void FillGrid()
    {
        try
        {
            DtSubjectives = xData.GetSubjectivesAndNotesBySurfaceItemId(SurfaceItemId);
            var dataview = new DataView(DtSubjectives);
            // A table with one column or none is bound unsorted; with more, the grid shows the
            // newest Date first.
            if (DtSubjectives.Columns.Count > 1)
                dataview.Sort = "Date DESC";
            grdSubjectives.DataSource = dataview;
            grdSubjectives.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("medicalSubjectives:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
        try
        {
        }
        catch (Exception ex)
        {
            exception.HandleException("medicalSubjectives:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    private void FillChart()
    {
        var markerSize = 12;
        try
        {
            HtmlChartHolder.Visible = true;
            DtSubjectives = xData.GetSubjectivesBySurfaceItemId(SurfaceItemId);

            // With no rows no series is built and the chart is not added, so the holder, already
            // made visible, stays empty.
            if (DtSubjectives.Rows.Count > 0)
            {
                // Column 0 is not plotted; each later column becomes one series named after it, so
                // a table with columns X, A, B yields series A and B, while the x value comes from
                // the row's date column by name.
                for (var i = 0; i < DtSubjectives.Columns.Count - 1; i++)
                {
                    var series = new ScatterLineSeries();
                    series.Name = DtSubjectives.Columns[i + 1].ColumnName;

                    series.LabelsAppearance.Visible = false;
                    series.TooltipsAppearance.Visible = false;
                    series.LineAppearance.Width = 4;
                    series.MarkersAppearance.Size = markerSize;
                    foreach (DataRow row in DtSubjectives.Rows)
                    {
                        // Null measurements become 0 and are left out of the series by the measure
                        // > 0 check; decimal values are kept as they are.
                        var measure = (row[DtSubjectives.Columns[i + 1]] is System.DBNull) ? 0 : Convert.ToDecimal(row[DtSubjectives.Columns[i + 1]]);
                        var date = Convert.ToDateTime(row["date"].ToString());

                        // The x value is the date as milliseconds since the Unix epoch; a date one
                        // day after it gives 86,400,000.
                        var timestamp = date.Subtract(new DateTime(1970, 1, 1));

                        var newItem = new ScatterSeriesItem(Convert.ToDecimal(timestamp.TotalMilliseconds), measure);
                        // Zero and negative measures are dropped too, so a series may have fewer
                        // points than the table has rows.
                        if (measure > 0)
                            series.SeriesItems.Add(newItem);
                    }

                    ScatterChart.PlotArea.Series.Add(series);
                }

                HtmlChartHolder.Controls.Add(ScatterChart);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("medicalSubjectives:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    protected void Page_Init(object sender, EventArgs e)
    {

    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (IsPostBack)
            {
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("medicalSubjectives:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
