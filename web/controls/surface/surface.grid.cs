/*
 * Binds the grid side of a surface page: the child-surface grids and forms nested under pickers,
 * the column filter list boxes above the main grid, and the SQL filter text built from their
 * selections. BindChildGrid and SetActiveTabForChild both walk the same chain. It starts at a
 * surface id, goes to the current SurfaceApp's active child-form fields that point at that surface
 * by name, then to each field's parent picker, and, for tabs, to the picker's parent. Controls are
 * located by ids built from field names. BindSurfaceGridColumnFilters calls BuildSurfaceGridFilter
 * before it rebinds, so the current selections narrow the rows that repopulate the lists. Each
 * method logs its errors and redirects to /error without ending the response.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using framework_business;
using framework_library;

public partial class controls_surface_surface : ISurfaceBase
{
    /// <summary>
    /// Refreshes every child-form field of the current SurfaceApp that points at the surface with
    /// this id. For each one it loads the child rows through sp_GetChildSurfaceData and may seed
    /// them from default items when none exist. It then binds them into the grid panel's repeater
    /// or the compare panel, optionally opens the first row for inline editing or fills the
    /// single-row child form, and finally refreshes the picker's UpdatePanel.
    /// </summary>
    private void BindChildGrid(int surfaceId)
    {
        try
        {
            // The outer loop only runs when a surface with this recId exists; its name is what
            // child fields are matched against.
            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false))
            {

                // Only active fields of type SQLChildFormData on the current SurfaceApp are
                // considered, in their display sequence.
                foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", this.SurfaceApp.recId + ",1," + (int)SQLHelper.SQLDataTypeEnum.SQLChildFormData, "sequence", "pal_", false))
                {
                    // Reset per field, so an UpdatePanel found for one child field is never
                    // refreshed for another.
                    UpdatePanel up = null;

                    // The picker is the field's parent; the if is the whole loop body, and every
                    // path through it ends in a break, so at most one picker pass is made per
                    // child field.
                    foreach (oSurfaceField picker in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", surfaceField.parentId.ToString(), "", "pal_", false))
                        if (surfaceField.relationalSurface == surface.name)
                    {
                        #region  DIVS/UPD PANEL C/FIND

                        // All control ids follow one pattern: a prefix plus, for panels, the
                        // SurfaceApp recId and the field name. For example, field Orders on
                        // SurfaceApp 7 gives pnlSurfaceGrid_7_Orders in form mode.
                        HtmlGenericControl divSurfaceField = null;
                        Panel pnlGrid = null;
                        Panel pnlCompare = null;
                        Panel pnlChildForm = null;

                        if (this.pnlSurfaceForm.Visible)
                        {
                            if (this.pnlSurfaceForm.FindControl("div" + surfaceField.surfaceFieldName) != null) divSurfaceField = (HtmlGenericControl)this.pnlSurfaceForm.FindControl("div" + surfaceField.surfaceFieldName);
                            if (this.pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) pnlGrid = (Panel)this.pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                            if (this.pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) pnlCompare = (Panel)this.pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                            if (this.pnlSurfaceForm.FindControl("pnlSurfaceForm_" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) pnlChildForm = (Panel)this.pnlSurfaceForm.FindControl("pnlSurfaceForm_" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);

                            if (this.pnlSurfaceForm.FindControl("up" + picker.surfaceFieldName) != null) up = (UpdatePanel)this.pnlSurfaceForm.FindControl("up" + picker.surfaceFieldName);
                        }
                        else
                        {
                            // In view mode every id carries an extra "v" after its prefix, such as
                            // divvOrders or pnlSurfaceGrid_v7_Orders, matching the read-only
                            // copies of the controls.
                            if (this.pnlSurfaceForm.FindControl("divv" + surfaceField.surfaceFieldName) != null) divSurfaceField = (HtmlGenericControl)this.pnlSurfaceView.FindControl("divv" + surfaceField.surfaceFieldName);
                            if (this.pnlSurfaceView.FindControl("pnlSurfaceGrid_v" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) pnlGrid = (Panel)this.pnlSurfaceView.FindControl("pnlSurfaceGrid_v" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                            if (this.pnlSurfaceForm.FindControl("pnlSurfaceCompare_v" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) pnlCompare = (Panel)this.pnlSurfaceForm.FindControl("pnlSurfaceCompare_v" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                            if (this.pnlSurfaceForm.FindControl("pnlSurfaceForm_v" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) pnlChildForm = (Panel)this.pnlSurfaceForm.FindControl("pnlSurfaceForm_v" + this.SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);

                            if (this.pnlSurfaceForm.FindControl("upv" + picker.surfaceFieldName) != null) up = (UpdatePanel)this.pnlSurfaceForm.FindControl("upv" + picker.surfaceFieldName);
                        }

                        // Without the field's container div nothing is rendered for it, so this
                        // break skips the field entirely.
                        if (divSurfaceField == null)
                            break;

                        #endregion

                        DataTable dt;
                        int relationalSurfaceId = 0;
                        oSurface relationalSurface = new oSurface();

                        // Only the first surface with the related name is taken; if none matches,
                        // relationalSurfaceId stays 0 and the next check skips the field.
                        foreach (oSurface relSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", surfaceField.relationalSurface, "", "pal_", false))
                        {
                            relationalSurfaceId = relSurface.recId;
                            relationalSurface = relSurface;
                            break;
                        }

                        if (relationalSurfaceId <= 0)
                            break;
                        

                        int rowLimit = 0;

                        // relationalValues doubles as a row limit: "1" gives 1, while an empty or
                        // non-numeric value leaves rowLimit at 0.
                        int.TryParse(surfaceField.relationalValues, out rowLimit);

                        // The first query asks for rows of the related surface whose parent is the
                        // item currently open in this SurfaceApp, capped by RowLimit.
                        List<oDynamicParam> paramsList = new List<oDynamicParam>();
                        oDynamicParam paramEntity = new oDynamicParam();
                        paramEntity.paramDisplayName = "SurfaceID";
                        paramEntity.paramObject = relationalSurfaceId;
                        paramsList.Add(paramEntity);

                        paramEntity = new oDynamicParam();
                        paramEntity.paramDisplayName = "ParentSurfaceItemId";
                        paramEntity.paramObject = this.SurfaceAppItemId;
                        paramsList.Add(paramEntity);

                        paramEntity = new oDynamicParam();
                        paramEntity.paramDisplayName = "RowLimit";
                        paramEntity.paramObject = rowLimit;
                        paramsList.Add(paramEntity);

                        dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", paramsList, "pal_", false);

                        // When no child rows exist and the field is set to default to current, the
                        // default rows are copied. These are the rows this surface holds with
                        // ParentSurfaceItemId 0, and each copy becomes a new item under the
                        // current parent.
                        if (dt.Rows.Count == 0 && surfaceField.defaultToCurrent)
                        {
                            // userId stays 0 when no user is in session, and the copies are then
                            // saved with createdBy 0.
                            int userId = 0;
                            if (utils.verifySession("user")) userId = ((oUser)Session["user"]).recId;

                            // Loaded once so each copied value can be matched to its field
                            // definition without a query per value.
                            ArrayList surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surface.recId.ToString(), "", "pal_", false);

                            paramsList = new List<oDynamicParam>();
                            paramEntity = new oDynamicParam();
                            paramEntity.paramDisplayName = "SurfaceID";
                            paramEntity.paramObject = surface.recId;
                            paramsList.Add(paramEntity);

                            paramEntity = new oDynamicParam();
                            paramEntity.paramDisplayName = "ParentSurfaceItemId";
                            paramEntity.paramObject = 0;
                            paramsList.Add(paramEntity);

                            // No RowLimit is passed here, so every default row is copied.
                            foreach (DataRow r in xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", paramsList, "pal_", false).Rows)
                            {
                                string defSurfaceItemId = r["itemID"].ToString();

                                oSurfaceItem newSurfaceItem = new oSurfaceItem();
                                newSurfaceItem.createdBy = userId;
                                newSurfaceItem.dateCreated = DateTime.Now;
                                newSurfaceItem.isActive = true;
                                newSurfaceItem.isDeleted = false;
                                newSurfaceItem.isWizardCompleted = false;
                                newSurfaceItem.lastTabCompleted = 0;
                                newSurfaceItem.surfaceId = surface.recId;
                                // The id returned by SaveTyped is kept because the copied field
                                // values below must point at the new item.
                                newSurfaceItem.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), newSurfaceItem, "pal_", false);

                                foreach (oSurfaceFieldData surfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", defSurfaceItemId, "", "pal_", false))
                                {
                                    // Zeroing recId and re-pointing surfaceItemId makes each saved
                                    // copy belong to the new item rather than to the default one.
                                    surfaceFieldData.recId = 0;
                                    surfaceFieldData.surfaceItemId = newSurfaceItem.recId;
                                    foreach (oSurfaceField field in surfaceFields)
                                        if (field.recId == surfaceFieldData.surfaceFieldID)
                                        {
                                            // Only the value whose field is named
                                            // ParentSurfaceItemId is rewritten, to the current
                                            // parent; every other copied value keeps the default's
                                            // content.
                                            if (field.surfaceFieldName != "ParentSurfaceItemId") break;
                                            surfaceFieldData.surfaceFieldValueNum = this.ParentSurfaceItemId;
                                            break;
                                        }
                                    surfaceFieldData.recId = xData.SaveTyped("recId", typeof(oSurfaceFieldData), surfaceFieldData, "pal_", false);
                                }
                            }

                            // The rows are re-read using the surface id and ParentSurfaceItemId,
                            // which are the keys the copies were saved under.
                            paramsList = new List<oDynamicParam>();
                            paramEntity = new oDynamicParam();
                            paramEntity.paramDisplayName = "SurfaceID";
                            paramEntity.paramObject = surface.recId;
                            paramsList.Add(paramEntity);

                            paramEntity = new oDynamicParam();
                            paramEntity.paramDisplayName = "ParentSurfaceItemId";
                            paramEntity.paramObject = this.ParentSurfaceItemId;
                            paramsList.Add(paramEntity);

                            dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", paramsList, "pal_", false);
                        
                        }

                        if (pnlGrid != null)
                        {
                            Repeater rptChild = null;

                            // Only direct children of the grid panel are checked. Aggregates are
                            // set on dt before each bind, and if more than one repeater sits
                            // there, the last one ends up in rptChild.
                            foreach (Control c in pnlGrid.Controls)
                                if (c.GetType() == typeof(Repeater))
                                {
                                    rptChild = (Repeater)c;
                                    SetAggregates(dt, surface.recId);
                                    rptChild.DataSource = dt;
                                    rptChild.DataBind();
                                }

                            // A comparable field replaces its grid with the compare panel; the
                            // grid is still bound above but hidden.
                            if (surfaceField.isComparable && pnlCompare != null)
                            {
                                BindCompareDropdowns(relationalSurface, surfaceField.surfaceFieldName);
                                pnlCompare.Visible = true;
                                pnlGrid.Visible = false;
                            }
                            else if (rptChild != null && rptChild.Items.Count > 0 && dt.Rows.Count > 0 && dt.Columns["itemId"] != null && !surfaceField.isReadOnly) //EDIT/INSERT IN SUBFORM??
                            {
                                foreach (oSurfaceGridOptions gridOptions in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", relationalSurface.recId.ToString(), "", "pal_", false))
                                {
                                    // Only the first grid-options record of the related surface is
                                    // considered, because both paths through this loop end in a
                                    // break. Editing starts only when it allows edit and has edit
                                    // type 3.
                                    if (!gridOptions.allowEdit || gridOptions.surfaceGridEditTypeId != 3) break;

                                    // The first data row is assumed to line up with the repeater's
                                    // first item.
                                    int relationalItemId = int.Parse(dt.Rows[0]["itemId"].ToString());
                                    RepeaterItem surfaceRowEntry = rptChild.Items[0];

                                    //edit the singular child
                                    EditChild(relationalItemId, surfaceRowEntry, false);

                                    break;
                                } 
                            }
                        }

                        // A relationalValues of "1" also capped the query above at one row, so the
                        // child form shows that single child item.
                        if (surfaceField.relationalValues == "1" && pnlChildForm != null)
                        {
                            pnlChildForm.Visible = true;

                            //ATTEMPT TO POPULATE CHILD FORM IF RELATIONAL VALUES == 1
                            if (dt.Rows.Count > 0)
                            {
                                // If no surface item carries this id, si stays a new empty
                                // oSurfaceItem and that is what PopulateSurfaceView receives.
                                int childItemID = dt.Rows[0].Field<int>("itemID");
                                oSurfaceItem si = new oSurfaceItem();

                                foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", childItemID.ToString(), "", "pal_", false))
                                    si = item;

                                this.PopulateSurfaceView(si, true);

                                // Scans the surface's fields of type id 2 for view-mode
                                // UpdatePanels whose id embeds surfaceId. Each hit replaces up, so
                                // the last one found is the panel refreshed below.
                                foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", surface.recId + "," + 2, "", "pal_", false))
                                    if (this.pnlSurfaceForm.FindControl("upv" + surfaceId + sf.surfaceFieldName) != null) up = (UpdatePanel)this.pnlSurfaceForm.FindControl("upv" + surfaceId + sf.surfaceFieldName);
                            }
                        }

                        // With no UpdatePanel there is nothing to refresh, but the bindings above
                        // have already been applied.
                        if (up == null)
                            break;

                        up.Update();

                        // Ends the picker loop after one pass, so a field is processed at most
                        // once.
                        break;                  
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
            // Passing false to Redirect lets the current request finish instead of aborting the
            // thread.
            Response.Redirect("/error", false);

        }
    }
    
    /// <summary>
    /// Turns the selected items of every visible filter list box into SQL text of the form "Field
    /// IN (...)", joined with AND. It returns "" when the filter area is hidden, nothing is
    /// selected, or an exception occurs.
    /// </summary>
    private string BuildSurfaceGridFilter()
    {
        string retVal = "";

        try
        {
            // While the filter area is hidden its list boxes are ignored, so a hidden filter never
            // narrows the data.
            if (this.divFilterColumns.Visible)
            {
                StringBuilder filterSB = new StringBuilder();

                foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isFilter", this.SurfaceApp.recId + ",1", "sequence", "pal_", false))
                {

                    ListBox col = (ListBox)this.divFilterColumns.FindControl("colFilter_" + sf.surfaceFieldName);

                    if (col != null)
                    {
                        bool isNumeric = false;

                        // Int and decimal fields are emitted as bare numbers; every other type is
                        // emitted as a quoted string.
                        if (sf.surfaceFieldTypeId == (int)SQLHelper.SQLDataTypeEnum.SQLInt || sf.surfaceFieldTypeId == (int)SQLHelper.SQLDataTypeEnum.SQLDecimal)
                            isNumeric = true;

                        int[] selectedIndices = col.GetSelectedIndices();
                        string filterValues = "";

                        for (int i = 0; i < selectedIndices.Count(); i++)
                        {
                            string val = col.Items[selectedIndices[i]].Value;
                            // "(blank)" is the label BindSurfaceGridColumnFilters gives empty
                            // values, and it is turned back into an empty string here.
                            if (val == "(blank)") val = "";
                            // Numbers are parsed in the user's culture and written in invariant
                            // form, so "1,234.5" under en-US becomes 1234.5. A value that does not
                            // parse, including a blank, is dropped from the list.
                            if (isNumeric)
                            {
                                decimal num;
                                if (!decimal.TryParse(val, NumberStyles.Number, CultureInfo.CurrentCulture, out num)) continue;
                                val = num.ToString(CultureInfo.InvariantCulture);
                            }
                            else val = val.Replace("'", "''");
                            // Text values have embedded quotes doubled and are then wrapped in
                            // quotes. For example, selecting Open and O'Neil on Status gives
                            // 'Open', 'O''Neil'.
                            if (filterValues == string.Empty)
                                filterValues = "" + (isNumeric ? "" : "'") + val + (isNumeric ? "" : "'");
                            else
                                filterValues = filterValues + ", " + (isNumeric ? "" : "'") + val + (isNumeric ? "" : "'");
                        }

                        // A field contributes only if at least one value survived. The first
                        // clause has no leading AND, which gives for example "Status IN ('Open') "
                        // followed by " AND Qty IN (2, 5) " on a new line.
                        if (filterValues != string.Empty)

                            if (filterSB.ToString() == string.Empty) filterSB.AppendLine(sf.surfaceFieldName + " IN (" + filterValues + ") ");
                            else filterSB.AppendLine(" AND " + sf.surfaceFieldName + " IN (" + filterValues + ") ");

                    }

                }
                retVal = filterSB.ToString();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
        

        return retVal;

    }

    /// <summary>
    /// Repopulates each filter list box with the distinct values of its column in the current grid
    /// data, and hides any filter whose show/hide rule is not met. With retainSelections, prior
    /// selections both narrow that data and are reselected afterwards.
    /// </summary>
    private void BindSurfaceGridColumnFilters(bool retainSelections)
    {
        bool bFilterZoneDisplayed = false;

        try
        {
            // Returning from inside try still runs finally, so an early exit hides the whole
            // filter area.
            if (this.SurfaceApp == null) return;

            if (!this.MainGridOptions.allowFilter) return;

            string filterSQL = "";
            // The filter must be built before any list box is rebound, because rebinding replaces
            // the items that hold the selections.
            if (retainSelections) filterSQL = BuildSurfaceGridFilter();

            int ourUserId = 0;

            oUser loggedInUser = new oUser();
            if (utils.verifySession("user")) loggedInUser = (oUser)Session["user"];

            // ourUserId is set only for a ROAM user on a user-linked SurfaceApp; otherwise 0 is
            // passed to both data queries.
            if (SurfaceApp.linkUser && loggedInUser.userType == (int)oUser.enumtype.ROAM) ourUserId = loggedInUser.recId;
            
            int rowCount = xData.GetSurfaceDataCount(SurfaceApp.recId, ourUserId, filterSQL, false);

            string searchValue = this.txbSearchSurface.Value;

            // Asking for one page that starts at 0 with rowCount rows fetches every matching row,
            // so the distinct values reflect the whole filtered set. The search box text is also
            // applied.
            DataTable dt = xData.GetSurfaceDataPaged(SurfaceApp.recId, 0, rowCount, "", searchValue, this.User.recId, ourUserId, filterSQL, false);
            
            int actionIdHiddenShow = 0;

            // If several actions match, the last one's id is kept; if none match, the id stays 0.
            foreach (oSurfaceAction sa in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType,action", ((int)oSurfaceAction.enumActionType.AFFECTSHOWHIDE) + ",Visible", "", "pal_", false))
                actionIdHiddenShow = sa.recId;
            
            bool bFilterVisible = true;

            ArrayList surfaceFieldList = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isFilter", this.SurfaceApp.recId + ",1", "sequence", "pal_", false);

            foreach (oSurfaceField sf in surfaceFieldList)
            {
                HtmlGenericControl filterDiv = (HtmlGenericControl)this.divFilterColumns.FindControl("divFilter_" + sf.surfaceFieldName);
                ListBox col = (ListBox)this.divFilterColumns.FindControl("colFilter_" + sf.surfaceFieldName);

                if (col != null && filterDiv != null)
                {
                    #region Check AffectsShowHide

                    bFilterVisible = true;

                    // A field tied to the show/hide action starts hidden and is shown only when
                    // its source field has a selected value listed in actionValue.
                    if (sf.actionType == (int)oSurfaceAction.enumActionType.AFFECTSHOWHIDE && sf.action == actionIdHiddenShow)
                    {
                        bFilterVisible = false;

                        string actionValueList = "";
                        // Each value is wrapped in pipes, so "A;B" becomes "|A||B|". The test for
                        // "|A|" then matches whole values only, and A does not match inside AB.
                        foreach (string actionV in sf.actionValue.Split(';')) actionValueList = actionValueList + "|" + actionV + "|";

                        foreach (oSurfaceField sfAc in surfaceFieldList)
                        {
                            // The source field is searched only among the filter fields; if it is
                            // not one, or its list box is missing, the dependent filter stays
                            // hidden.
                            if (sfAc.recId == sf.actionSource)
                            {
                                ListBox colAc = (ListBox)this.divFilterColumns.FindControl("colFilter_" + sfAc.surfaceFieldName);
                                if (colAc == null) break;

                                // The source's selections are read as they stand at this point,
                                // which for a source earlier in the sequence means after it has
                                // been rebound.
                                foreach (ListItem itm in colAc.Items)
                                {
                                    if (itm.Selected && actionValueList.Contains("|" + itm.Value + "|"))
                                    {
                                        bFilterVisible = true;
                                        break;
                                    }
                                }

                                break;
                            }
                        }
                    }

                    //change container div's display
                    if (bFilterVisible)
                    {
                        filterDiv.Visible = true;
                        filterDiv.Attributes.Remove("style");
                    }
                    else
                    {
                        // A hidden filter loses its items and selections, so
                        // BuildSurfaceGridFilter emits nothing for it, and it is skipped before
                        // binding.
                        col.ClearSelection();
                        col.Items.Clear();
                        filterDiv.Attributes.Add("style", "display: none");
                        continue;
                    }

                    #endregion

                    // Selected values are captured before DataBind, which rebuilds the items.
                    int[] selectedIndices = col.GetSelectedIndices();
                    string[] values = new string[selectedIndices.Count()];
                    
                    for (int i = 0; i < selectedIndices.Count(); i++)
                        values[i] = col.Items[selectedIndices[i]].Value;

                    // ToTable with distinct set to true returns one row per distinct value of this
                    // column.
                    DataTable distinctValues = dt.DefaultView.ToTable(true, new string[] { sf.surfaceFieldName });

                    foreach (DataRow r in distinctValues.Rows)
                    {
                        // Empty or whitespace-only values are shown as "(blank)", which
                        // BuildSurfaceGridFilter maps back to an empty string.
                        if (r[0].ToString().Trim() == string.Empty)
                            r[0] = "(blank)";
                    }

                    col.DataSource = distinctValues;

                    col.DataTextField = sf.surfaceFieldName;
                    col.DataValueField = sf.surfaceFieldName;

                    col.DataBind();

                    bFilterZoneDisplayed = true;

                    // A previously selected value that no longer appears in the new items is
                    // simply not reselected.
                    if (retainSelections)
                        foreach (string value in values)
                            foreach (ListItem itm in col.Items)
                                if (itm.Value == value) itm.Selected = true;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
        finally
        {
            // Runs on every exit, including early returns and exceptions. The filter area stays
            // visible only if at least one list box was bound.
            if (bFilterZoneDisplayed)
                this.divFilterColumns.Visible = true;
            else
                this.divFilterColumns.Visible = false;
        }
    }

    /// <summary>
    /// Makes the tab holding the child-form field for the surface with this id the active tab. It
    /// follows the chain from child field to picker to the picker's parent tab, and stores that
    /// tab's client id.
    /// </summary>
    private void SetActiveTabForChild(int surfaceId)
    {
        try
        {
            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false))
            {
                foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", this.SurfaceApp.recId + ",1," + (int)SQLHelper.SQLDataTypeEnum.SQLChildFormData, "sequence", "pal_", false))
                {
                    if (surfaceField.relationalSurface == surface.name)
                    {
                        foreach (oSurfaceField picker in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", surfaceField.parentId.ToString(), "", "pal_", false))
                        {
                            // The tab is the picker's parent field; its list item id is li_f or
                            // li_v plus the tab's field name, chosen by whether the form or the
                            // view is showing.
                            foreach (oSurfaceField tab in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", picker.parentId.ToString(), "", "pal_", false))
                            {
                                HtmlGenericControl tabPanel;

                                if (pnlSurfaceForm.Visible)
                                    tabPanel = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + tab.surfaceFieldName);
                                else
                                    tabPanel = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_v" + tab.surfaceFieldName);

                                // If the tab's list item is missing, ActiveTabPanel keeps its
                                // previous value.
                                if (tabPanel == null)
                                    break;

                                // ClientID is stored rather than the server id because it is the
                                // id the element carries in the rendered page.
                                this.ActiveTabPanel = tabPanel.ClientID;
                                break;
                            }
                            break;
                        }
                        // Only the first child field matching the surface is used, along with its
                        // first picker and first tab.
                        break;
                    }

                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }


}
