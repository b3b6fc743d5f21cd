using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>The surface's calculated fields, show/hide rules, tabs and wizard, children, attachments, notes and field tools.</summary>
public partial class controls_surface_surface : ISurfaceBase
{
    #region calculated fields

    /// <summary>
    /// The text of a Lookup field for a value: its actionValue lists bands "lower:text" joined by ';', and the band
    /// with the greatest lower bound not above the value gives the text ("" below every band).
    /// </summary>
    private string CalculateLookup(oSurfaceField field, decimal value)
    {
        string text = "";
        decimal best = decimal.MinValue;
        foreach (string band in field.actionValue.Split(';'))
        {
            int colon = band.IndexOf(':');
            decimal lower;
            if (colon > 0 && decimal.TryParse(band.Substring(0, colon), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out lower)
                && lower <= value && lower >= best)
            {
                best = lower;
                text = band.Substring(colon + 1);
            }
        }
        return text;
    }

    /// <summary>Writes the whole years from the date in one form field (dd/MM/yyyy) to today into another.</summary>
    private void CalculateAge(string dateFieldName, string ageFieldName)
    {
        TextBox date = pnlSurfaceForm.FindControl(dateFieldName) as TextBox;
        TextBox age = pnlSurfaceForm.FindControl(ageFieldName) as TextBox;
        if (date == null || age == null)
            return;
        DateTime born = utils.formatStringToDate(date.Text);
        age.Text = born.Year > 1900 ? utils.FormatAge(born, DateTime.Now).years.ToString() : "";
    }

    /// <summary>Chooses the patient type from the patient's age, when none is chosen: a child type under 18, else an adult one.</summary>
    private void SetPatientType(string fieldName)
    {
        DropDownList type = pnlSurfaceForm.FindControl(fieldName) as DropDownList;
        TextBox age = pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_Age") as TextBox;
        int years;
        if (type == null || age == null || !int.TryParse(age.Text, out years) || (type.SelectedValue != "" && type.SelectedValue != "0"))
            return;
        string[] wanted = years < 18 ? new[] { "child", "minor", "paediatric" } : new[] { "adult" };
        ListItem match = type.Items.Cast<ListItem>().FirstOrDefault(i => wanted.Any(w => i.Text.ToLowerInvariant().Contains(w)));
        if (match != null)
            type.SelectedValue = match.Value;
    }

    #endregion

    #region show/hide actions

