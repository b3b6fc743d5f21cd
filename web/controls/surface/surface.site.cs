using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The site's part of the surface control: its state, the helpers the other parts call, and the handlers of the
/// buttons and grids of its markup.
/// </summary>
public partial class controls_surface_surface : ISurfaceBase
{
    #region state

    /// <summary>The signed-in user (a new one when nobody is signed in).</summary>
    protected oUser User
    {
        get { return handler.ReturnUser(); }
    }

    /// <summary>The grid options of this surface (defaults when it has none).</summary>
    private oSurfaceGridOptions MainGridOptions
    {
        get
        {
            foreach (oSurfaceGridOptions options in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", SurfaceApp.recId.ToString(), "", "pal_", false))
                return options;
            return new oSurfaceGridOptions();
        }
    }

    /// <summary>This surface, as the list that a child grid's parent fields are matched against.</summary>
    private ArrayList MainSurface
    {
        get { return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", SurfaceApp.recId.ToString(), "", "pal_", false); }
    }

    /// <summary>The suburbs an address offers for its city: the lookups of the category of the surface's address field.</summary>
    private DataTable SuburbTable
    {
        get
        {
            DataTable table = new DataTable();
            table.Columns.Add("display");
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", SurfaceApp.recId + "," + (int)pNums.FieldType.Address, "sequence", "pal_", false))
                foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId", field.lookupCategory.ToString(), "display", "pal_", false))
                    table.Rows.Add(lookup.display);
            return table;
        }
    }

    private Dictionary<string, decimal> SurfaceGridTotals
    {
        get
        {
            if (ViewState["SurfaceGridTotals"] == null)
                ViewState["SurfaceGridTotals"] = new Dictionary<string, decimal>();
            return (Dictionary<string, decimal>)ViewState["SurfaceGridTotals"];
        }
        set { ViewState["SurfaceGridTotals"] = value; }
    }

    private Dictionary<string, decimal> SurfaceGridAverages
    {
        get
        {
            if (ViewState["SurfaceGridAverages"] == null)
                ViewState["SurfaceGridAverages"] = new Dictionary<string, decimal>();
            return (Dictionary<string, decimal>)ViewState["SurfaceGridAverages"];
        }
        set { ViewState["SurfaceGridAverages"] = value; }
    }

    /// <summary>The client id of the tab to show.</summary>
    private string ActiveTabPanel
    {
        get { return (string)ViewState["ActiveTabPanel"] ?? ""; }
        set { ViewState["ActiveTabPanel"] = value; }
    }

    // The child item open in the child dialog and how it was opened. They are kept in the session (per surface), since
    // Page_Init must rebuild the dialog before the view state is loaded.
    private string ChildKey
    {
        get { return "ChildApp_" + (SurfaceApp == null ? 0 : SurfaceApp.recId) + "_" + ID; }
    }

    private oSurfaceItem ChildAppItem
    {
        get { return (oSurfaceItem)Session[ChildKey + "Item"]; }
        set { Session[ChildKey + "Item"] = value; }
    }

    private bool ChildIsView
    {
        get { return (bool)(Session[ChildKey + "View"] ?? false); }
        set { Session[ChildKey + "View"] = value; }
    }

    private bool ChildIsNew
    {
        get { return (bool)(Session[ChildKey + "New"] ?? false); }
        set { Session[ChildKey + "New"] = value; }
    }

    private bool ChildIsClone
    {
        get { return (bool)(Session[ChildKey + "Clone"] ?? false); }
        set { Session[ChildKey + "Clone"] = value; }
    }

    /// <summary>Rows per grid page: the one chosen in ddSurfaceEntries, else the grid options' paging count, else 50.</summary>
    private int PageSize
    {
        get { return (int)(ViewState["PageSize"] ?? (MainGridOptions.pagingCount > 0 ? MainGridOptions.pagingCount : 50)); }
        set { ViewState["PageSize"] = value; }
    }

    private ArrayList ActiveFields(int surfaceId)
    {
        return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", surfaceId + ",1", "sequence", "pal_", false);
    }

    private static oSurfaceItem LoadItem(int itemId)
    {
        foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
            return item;
        return null;
    }

    #endregion

    #region panels, grid and saving

    /// <summary>Shows the one of the grid, form and view panels that is named.</summary>
    private void TogglePanels(string panelName)
    {
        foreach (Panel panel in new[] { pnlSurfaceGrid, pnlSurfaceForm, pnlSurfaceView })
            panel.Visible = panel.ID == panelName;
        bool grid = panelName == "pnlSurfaceGrid";
        if (grid && ChildAppItem != null)
        {
            // leaving the item closes its child dialog
            ChildAppItem = null;
            PlaceHolder dialog = Parent == null ? null : Parent.FindControl("plcChildApp" + (IsChildSurface ? "Sub" : "")) as PlaceHolder;
            if (dialog != null)
                dialog.Controls.Clear();
        }
        lnkBack.Visible = !grid;
        lnkRefresh.Visible = !grid;
        if (grid)
            lnkSave.Visible = false;
        if (lblPanelHeading.Text == "" && SurfaceApp != null)
            lblPanelHeading.Text = HttpUtility.HtmlEncode(SurfaceApp.surface != "" ? SurfaceApp.surface : SurfaceApp.name);
    }

    /// <summary>Binds the grid page again with the search, the column filters (kept) and the page size, and shows it.</summary>
    private void RebindGrid()
    {
        BindSurfaceGrid(0, PageSize);
        BindSurfaceGridColumnFilters(true);
        TogglePanels("pnlSurfaceGrid");
    }

    /// <summary>
    /// Saves the open form: the item (a new one when it has no id yet or is a clone) and one value row per active field.
    /// back returns to the grid afterwards; quiet leaves the panels as they are. False when the form was refused.
    /// </summary>
    private bool PerformSave(bool back, bool quiet)
    {
        oUser user = handler.ReturnUser();
        oSurfaceItem item = SurfaceAppItem ?? new oSurfaceItem();
        item.surfaceId = SurfaceApp.recId;
        if (item.recId <= 0 || IsClone)
        {
            item.recId = 0;
            item.createdBy = user.recId;
            item.dateCreated = DateTime.Now;
            item.isActive = true;
            item.isDeleted = false;
        }
        else
        {
            item.updatedBy = user.recId;
            item.dateUpdated = DateTime.Now;
        }

        ArrayList data = new ArrayList();
        bool createdParent = false;
        if (!SaveSurfaceForm(ref item, ref data, ref createdParent))
            return false;

        item.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), item, "pal_", false);
        foreach (oSurfaceFieldData value in data)
            value.surfaceItemId = item.recId;
        LinkPendingImages(item.recId, data);
        xData.SaveTypedCollection("recId", typeof(oSurfaceFieldData), data, "pal_", false);

        SurfaceAppItem = item;
        SurfaceAppItemId = item.recId;
        IsClone = false;
        if (!quiet)
        {
            if (back)
                ReloadControl(new oSurfaceItem(), false, false);
            else
                ReloadControl(item, false, false);
        }
        return true;
    }

