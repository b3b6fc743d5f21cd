/*
 * Builds a tabular report from a report definition and shows it in a GridView. On the first
 * request only, Page_Load takes the oReport in the Report property and calls BindReportGrid. That
 * method turns the report's fields into columns, picks a main surface and makes one report row per
 * row of that surface's data, copying values directly or through CalculateCustomReportFieldValue.
 * For client code STUD-1 and reports whose name contains "Document", cells hold Yes, No or N/A
 * answers and a Status column sums up each row. RowDataBound then swaps those answers for icons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Data;
using framework_business;
using framework_library;

public partial class controls_module_report : System.Web.UI.UserControl
{
    public oReport Report
    {
        // Stored in ViewState, so it must be set before Page_Load and is still there on postbacks,
        // where the grid is not rebuilt.
        get { return (oReport)ViewState["Report"]; }
        set { ViewState["Report"] = value; }
    }

    /// <summary>
    /// Returns "" unless the client code is STUD-1 and the field is of type Field, so Calculation
    /// fields always come back empty here. For a field on the main surface it copies the row's
    /// value. For a field on another surface it answers "Yes" only when every child row of this
    /// main row has "Yes" or "N/A" in that field.
    /// </summary>
    private string CalculateCustomReportFieldValue(ArrayList surfaceFields, oReportField rptField, DataTable dtSurfaceData, DataRow rowSurface, int mainSurfaceId)
    {
        // This is also what is returned after an exception, once the error is logged.
        var value = "";
        try
        {
            var setupClient = handler.ReturnSetup(false);

            if (setupClient.code == "STUD-1")
            {
                if (rptField.reportFieldTypeId == (int)pNums.ReportFieldType.Field)
                {
                    if (mainSurfaceId != rptField.surfaceId)
                    {
                        var isOk = true;
                        DataTable dtChildData;
                        // Child data is cached in ViewState for the current main row and child
                        // surface (its id is the table's name); BindReportGrid clears it before
                        // each row so one row's children are not reused for the next.
                        if (ViewState["ChildData"] != null && ((DataTable)ViewState["ChildData"]).TableName == rptField.surfaceId.ToString())
                        {
                            dtChildData = (DataTable)ViewState["ChildData"];
                        }
                        else
                        {
                            var surfaceItemId = 0;
                            // The DataRow indexer gives DBNull rather than null, so a missing item
                            // id reaches TryParse as "" and leaves surfaceItemId at 0.
                            if (rowSurface["itemId"] != null)
                            {
                                int.TryParse(rowSurface["itemId"].ToString(), out surfaceItemId);
                            }

                            var sqlParameters = new List<oDynamicParam>();

                            var surfaceId = new oDynamicParam
                            {
                                paramDisplayName = "SurfaceID",
                                paramObject = rptField.surfaceId
                            };
                            sqlParameters.Add(surfaceId);

                            var parentSurfaceItemId = new oDynamicParam
                            {
                                paramDisplayName = "ParentSurfaceItemId",
                                paramObject = surfaceItemId
                            };
                            sqlParameters.Add(parentSurfaceItemId);

                            var rowLimit = new oDynamicParam
                            {
                                paramDisplayName = "RowLimit",
                                paramObject = 0
                            };
                            sqlParameters.Add(rowLimit);
                            var gridOnly = new oDynamicParam
                            {
                                paramDisplayName = "GridOnly",
                                paramObject = 0
                            };
                            sqlParameters.Add(gridOnly);

                            // The table is named after the child surface id so the cache check
                            // above can tell which surface it holds; only one child surface is
                            // cached at a time, so fields that alternate between two child
                            // surfaces reload each time.
                            dtChildData = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", sqlParameters, "pal_", false);
                            dtChildData.TableName = rptField.surfaceId.ToString();
                            ViewState["ChildData"] = dtChildData;
                        }
                        // Only the first matching surface field is looked at, because of the final
                        // break; if none matches, or its column is absent, isOk stays true.
                        foreach (oSurfaceField sField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,recId", rptField.surfaceId + "," + rptField.surfaceFieldId, "", "pal_", false))
                        {
                            foreach (DataColumn c in dtChildData.Columns)
                            {
                                if (c.ColumnName == sField.surfaceFieldName)
                                {
                                    // Example: child values Yes, N/A give "Yes"; Yes, No, Yes stop
                                    // at the second row and give "No"; no child rows at all give
                                    // "Yes".
                                    foreach (DataRow r in dtChildData.Rows)
                                    {
                                        var fieldValue = r[c.ColumnName].ToString();
                                        if (fieldValue != "Yes" && fieldValue != "N/A")
                                        {
                                            isOk = false;
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                            break;
                        }

                        value = isOk ? "Yes" : "No";
                    }
                    else
                    {
                        // Same lookup as the Field branch of BindReportGrid: the surface field
                        // whose recId equals the report field's surfaceFieldId names the column to
                        // copy.
                        foreach (oSurfaceField sField in surfaceFields)
                        {
                            if (sField.recId == rptField.surfaceFieldId)
                            {
                                foreach (DataColumn c in dtSurfaceData.Columns)
                                {
                                    if (c.ColumnName == sField.surfaceFieldName)
                                    {
                                        value = rowSurface[c.ColumnName].ToString();
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
        return value;
    }

    private void BindReportGrid(oReport report)
    {
        try
        {
            var setupClient = handler.ReturnSetup(false);

            var reportFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oReportField), "reportId", report.recId.ToString());

            // Nothing is bound when the report has no fields, so the grid keeps whatever it had.
            if (reportFields != null && reportFields.Count > 0)
            {
                var mainSurfaceId = 0;

                var dt = new DataTable();
                foreach (oReportField rField in reportFields)
                {
                    // The main surface is the first report field's surface; for STUD-1 it is that
                    // of the first field, in the order returned, with sequence 5 or less. If none
                    // qualifies, mainSurfaceId stays 0 and is used as is.
                    if (mainSurfaceId == 0)
                    {
                        if (setupClient.code == "STUD-1")
                        {
                            if (rField.sequence <= 5)
                                mainSurfaceId = rField.surfaceId;
                        }
                        else
                        {
                            mainSurfaceId = rField.surfaceId;
                        }
                    }
                    // Each report field becomes a column named by reportFieldName, so two fields
                    // with the same name make Columns.Add throw DuplicateNameException.
                    dt.Columns.Add(rField.reportFieldName);
                }

                var surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", mainSurfaceId.ToString());

                var dtSurfaceData = xData.GetSurfaceDataAll(mainSurfaceId, true);

                // Each row of the main surface's data becomes exactly one report row.
                foreach (DataRow row in dtSurfaceData.Rows)
                {
                    if (ViewState["ChildData"] != null)
                        ViewState.Remove("ChildData");

                    var newRow = dt.NewRow();

                    foreach (oReportField rField in reportFields)
                    {
                        // For STUD-1 Document reports every field, of any type, goes through
                        // CalculateCustomReportFieldValue so child surfaces are reduced to Yes or
                        // No; otherwise only Calculation fields do.
                        if (rField.reportFieldTypeId == (int)pNums.ReportFieldType.Calculation
                            ||
                            (setupClient.code == "STUD-1" && report.name.Contains("Document")))
                        {
                            newRow[rField.reportFieldName] = CalculateCustomReportFieldValue(surfaceFields, rField, dtSurfaceData, row, mainSurfaceId);

                        }
                        else if (rField.reportFieldTypeId == (int)pNums.ReportFieldType.Field)
                        {
                            // A Field whose surface field is not found among the main surface's
                            // fields leaves its cell DBNull.
                            foreach (oSurfaceField sField in surfaceFields)
                            {
                                if (sField.recId == rField.surfaceFieldId)
                                {
                                    foreach (DataColumn c in dtSurfaceData.Columns)
                                    {
                                        if (c.ColumnName == sField.surfaceFieldName)
                                        {
                                            newRow[rField.reportFieldName] = row[c.ColumnName].ToString();
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    if (setupClient.code == "STUD-1" && report.name.Contains("Document"))
                    {
                        var isOk = true;
                        foreach (DataColumn c in dt.Columns)
                        {
                            // Name columns and the Status column itself are skipped; Surname needs
                            // its own test because EndsWith is case-sensitive and Surname ends in
                            // lowercase name.
                            if (c.ColumnName == "Status" || c.ColumnName.EndsWith("Name") || c.ColumnName.EndsWith("Surname"))
                            {
                               continue;
                            }
                            // An unset cell is DBNull, never null, and its empty string is neither
                            // Yes nor N/A, so any unfilled field makes the Status No.
                            if (newRow[c] != null && !(newRow[c].ToString() == "Yes" || newRow[c].ToString() == "N/A"))
                            {
                                isOk = false;
                                break;
                            }
                        }
                        // The DataRow indexer throws ArgumentException when the table has no
                        // Status column, so such a report ends in the catch and the error page.
                        if (newRow["Status"] != null)
                            newRow["Status"] = (isOk ? "Yes" : "No");
                    }
                    dt.Rows.Add(newRow);
                }

                gvReport.DataSource = dt;
                gvReport.DataBind();

                if (gvReport.HeaderRow != null)
                {
                    // Makes the header row render inside a thead element.
                    gvReport.HeaderRow.TableSection = TableRowSection.TableHeader;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The report is built only on the first request; postbacks do not rebuild it here.
            if (!IsPostBack)
            {
                if (Report == null)
                {
                    lblReportHeading.Text = "Report could not be loaded.";
                    pnlResult.Visible = true;
                }
                else
                {
                    lblReportHeading.Text = Report.name;

                    BindReportGrid(Report);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    protected void gvReport_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var setupClient = handler.ReturnSetup(false);

                // Other clients and reports keep their plain text cells.
                if (setupClient.code == "STUD-1" && Report.name.Contains("Document"))
                {
                    for (int i = 0; i < e.Row.Cells.Count; i++)
                    {
                        var tblCell = e.Row.Cells[i];
                        tblCell.Style.Add("text-align", "center");
                        tblCell.Style.Add("vertical-align", "middle");

                        // Cells at index 1 and 2 stay as text; every other cell, the first
                        // included, is replaced by an icon.
                        if (i > 0 && i < 3) continue;

                        // Each value is kept in a hidden span before the icon, so the text stays
                        // in the markup: Yes and N/A get check icons in different palette classes,
                        // No gets a cross, and anything else, such as an empty cell, gets a
                        // different cross.
                        if (tblCell.Text == "Yes")
                            tblCell.Text = "<span style='display:none'>" + tblCell.Text + "</span><i class=\"fa fa-check-circle-o palette-edit\" aria-hidden=\"true\" ></i>";
                        else if (tblCell.Text == "N/A")
                            tblCell.Text = "<span style='display:none'>" + tblCell.Text + "</span><i class=\"fa fa-check-circle-o palette-add\" aria-hidden=\"true\" ></i>";
                        else if (tblCell.Text == "No")
                            tblCell.Text = "<span style='display:none'>" + tblCell.Text + "</span><i class=\"fa fa-times-circle-o palette-remove\" aria-hidden=\"true\" ></i>";
                        else
                            tblCell.Text = "<span style='display:none'>" + tblCell.Text + "</span><i class=\"fa fa-times-circle-o palette-back\" aria-hidden=\"true\" ></i>";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("report:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