    /// <summary>The fields shown only when another field holds one of the values in their actionValue (';'-separated).</summary>
    private ArrayList ShowHideFields()
    {
        ArrayList fields = new ArrayList();
        foreach (oSurfaceAction visible in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType,action", (int)oSurfaceAction.enumActionType.AFFECTSHOWHIDE + ",Visible", "", "pal_", false))
            foreach (oSurfaceField field in ActiveFields(SurfaceApp.recId))
                if (field.actionType == (int)oSurfaceAction.enumActionType.AFFECTSHOWHIDE && field.action == visible.recId)
                    fields.Add(field);
        return fields;
    }

    /// <summary>Shows or hides the fields whose show/hide source is that field, by the values (texts or ids) chosen in it.</summary>
    private void ApplyShowHide(int sourceFieldId, string[] chosen)
    {
        foreach (oSurfaceField field in ShowHideFields())
        {
            if (field.actionSource != sourceFieldId)
                continue;
            Control container = pnlSurfaceForm.FindControl("divs" + field.surfaceFieldName);
            if (container != null)
                container.Visible = field.actionValue.Split(';').Any(v => chosen.Contains(v.Trim(), StringComparer.OrdinalIgnoreCase));
        }
    }

    private int FieldIdOf(string controlId)
    {
        foreach (oSurfaceField field in ActiveFields(SurfaceApp.recId))
            if (field.surfaceFieldName == controlId)
                return field.recId;
        return 0;
    }

    private void SetToggleViewActionVisibilityPicklist(DropDownList list)
    {
        ApplyShowHide(FieldIdOf(list.ID), list.SelectedIndex < 0 ? new string[0] : new[] { list.SelectedItem.Text, list.SelectedValue });
    }

    private void SetToggleViewActionVisibilityRadioButtonList(RadioButtonList list)
    {
        ApplyShowHide(FieldIdOf(list.ID), list.SelectedIndex < 0 ? new string[0] : new[] { list.SelectedItem.Text, list.SelectedValue });
    }

    /// <summary>A checkbox of a checkbox-list panel (ID field_lookupId): the panel's checked boxes decide.</summary>
    private void SetToggleViewActionVisibilityCheckboxList(CheckBox box)
    {
        string fieldName = box.ID.Substring(0, box.ID.LastIndexOf('_'));
        Control panel = pnlSurfaceForm.FindControl(fieldName);
        string[] chosen = panel == null ? new string[0] : Descendants(panel).OfType<CheckBox>().Where(c => c.Checked)
            .SelectMany(c => new[] { c.Text, c.ID.Substring(c.ID.LastIndexOf('_') + 1) }).ToArray();
        ApplyShowHide(FieldIdOf(fieldName), chosen);
    }

    private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
    {
        foreach (Control child in control.Controls)
        {
            yield return child;
            foreach (Control grandChild in Descendants(child))
                yield return grandChild;
        }
    }

    /// <summary>Applies every show/hide rule of the form from the values its source controls hold.</summary>
    private void SetCustomVisible()
    {
        foreach (oSurfaceField field in ShowHideFields())
            foreach (oSurfaceField source in ActiveFields(SurfaceApp.recId))
                if (source.recId == field.actionSource)
                {
                    Control control = pnlSurfaceForm.FindControl(source.surfaceFieldName);
                    if (control is DropDownList)
                        SetToggleViewActionVisibilityPicklist((DropDownList)control);
                    else if (control is RadioButtonList)
                        SetToggleViewActionVisibilityRadioButtonList((RadioButtonList)control);
                    else if (control is CheckBoxList)
                        ApplyShowHide(source.recId, ((CheckBoxList)control).Items.Cast<ListItem>().Where(i => i.Selected).SelectMany(i => new[] { i.Text, i.Value }).ToArray());
                    else if (control is Panel)
                        ApplyShowHide(source.recId, Descendants(control).OfType<CheckBox>().Where(c => c.Checked)
                            .SelectMany(c => new[] { c.Text, c.ID.Substring(c.ID.LastIndexOf('_') + 1) }).ToArray());
                }
    }

    /// <summary>The postback of a show/hide source control.</summary>
    protected void ShowHideSource_Changed(object sender, EventArgs e)
    {
        if (sender is DropDownList)
            SetToggleViewActionVisibilityPicklist((DropDownList)sender);
        else if (sender is RadioButtonList)
            SetToggleViewActionVisibilityRadioButtonList((RadioButtonList)sender);
        else if (sender is CheckBox)
            SetToggleViewActionVisibilityCheckboxList((CheckBox)sender);
        else
            SetCustomVisible();
    }

    /// <summary>Ticks the checkbox of a bound multiselect field (or its child field) from the item's stored value.</summary>
    private void SetSurfaceControlState(oSurfaceItem item, ArrayList data, oSurfaceField field, oSurfaceField childField)
    {
        oSurfaceField target = childField ?? field;
        CheckBox box = pnlSurfaceForm.FindControl(target.surfaceFieldName) as CheckBox;
        if (box == null)
            return;
        box.Checked = data.Cast<oSurfaceFieldData>().Any(d => d.surfaceFieldID == target.recId && d.surfaceItemId == item.recId && d.surfaceFieldValueBool);
    }

    #endregion

    #region tabs and wizard

    private HtmlGenericControl Tab(oSurfaceField tab, bool isView)
    {
        return pnlSurfaceForm.FindControl((isView ? "li_v" : "li_f") + tab.surfaceFieldName) as HtmlGenericControl;
    }

    /// <summary>Makes that tab (by index among the tabs) the shown one, on the server and through the client script.</summary>
    private void ShowTab(ArrayList tabs, int index, bool isView)
    {
        for (int i = 0; i < tabs.Count; i++)
        {
            HtmlGenericControl li = Tab((oSurfaceField)tabs[i], isView);
            if (li == null)
                continue;
            li.Attributes["class"] = i == index ? "active" : "";
            if (i == index)
            {
                ActiveTabPanel = li.ClientID;
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "surfaceTab" + ClientID, "$('#" + li.ClientID + " a').tab('show');", true);
            }
        }
    }