    /// <summary>
    /// Pictures uploaded before the item had an id wait in folder 0 (Session "SurfaceItemImagesNotLinked":
    /// "folder|file|fieldId" entries joined by ';'): moves them to the item's folder and points their values at it.
    /// </summary>
    private void LinkPendingImages(int itemId, ArrayList data)
    {
        if (!utils.verifySession("SurfaceItemImagesNotLinked"))
            return;
        string target = Server.MapPath("~/upload/surface/" + itemId + "/");
        utils.validateFolder(target);
        foreach (string entry in Session["SurfaceItemImagesNotLinked"].ToString().Split(';'))
        {
            string[] parts = entry.Split('|');
            if (parts.Length < 3)
                continue;
            string source = Path.Combine(parts[0], parts[1]);
            if (File.Exists(source))
                File.Move(source, Path.Combine(target, parts[1]));
            foreach (oSurfaceFieldData value in data)
                if (value.surfaceFieldID.ToString() == parts[2] && value.surfaceFieldValueChar == "0/" + parts[1])
                    value.surfaceFieldValueChar = itemId + "/" + parts[1];
        }
        Session.Remove("SurfaceItemImagesNotLinked");
    }

    /// <summary>Whether another item already holds that value in the field (text compared without regard to case).</summary>
    private bool IsDuplicate(int surfaceItemId, oSurfaceField field, string value, bool isNumber)
    {
        if (value.Trim() == "")
            return false;
        int number;
        if (isNumber && !int.TryParse(value, out number))
            return false;
        foreach (oSurfaceFieldData data in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceFieldID", field.recId.ToString(), "", "pal_", false))
        {
            if (data.surfaceItemId == surfaceItemId)
                continue;
            bool same = isNumber ? data.surfaceFieldValueNum.ToString() == int.Parse(value).ToString()
                                 : string.Equals((data.surfaceFieldValueChar ?? "").Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase);
            if (same)
            {
                oSurfaceItem other = LoadItem(data.surfaceItemId);
                if (other != null && !other.isDeleted)
                {
                    lblSurfaceMessage.Text = HttpUtility.HtmlEncode(field.surfaceFieldDisplay + ": \"" + value + "\" is already in use.");
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>Mails the practice (the mail settings' sender) the details of a patient who registered.</summary>
    private bool SendRegistrationEmail(string name, string surname, string email, string patientNumber, string cellnumber, string regDate)
    {
        MailMessage mail;
        using (SmtpClient client = utils.MailClient(out mail))
        using (mail)
        {
            mail.To.Add(mail.From);
            if (email != "")
                mail.ReplyToList.Add(email);
            mail.Subject = "Patient registration: " + name + " " + surname;
            mail.Body = "A patient registered.\r\n\r\nName: " + name + "\r\nSurname: " + surname + "\r\nPatient number: " + patientNumber
                + "\r\nMobile: " + cellnumber + "\r\nE-mail: " + email + "\r\nRegistration date: " + regDate + "\r\n";
            client.Send(mail);
        }
        return true;
    }

    #endregion

    #region view

    /// <summary>Fills the view labels (label and value of each active field) of an item; inline fills a child shown in its parent.</summary>
    private void PopulateSurfaceView(oSurfaceItem item, bool inline)
    {
        ArrayList values = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", item.recId.ToString(), "recId", "pal_", false);
        foreach (oSurfaceField field in ActiveFields(item.surfaceId))
        {
            if (field.surfaceFieldTypeId == (int)pNums.FieldType.RelatedOrValueSurfaceField)
                continue; // filled, in the form, from the field it shows
            Label label = (Label)pnlSurfaceView.FindControl("lbl" + field.surfaceFieldName + "Label");
            Label value = (Label)pnlSurfaceView.FindControl("lbl" + field.surfaceFieldName + "Value");
            if (label == null || value == null)
                continue;
            label.Text = HttpUtility.HtmlEncode(field.surfaceFieldDisplay);
            oSurfaceFieldData data = values.Cast<oSurfaceFieldData>().FirstOrDefault(v => v.surfaceFieldID == field.recId);
            value.Text = data == null ? "" : HttpUtility.HtmlEncode(ViewText(field, data));
            if (field.surfaceFieldTypeId == (int)pNums.FieldType.Image)
            {
                HtmlGenericControl image = (HtmlGenericControl)pnlSurfaceView.FindControl(field.surfaceFieldName + "ViewDiv");
                if (image != null && data != null && data.surfaceFieldValueChar != "")
                    image.Style.Add("background-image", "url(/upload/surface/" + data.surfaceFieldValueChar + ")");
            }
        }
        if (!inline)
        {
            BindSurfaceAttachments(item.recId, true);
            BindSurfaceNotes(item.recId, true);
        }
    }

    /// <summary>The text a stored value shows, by its field's type.</summary>
    private string ViewText(oSurfaceField field, oSurfaceFieldData data)
    {
        switch ((pNums.FieldType)field.surfaceFieldTypeId)
        {
            case pNums.FieldType.Number:
                return data.surfaceFieldValueNum.ToString();
            case pNums.FieldType.Decimal:
                return utils.returnFormattedDecimal(Convert.ToString(data.surfaceFieldValueDecimal), false);
            case pNums.FieldType.Date:
                return data.surfaceFieldValueDate.Year <= 1900 ? "" : data.surfaceFieldValueDate.ToString(field.surfaceDateTypeId == 2 ? "MMMM yyyy" : "dd/MM/yyyy");
            case pNums.FieldType.Bool:
                return data.surfaceFieldValueBool ? "Yes" : "No";
            case pNums.FieldType.List:
            case pNums.FieldType.RadioList:
                if (data.surfaceFieldLookupID <= 0)
                    return data.surfaceFieldValueChar;
                return (LookupText(data.surfaceFieldLookupID.ToString()) + (data.surfaceFieldValueChar != "" ? " (" + data.surfaceFieldValueChar + ")" : "")).Trim();
            case pNums.FieldType.ListMulti:
                return field.relationalObject.Length > 0 && field.relationalObject != "0" ? data.surfaceFieldValueChar
                    : string.Join(", ", data.surfaceFieldValueChar.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(LookupText));
            case pNums.FieldType.CheckboxList:
                return string.Join(", ", data.surfaceFieldValueChar.Split(new[] { "~|~" }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split(new[] { "~R~" }, StringSplitOptions.None)).Where(p => p[0] != "")
                    .Select(p => LookupText(p[0]) + (p.Length > 1 && p[1] != "" ? " (" + p[1] + ")" : "")));
            case pNums.FieldType.Address:
                return string.Join(", ", data.surfaceFieldValueChar.Split(new[] { "~|~" }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(p => p.Length > 3).Select(p => p.Substring(3)));
            case pNums.FieldType.SpecialText:
                return data.surfaceFieldValueChar != "" ? data.surfaceFieldValueChar : utils.returnFormattedDecimal(Convert.ToString(data.surfaceFieldValueDecimal), false);
            default:
                return data.surfaceFieldValueChar;
        }
    }

    private static string LookupText(string lookupId)
    {
        foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", lookupId, "", "pal_", false))
            return lookup.display;
        return lookupId;
    }

    #endregion

    #region handlers

    /// <summary>
    /// Adds the hidden TextBox "ParentSurfaceItemId" that the save code fills with a child's parent (its ID names a member
    /// of this class, so the markup can't hold it) when the surface has that field.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
        if (SurfaceApp != null && xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", SurfaceApp.recId + ",ParentSurfaceItemId", "", "pal_", false).Count > 0)
        {
            TextBox parent = new TextBox();
            parent.ID = "ParentSurfaceItemId";
            parent.Style.Add("display", "none");
            pnlSurfaceForm.Controls.Add(parent);
        }
        base.OnInit(e);
    }

    /// <summary>A child saved in the dialog during this request shows in the open item's child grid.</summary>
    protected override void OnPreRender(EventArgs e)
    {
        if (IsPostBack && ChildAppItem != null && pnlSurfaceForm.Visible && SurfaceAppItemId > 0)
            BindChildGrid(ChildAppItem.surfaceId);
        if (SurfaceApp != null && SurfaceAppItemId > 0 && (pnlSurfaceForm.Visible || pnlSurfaceView.Visible))
            ReloadModules(pnlSurfaceView.Visible);
        base.OnPreRender(e);
    }

    /// <summary>Shows the open item in the module controls (ISurfaceControlBase) that the surface's Module fields host.</summary>
    private void ReloadModules(bool readOnly)
    {
        foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", SurfaceApp.recId + ",1," + (int)pNums.FieldType.Module, "sequence", "pal_", false))
            foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", field.controlledValue, "", "pal_", false))
            {
                ISurfaceControlBase control = FindControl(module.objectName + field.surfaceFieldName) as ISurfaceControlBase;
                if (control != null)
                    control.ReloadControl(new oSurfaceFieldData { surfaceId = SurfaceApp.recId, surfaceItemId = SurfaceAppItemId, surfaceFieldID = field.recId }, field.alternateView, readOnly);
            }
    }

    protected void btnNew_Click(object sender, EventArgs e)
    {
        oSurfaceItem item = new oSurfaceItem();
        item.surfaceId = SurfaceApp.recId;
        SurfaceAppItem = item;
        SurfaceAppItemId = 0;
        IsClone = false;
        ReloadControl(item, false, true);
    }

    /// <summary>Opens a grid row: View shows the view panel, Edit the form.</summary>
    protected void rptSurfaceGrid_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        int itemId;
        if (!int.TryParse(e.CommandArgument.ToString(), out itemId))
            return;
        oSurfaceItem item = LoadItem(itemId);
        if (item == null)
            return;
        SurfaceAppItem = item;
        SurfaceAppItemId = item.recId;
        ReloadControl(item, e.CommandName == "View", false);
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        RebindGrid();
    }

    protected void ddSurfaceEntries_SelectedIndexChanged(object sender, EventArgs e)
    {
        PageSize = int.Parse(ddSurfaceEntries.SelectedValue);
        txbPageNumber.Value = "1";
        RebindGrid();
    }

    protected void btnPageBack_Click(object sender, EventArgs e)
    {
        int page;
        int.TryParse(txbPageNumber.Value, out page);
        txbPageNumber.Value = Math.Max(1, page - 1).ToString();
        RebindGrid();
    }

    protected void btnPageNext_Click(object sender, EventArgs e)
    {
        int page;
        int.TryParse(txbPageNumber.Value, out page);
        txbPageNumber.Value = (Math.Max(1, page) + 1).ToString();
        RebindGrid();
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        PerformSave(false, false);
    }

    protected void btnSaveAndNew_Click(object sender, EventArgs e)
    {
        if (PerformSave(false, true))
            btnNew_Click(sender, e);
    }

    protected void btnSaveBack_Click(object sender, EventArgs e)
    {
        PerformSave(true, false);
    }

    protected void lnkBack_Click(object sender, EventArgs e)
    {
        SurfaceAppItem = null;
        SurfaceAppItemId = 0;
        ReloadControl(new oSurfaceItem(), false, false);
    }

    protected void lnkRefresh_Click(object sender, EventArgs e)
    {
        if (SurfaceAppItemId > 0)
            ReloadControl(LoadItem(SurfaceAppItemId) ?? new oSurfaceItem(), pnlSurfaceView.Visible, false);
        else
            ReloadControl(SurfaceAppItem ?? new oSurfaceItem(), false, true);
    }

    protected void btnFieldTools_Click(object sender, EventArgs e)
    {
        pnlSurfaceFieldModal.Visible = !pnlSurfaceFieldModal.Visible;
    }

    #endregion
}