    /// <summary>A wizard in progress: the tabs up to the one after the last completed are open, and that one is shown.</summary>
    private void SetLastTabUsed(ArrayList tabs)
    {
        int last = SurfaceAppItem == null ? 0 : Math.Min(SurfaceAppItem.lastTabCompleted, Math.Max(0, tabs.Count - 1));
        for (int i = 0; i < tabs.Count; i++)
        {
            HtmlGenericControl li = Tab((oSurfaceField)tabs[i], false);
            if (li != null)
                li.Visible = i <= last;
        }
        ShowTab(tabs, last, false);
        btnWizardBack.Visible = last > 0;
        btnWizardNext.Text = last >= tabs.Count - 1 ? "Finish" : "Next";
    }

    /// <summary>Shows the tab last shown (ActiveTabPanel), else the first.</summary>
    private void MaintainActiveTab(ArrayList tabs, bool isView)
    {
        int index = 0;
        for (int i = 0; i < tabs.Count; i++)
        {
            HtmlGenericControl li = Tab((oSurfaceField)tabs[i], isView);
            if (li != null && li.ClientID == ActiveTabPanel)
                index = i;
        }
        ShowTab(tabs, index, isView);
    }

    /// <summary>A completed wizard: each tab shows to users of its access level and above.</summary>
    private void SetTabsVisible(ArrayList tabs, bool isView)
    {
        foreach (oSurfaceField tab in tabs)
        {
            HtmlGenericControl li = Tab(tab, isView);
            if (li != null)
                li.Visible = User.userType >= tab.accessLevel;
        }
    }

    /// <summary>Not a wizard: every tab shows, the first one open.</summary>
    private void SetTabsVisibleNoWizard(ArrayList tabs, bool isView)
    {
        foreach (oSurfaceField tab in tabs)
        {
            HtmlGenericControl li = Tab(tab, isView);
            if (li != null)
                li.Visible = true;
        }
        MaintainActiveTab(tabs, isView);
    }

    private ArrayList Tabs()
    {
        return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + 1, "sequence", "pal_", false);
    }

    /// <summary>Saves the form and moves the wizard to the next tab; the last tab's button completes the wizard.</summary>
    protected void btnWizardNext_Click(object sender, EventArgs e)
    {
        if (!PerformSave(false, true))
            return;
        oSurfaceItem item = SurfaceAppItem;
        int tabCount = Tabs().Count;
        if (item.lastTabCompleted >= tabCount - 1)
            item.isWizardCompleted = true;
        else
            item.lastTabCompleted++;
        xData.SaveTyped("recId", typeof(oSurfaceItem), item, "pal_", false);
        SurfaceAppItem = item;
        ReloadControl(item, false, false);
    }

    protected void btnWizardBack_Click(object sender, EventArgs e)
    {
        oSurfaceItem item = SurfaceAppItem;
        if (item != null && item.lastTabCompleted > 0)
        {
            item.lastTabCompleted--;
            if (item.recId > 0)
                xData.SaveTyped("recId", typeof(oSurfaceItem), item, "pal_", false);
            SurfaceAppItem = item;
            ReloadControl(item, false, item.recId <= 0);
        }
    }

    #endregion

    #region child surfaces

    /// <summary>Opens a child item in the child dialog (for view or edit).</summary>
    private void EditChild(int itemId, RepeaterItem row, bool isView)
    {
        // already open (the dialog's own binding of the child grid comes back here)
        if (ChildAppItem != null && ChildAppItem.recId == itemId && ChildIsView == isView)
            return;
        oSurfaceItem item = LoadItem(itemId);
        if (item == null)
            return;
        OpenChild(item, isView, false);
    }

    /// <summary>Puts the child item into the child dialog (PersistChildApp) and shows it there in its view or form.</summary>
    private void OpenChild(oSurfaceItem item, bool isView, bool isNew)
    {
        ChildAppItem = item;
        ChildIsView = isView;
        ChildIsNew = isNew;
        ChildIsClone = false;
        PersistChildApp();
        PlaceHolder dialog = Parent.FindControl("plcChildApp" + (IsChildSurface ? "Sub" : "")) as PlaceHolder;
        ISurfaceBase child = dialog == null ? null : dialog.Controls.OfType<ISurfaceBase>().FirstOrDefault();
        if (child != null)
            child.ReloadControl(item, isView, isNew);
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myChildAppEdit", "$('#modChildApp" + (IsChildSurface ? "Sub" : "") + "').modal();", true);
    }

    protected void rptChildGrid_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        int itemId;
        if (int.TryParse(e.CommandArgument.ToString(), out itemId))
            EditChild(itemId, e.Item, e.CommandName == "View");
    }

    /// <summary>Adds a child (of the surface named in the argument) to the open item, in the child dialog.</summary>
    protected void btnNewChild_Command(object sender, CommandEventArgs e)
    {
        foreach (oSurface child in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", e.CommandArgument.ToString(), "", "pal_", false))
        {
            oSurfaceItem item = new oSurfaceItem();
            item.surfaceId = child.recId;
            OpenChild(item, false, true);
        }
    }

    /// <summary>On a postback, builds the child dialog again (before its events run) when a child is open.</summary>
    private void RebindChildGridBatchEdit()
    {
        if (IsPostBack && ChildAppItem != null && Parent != null && Parent.FindControl("plcChildApp" + (IsChildSurface ? "Sub" : "")) != null)
            PersistChildApp();
    }

    /// <summary>Fills the compare drop-downs of a comparable child grid with the open item's children.</summary>
    private void BindCompareDropdowns(oSurface surface, string fieldName)
    {
        DataTable children = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", new System.Collections.Generic.List<oDynamicParam> {
            new oDynamicParam { paramDisplayName = "SurfaceID", paramObject = surface.recId },
            new oDynamicParam { paramDisplayName = "ParentSurfaceItemId", paramObject = SurfaceAppItemId } }, "pal_", false);
        foreach (string side in new[] { "A", "B" })
        {
            DropDownList list = pnlSurfaceForm.FindControl("ddlCompare" + side + fieldName) as DropDownList;
            if (list == null)
                continue;
            list.Items.Clear();
            foreach (DataRow row in children.Rows)
            {
                string text = string.Join(" ", children.Columns.Cast<DataColumn>().Where(c => c.ColumnName != "itemID" && c.ColumnName != "ParentSurfaceItemId")
                    .Select(c => row[c].ToString()).Where(v => v != "").Take(3));
                list.Items.Add(new ListItem(text == "" ? row["itemID"].ToString() : text, row["itemID"].ToString()));
            }
        }
    }

    #endregion

    #region attachments and notes

    private static string AttachmentsHtml(ArrayList attachments)
    {
        StringBuilder html = new StringBuilder("<ul class=\"surface-attachments\">");
        foreach (oSurfaceItemAttachment a in attachments)
            html.Append("<li><a href=\"/upload/attachments/" + HttpUtility.HtmlAttributeEncode(a.fileName) + "\">" + HttpUtility.HtmlEncode(a.title != "" ? a.title : a.fileName) + "</a></li>");
        return html.Append("</ul>").ToString();
    }

    private static string NotesHtml(ArrayList notes)
    {
        StringBuilder html = new StringBuilder("<ul class=\"surface-notes\">");
        foreach (oSurfaceItemNote n in notes)
            html.Append("<li>" + n.dateCreated.ToString("dd/MM/yyyy HH:mm") + ": " + HttpUtility.HtmlEncode(n.note) + "</li>");
        return html.Append("</ul>").ToString();
    }

    /// <summary>Lists the attachments of an item for one field into the span.</summary>
    private void BindAttachments(int surfaceItemId, HtmlGenericControl span, string fieldName)
    {
        span.InnerHtml = AttachmentsHtml(xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItemAttachment), "surfaceItemId,surfaceFieldName", surfaceItemId + "," + fieldName, "recId", "pal_", false));
    }

    private void BindNotes(int surfaceItemId, HtmlGenericControl span)
    {
        span.InnerHtml = NotesHtml(xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItemNote), "surfaceItemId", surfaceItemId.ToString(), "dateCreated DESC", "pal_", false));
    }

    /// <summary>Lists all the attachments of an item in the form (or the view).</summary>
    private void BindSurfaceAttachments(int surfaceItemId, bool isView)
    {
        (isView ? spnSurfaceAttachmentsView : spnSurfaceAttachments).InnerHtml = surfaceItemId <= 0 ? ""
            : AttachmentsHtml(xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItemAttachment), "surfaceItemId", surfaceItemId.ToString(), "recId", "pal_", false));
    }

    private void BindSurfaceNotes(int surfaceItemId, bool isView)
    {
        HtmlGenericControl span = isView ? spnSurfaceNotesView : spnSurfaceNotes;
        if (surfaceItemId <= 0)
            span.InnerHtml = "";
        else
            BindNotes(surfaceItemId, span);
    }

    #endregion

    #region field tools and form content

    private static void Fill(DropDownList list, System.Collections.Generic.IEnumerable<ListItem> items)
    {
        list.Items.Clear();
        list.Items.AddRange(items.ToArray());
    }

    private void BindFieldTypes()
    {
        Fill(ddlFieldTypes, Enum.GetValues(typeof(pNums.FieldType)).Cast<pNums.FieldType>().Select(t => (int)t).Distinct().OrderBy(v => v)
            .Select(v => new ListItem(Enum.GetName(typeof(pNums.FieldType), v) + " (" + v + ")", v.ToString())));
    }

    private void BindSequence()
    {
        int count = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", SurfaceApp.recId.ToString(), "", "pal_", false).Count;
        Fill(ddlSequence, Enumerable.Range(1, count + 1).Select(i => new ListItem(i.ToString())));
    }

    private void BindLookupCategories()
    {
        Fill(ddlLookupCategories, xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "", "", "categoryId", "pal_", false).Cast<oSurfaceLookup>()
            .Select(l => l.categoryId).Distinct().Select(c => new ListItem(c.ToString())));
    }

    private void BindSurfaceApps()
    {
        Fill(ddlSurfaceApps, xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "", "", "name", "pal_", false).Cast<oSurface>()
            .Select(s => new ListItem(s.name, s.recId.ToString())));
    }

    private void BindContent()
    {
        Fill(ddlContent, xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "", "", "title", "pal_", false).Cast<oContent>()
            .Select(c => new ListItem(c.title, c.recId.ToString())));
    }

    /// <summary>The composite fields (address, checkbox list) of this surface.</summary>
    private void BindComposite()
    {
        Fill(ddlComposite, ActiveFields(SurfaceApp.recId).Cast<oSurfaceField>()
            .Where(f => f.surfaceFieldTypeId == (int)pNums.FieldType.Address || f.surfaceFieldTypeId == (int)pNums.FieldType.CheckboxList)
            .Select(f => new ListItem(f.surfaceFieldDisplay, f.recId.ToString())));
    }

    private void BindActionTypes()
    {
        Fill(ddlActionTypes, xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "", "", "actionType", "pal_", false).Cast<oSurfaceAction>()
            .Select(a => new ListItem(a.action + " (" + a.actionType + ")", a.recId.ToString())));
    }

    private void EnableInlineButtons(bool enabled)
    {
        pnlInlineButtons.Visible = enabled;
        if (!enabled)
            pnlSurfaceFieldModal.Visible = false;
    }

    /// <summary>
    /// Binds the form's lists whose items come from code (lists over a relational object, the STUD-1 suburbs), so the
    /// values posted back find their items.
    /// </summary>
    private void PopulateSurfaceFormContentType(oSurfaceItem item)
    {
        foreach (oSurfaceField field in ActiveFields(item.surfaceId))
        {
            ListControl list = pnlSurfaceForm.FindControl(field.surfaceFieldName) as ListControl;
            if (list != null && field.relationalObject.Length > 0 && field.relationalObject != "0")
            {
                Type type = typeof(oModule).Assembly.GetType(field.relationalObject);
                foreach (DataRow module in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", field.relationalObject, "", "pal_", false).Rows)
                {
                    list.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", type, "", "", "", "pal_", false);
                    list.DataValueField = module["valueField"].ToString();
                    list.DataTextField = module["displayField"].ToString();
                    list.DataBind();
                }
            }
            DropDownList suburb = pnlSurfaceForm.FindControl(field.surfaceFieldName + "2dd") as DropDownList;
            if (suburb != null && field.surfaceFieldTypeId == (int)pNums.FieldType.Address)
            {
                suburb.DataSource = SuburbTable;
                suburb.DataValueField = "display";
                suburb.DataTextField = "display";
                suburb.DataBind();
                suburb.Items.Insert(0, new ListItem("Select", "0"));
            }
        }
    }

    #endregion
}
