/*
 * Gathers the values a user entered on a surface form into one stored record per field and saves
 * them in a single call. It also loads a child surface into the host page for inline or modal
 * editing, keeps grid column totals and averages, and prepares a blank item at init.
 * SaveBubbleData reads each field's control from pnlSurfaceForm, merges the value into the stored
 * row for that field, may send a registration e-mail, and then writes the whole list.
 * PersistChildEdit sets ChildAppItem, ChildIsView and ChildIsNew and opens the child in a modal;
 * PersistChildApp rebuilds the child from those same members. sumDataTable fills SurfaceGridTotals
 * and SurfaceGridAverages, which getTotalFor and getAverageFor read back as formatted text.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using framework_business;
using framework_library;

public partial class controls_surface_surface : ISurfaceBase
{
    #region SURFACE SPECIFIC METHODS

    /// <summary>
    /// Returns false and writes no field data as soon as a unique INT or TBOX value is reported as
    /// a duplicate. Controlled-field counters from fields handled earlier in the loop have already
    /// been written by then. Otherwise every field of the surface, including ones whose control is
    /// missing, gets a record in fieldData, and the list is saved before it returns true.
    /// </summary>
    private bool SaveBubbleData(oSurfaceItem surfaceItem)
    {
        ArrayList fieldData = new ArrayList();
        // The field definitions for this item's surface. Their order here decides the order in
        // which controls are read, duplicates are checked and counters are raised.
        ArrayList surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceItem.surfaceId.ToString(), "sequence", "pal_", false);
        // All stored value rows for this item are loaded once, matched on surfaceId and
        // surfaceItemId passed as comma-joined lists, and then split per field inside the loop.
        DataTable surfaceData = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", surfaceItem.surfaceId + "," + surfaceItem.recId, "recId", "pal_", false);
        // Clone copies only the schema, so this table serves as an empty scratch table that is
        // cleared and refilled for each field.
        DataTable fieldDataTable = surfaceData.Clone();
        // Both actions start as new, unpopulated instances, so the recId comparisons in the TDEC
        // branch never dereference null when no action of that name comes back.
        oSurfaceAction divideAction = new oSurfaceAction();
        oSurfaceAction lookupAction = new oSurfaceAction();
        // Only actions of type "1" are scanned. If several share a name, the last one returned
        // wins.
        foreach (oSurfaceAction sAction in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType", "1", "", "pal_", false))
        {
            if (sAction.action == "Divide")
                divideAction = sAction;
            else if (sAction.action == "Lookup")
                lookupAction = sAction;
        }

        // These hold the patient details captured while the fields are walked. They feed the
        // registration e-mail after the loop and stay empty when the matching field is absent or
        // inactive.
        string fName = "";
        string fSurname = "";
        string fEmail = "";
        string fPatientNumber = "";
        string fCell = "";
        string fRegDate = "";
        CheckBox emailSentBox = null;
        oSurfaceFieldData emailSentItem = null;
        foreach (oSurfaceField field in surfaceFields)
        {
            oSurfaceFieldData surfaceFieldItem = new oSurfaceFieldData();

            // The scratch table must be cleared first, or rows from the previous field would still
            // be there and the wrong stored record could be taken.
            fieldDataTable.Clear();
            surfaceData.AsEnumerable().Where(row => row.Field<int>("surfaceFieldId") == field.recId).CopyToDataTable(fieldDataTable, LoadOption.OverwriteChanges);
            // Only the first stored row for the field is used. It replaces the fresh object, so
            // its stored identity and any values this pass doesn't overwrite carry into the save.
            // With no stored row, the fresh object stays.
            foreach (oSurfaceFieldData surfaceDataValue in utils.ConvertDataTableToList(fieldDataTable, typeof(oSurfaceFieldData)))
            {
                surfaceFieldItem = surfaceDataValue;
                break;
            }

            // The three keys are set every time, so both a reused row and a new object point at
            // this field, surface and item.
            surfaceFieldItem.surfaceFieldID = field.recId;
            surfaceFieldItem.surfaceId = surfaceItem.surfaceId;
            surfaceFieldItem.surfaceItemId = surfaceItem.recId;

            // Labels, images and inactive fields skip the control lookup but are still added, so
            // their stored values are saved back unchanged.
            if (field.surfaceFieldTypeId == (int)pNums.FieldType.LABELS || field.surfaceFieldTypeId == (int)pNums.FieldType.IMAGE || !field.isActive)
            {
                fieldData.Add(surfaceFieldItem);
                continue;
            }
            // Each case reads the control named after the field. When the control isn't found, the
            // case breaks and the record is added with whatever values it already had.
            switch ((pNums.FieldType)field.surfaceFieldTypeId)
            {
                case pNums.FieldType.CHECK:
                    CheckBox c = (CheckBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (c == null)
                    {
                        break;
                    }
                    // The e-mail-sent box records whether the registration mail had already gone
                    // out; after the respondent check further down, which relies on the captured
                    // mailSent value, it and its stored value say whether the mail has gone.
                    if (field.surfaceFieldName == "PatientInformation_PatientDetails_EmailSent")
                    {
                        // mailSent is a member rather than a local. The respondent check after the
                        // loop reads it, and the last line of this method before saving writes it
                        // back to the box.
                        mailSent = c.Checked;
                        emailSentBox = c;
                        emailSentItem = surfaceFieldItem;
                    }
                    surfaceFieldItem.surfaceFieldValueBool = c.Checked;

                    break;
                case pNums.FieldType.DATE:
                    TextBox tb_date = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (tb_date == null)
                    {
                        break;
                    }
                    // A blank date box leaves the stored date as it was instead of clearing it.
                    if (tb_date.Text != string.Empty)
                        surfaceFieldItem.surfaceFieldValueDate = utils.formatStringToDate(tb_date.Text);
                    // The registration date goes to the e-mail as the raw text typed, not as the
                    // parsed date.
                    if (field.surfaceFieldName == "PatientInformation_PatientDetails_RegistrationDate")
                        fRegDate = tb_date.Text;
                    break;
                case pNums.FieldType.DATETIME:
                    break;
                case pNums.FieldType.DECIMAL:
                    TextBox tb_dec = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (tb_dec == null)
                    {
                        break;
                    }
                    decimal dNum;
                    // A blank or unparsable entry leaves dNum at 0, so 0 is stored.
                    decimal.TryParse(tb_dec.Text, out dNum);
                    surfaceFieldItem.surfaceFieldValueDecimal = dNum;

                    break;
                case pNums.FieldType.EINT:
                    DropDownList ddl_list = (DropDownList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (ddl_list == null)
                    {
                        break;
                    }
                    // When the field has a relational object other than "0", the selected value is
                    // kept as text and the reason box is not read.
                    if (field.relationalObject.Length > 0 && field.relationalObject != "0")
                    {
                        surfaceFieldItem.surfaceFieldValueChar = ddl_list.SelectedValue;
                        break;
                    }
                    int lookupId;
                    // Otherwise the selection is stored as a numeric lookup id, which is 0 when it
                    // doesn't parse. A companion box with the id "reason" followed by the field
                    // name supplies free text.
                    int.TryParse(ddl_list.SelectedValue, out lookupId);
                    surfaceFieldItem.surfaceFieldLookupID = lookupId;

                    TextBox tb_reason = (TextBox)pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName);
                    if (tb_reason == null)
                    {
                        break;
                    }
                    surfaceFieldItem.surfaceFieldValueChar = tb_reason.Text;
                    break;
                case pNums.FieldType.LIST:
                    ListBox lst = (ListBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (lst == null)
                    {
                        break;
                    }
                    string lstvalues = string.Empty;

                    // Selected values are joined with commas. For example, items "3" and "7"
                    // selected give "3,7". With nothing selected the result is an empty string.
                    foreach (ListItem i in lst.Items)
                    {
                        if (i.Selected)
                            if (lstvalues == string.Empty)
                                lstvalues = i.Value;
                            else
                                lstvalues = lstvalues + "," + i.Value;
                    }
                    surfaceFieldItem.surfaceFieldValueChar = lstvalues;
                    break;
                case pNums.FieldType.LONGSTRING:
                    HtmlTextArea mtxt = (HtmlTextArea)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (mtxt == null)
                    {
                        break;
                    }
                    surfaceFieldItem.surfaceFieldValueChar = mtxt.Value;
                    break;
                case pNums.FieldType.INT:
                    TextBox tb_num = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (tb_num == null)
                    {
                        break;
                    }
                    // The ParentSurfaceItemId field takes its number from the ParentSurfaceItemId
                    // property, not from what the textbox holds.
                    if (field.surfaceFieldName != "ParentSurfaceItemId")
                    {
                        if (field.isUnique)
                        {
                            string tVal = tb_num.Text;
                            // The true argument marks this as the numeric check; the TBOX case
                            // passes false for the same check on text.
                            if (this.IsDuplicate(surfaceFieldItem.surfaceItemId, field, tVal, true))
                                return false;
                        }
                        int Num;
                        int.TryParse(tb_num.Text, out Num);
                        surfaceFieldItem.surfaceFieldValueNum = Num;
                        // For a controlled field, an entry above the current controlled value
                        // raises that value by exactly one, not up to the entry. For example,
                        // controlledValue "10" and an entry of 15 make it "11", and the field
                        // definition is written at once. A non-numeric controlledValue makes
                        // Convert.ToInt32 throw.
                        if (field.isControlled)
                        {
                            if (Num > Convert.ToInt32(field.controlledValue))
                            {
                                int count = 0;
                                int.TryParse(field.controlledValue, out count);
                                count++;
                                field.controlledValue = count.ToString();
                                xData.UpdateTyped("recId", field.recId.ToString(), typeof(oSurfaceField), field, "pal_", false);
                            }
                        }

                        // The patient number is taken from the parsed value, so text that doesn't
                        // parse is sent as "0".
                        if (field.surfaceFieldName == "PatientInformation_PatientDetails_PatientNumber")
                            fPatientNumber = Num.ToString();
                    }
                    else
                    {
                        if (field.surfaceFieldName == "ParentSurfaceItemId")
                        {
                            surfaceFieldItem.surfaceFieldValueNum = this.ParentSurfaceItemId;
                        }
                    }
                    break;
                case pNums.FieldType.LEINT:
                    break;
                case pNums.FieldType.LINT:
                    break;
                case pNums.FieldType.LOOKUPS:
                    break;
                case pNums.FieldType.MULTIENTITY:
                    break;
                case pNums.FieldType.MULTILIST:
                    break;
                case pNums.FieldType.RADIO:
                    // Same handling as the EINT lookup path, without the relational-object branch.
                    RadioButtonList r = (RadioButtonList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (r == null)
                    {
                        break;
                    }
                    int rLook;
                    int.TryParse(r.SelectedValue, out rLook);
                    surfaceFieldItem.surfaceFieldLookupID = rLook;

                    TextBox tb_radioReason = (TextBox)pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName);
                    if (tb_radioReason == null)
                    {
                        break;
                    }
                    surfaceFieldItem.surfaceFieldValueChar = tb_radioReason.Text;
                    break;
                case pNums.FieldType.RICHTEXT:
                    break;
                case pNums.FieldType.TBOX:
                    TextBox tb_chr = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (tb_chr == null)
                    {
                        break;
                    }
                    if (field.isUnique)
                    {
                        string tVal = tb_chr.Text;
                        if (this.IsDuplicate(surfaceFieldItem.surfaceItemId, field, tVal, false))
                            return false;
                    }
                    surfaceFieldItem.surfaceFieldValueChar = tb_chr.Text;

                    // The first names, surname, e-mail and mobile number are captured from these
                    // four fixed field names for the registration e-mail.
                    if (field.surfaceFieldName == "PatientInformation_PatientDetails_FirstNames")
                        fName = tb_chr.Text;
                    if (field.surfaceFieldName == "PatientInformation_PatientDetails_Surname")
                        fSurname = tb_chr.Text;
                    if (field.surfaceFieldName == "PatientInformation_PatientDetails_EmailAddress")
                        fEmail = tb_chr.Text;
                    if (field.surfaceFieldName == "PatientInformation_PatientDetails_MobileNumber")
                        fCell = tb_chr.Text;

                    break;
                case pNums.FieldType.TCLOB:


                    break;
                case pNums.FieldType.TDEC:
                    TextBox spTxt = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                    if (spTxt == null)
                    {
                        break;
                    }
                    // Divide: the value of the field whose recId is actionSource is divided by the
                    // value of the field whose recId is parsed from actionValue, and the result is
                    // written into this textbox. For example, 150 and 4 give 37.5 before
                    // utils.returnFormattedDecimal formats it. A missing or unparsable operand, or
                    // a divisor of 0, blanks the box.
                    if (field.actionType == 1 && field.action == divideAction.recId)
                    {
                        decimal? valAmount = null;
                        decimal? divAmount = null;

                        foreach (oSurfaceField rsfield in surfaceFields)
                        {
                            int divisorId = 0;
                            int.TryParse(field.actionValue, out divisorId);
                            decimal parsed = 0;

                            if (rsfield.recId == field.actionSource)
                            {
                                switch ((pNums.FieldType)rsfield.surfaceFieldTypeId)
                                {
                                    case pNums.FieldType.TBOX:
                                    case pNums.FieldType.INT:
                                    case pNums.FieldType.DECIMAL:
                                        TextBox srcTxt = (TextBox)pnlSurfaceForm.FindControl(rsfield.surfaceFieldName);
                                        if (srcTxt != null && decimal.TryParse(srcTxt.Text, out parsed))
                                            valAmount = parsed;
                                        break;
                                }
                                // The continue means a field that matches actionSource is read
                                // only as the value, never also as the divisor.
                                continue;
                            }

                            // An actionValue that doesn't parse leaves divisorId at 0, which
                            // matches no divisor, so the box is blanked.
                            if (divisorId > 0 && rsfield.recId == divisorId)
                            {
                                switch ((pNums.FieldType)rsfield.surfaceFieldTypeId)
                                {
                                    case pNums.FieldType.TBOX:
                                    case pNums.FieldType.INT:
                                    case pNums.FieldType.DECIMAL:
                                        TextBox divTxt = (TextBox)pnlSurfaceForm.FindControl(rsfield.surfaceFieldName);
                                        if (divTxt != null && decimal.TryParse(divTxt.Text, out parsed))
                                            divAmount = parsed;
                                        break;
                                }
                            }
                        }

                        if (valAmount.HasValue && divAmount.HasValue && divAmount != 0)
                        {
                            spTxt.Text = utils.returnFormattedDecimal((valAmount / divAmount).ToString(), false);
                        }
                        else
                        {
                            spTxt.Text = "";
                        }
                    }
                    else if (field.actionType == 1 && field.action == lookupAction.recId)
                    {
                        // Lookup: the number typed into the actionSource field is passed to
                        // CalculateLookup, and the string it returns is stored as text.
                        decimal lookupIndex = 0;
                        bool doCalc = false;

                        foreach (oSurfaceField rsfield in surfaceFields)
                        {
                            if (rsfield.recId == field.actionSource)
                            {
                                TextBox txt = (TextBox)pnlSurfaceForm.FindControl(rsfield.surfaceFieldName);
                                if (txt == null)
                                {
                                    // A missing source textbox stops the search with doCalc still
                                    // false, so nothing is stored for this field.
                                    break;
                                }
                                doCalc = decimal.TryParse(txt.Text, out lookupIndex);
                                break;
                            }
                        }

                        if (doCalc)
                        {
                            surfaceFieldItem.surfaceFieldValueChar = CalculateLookup(field, lookupIndex);
                        }
                    }
                    else
                    {
                        // With no action, a number is stored as a decimal and anything else is
                        // kept as the raw text.
                        decimal number = 0;
                        if (decimal.TryParse(spTxt.Text, out number))
                        {
                            surfaceFieldItem.surfaceFieldValueDecimal = number;
                        }
                        else
                        {
                            surfaceFieldItem.surfaceFieldValueChar = spTxt.Text;
                        }
                    }
                    break;
                case pNums.FieldType.TEMAIL:
                    break;
                case pNums.FieldType.TPASS:
                    break;

                case pNums.FieldType.NUMBERTOWORDS:
                    break;

                    //Address
                case pNums.FieldType.COMPOUND1:
                    // The address parts sit in six textboxes named after the field with suffixes 1
                    // to 6. Each present part is stored as "~n~text~|~", and a missing one as a
                    // bare "~|~", so later parts keep their positions.
                    TextBox addressStreet = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + "1");
                    TextBox addressCity = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + "2");
                    TextBox addressState = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + "3");
                    TextBox addressCode = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + "4");
                    TextBox addressCountry = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + "5");
                    TextBox addressMobile = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + "6");
                    string address = string.Empty;
                    if (addressStreet != null)
                        address += "~1~" + addressStreet.Text + "~|~";
                    else
                        address += "~|~";
                    if (addressCity != null)
                        address += "~2~" + addressCity.Text + "~|~";
                    else
                        address += "~|~";
                    if (addressState != null)
                        address += "~3~" + addressState.Text + "~|~";
                    else
                        address += "~|~";
                    if (addressCode != null)
                        address += "~4~" + addressCode.Text + "~|~";
                    else
                        address += "~|~";
                    // An empty country box is stored as "South Africa".
                    if (addressCountry != null)
                        if (addressCountry.Text == string.Empty)
                            address += "~5~South Africa~|~";
                        else
                            address += "~5~" + addressCountry.Text + "~|~";
                    else
                        address += "~|~";
                    if (addressMobile != null)
                        address += "~6~" + addressMobile.Text;
                    // The length check runs after Substring, so an address shorter than three
                    // characters throws before it is tested. When the last part ends in "~|~",
                    // that separator is cut off; with the sixth part present, the string already
                    // ends in its text and is left as it is.
                    if (address.Substring(address.Length - 3).Equals("~|~") && address.Length > 3)
                        address = address.Substring(0, address.Length - 3);

                    surfaceFieldItem.surfaceFieldValueChar = address;

                    break;

                    //CheckboxList
                case pNums.FieldType.COMPOUND2:

                    // In the alternate view, each selected item of a CheckBoxList adds
                    // "value~R~~|~". For example, "2" and "5" give "2~R~~|~5~R~~|~", and
                    // unselected items add nothing.
                    if (field.alternateView)
                    {
                        CheckBoxList MChk = (CheckBoxList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (MChk != null)
                        {
                            string MChecked = "";

                            foreach (ListItem itm in MChk.Items)
                            {
                                if (itm.Selected)
                                    MChecked += itm.Value + "~R~" + "~|~";
                            }
                            surfaceFieldItem.surfaceFieldValueChar = MChecked;
                        }
                    }
                    else
                    {
                        // Otherwise the field is a panel of plain checkboxes. The exact type test
                        // skips controls that only derive from CheckBox.
                        Panel pChk = (Panel)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (pChk != null)
                        {
                            string checkedValues = "";
                            foreach (Control cChk in pChk.Controls)
                            {
                                if (cChk.GetType() == typeof(CheckBox))
                                {
                                    CheckBox chk = (CheckBox)cChk;
                                    if (chk.Checked)
                                    {
                                        string CheckID = "";
                                        string checkText = "";

                                        // The code is the part of the id after the last
                                        // underscore, and a textbox with the id plus "Text"
                                        // supplies extra text. For example, a checked "f_3" with
                                        // text "other" adds "3~R~other~|~". An id with no
                                        // underscore past its first character gives an empty code.
                                        if (chk.ID.LastIndexOf("_") > 0)
                                        {
                                            CheckID = chk.ID.Substring(chk.ID.LastIndexOf("_") + 1);
                                            TextBox tOth = (TextBox)chk.Parent.FindControl(chk.ID + "Text");
                                            if (tOth != null)
                                                checkText += tOth.Text;
                                        }
                                        checkedValues += CheckID + "~R~" + checkText + "~|~";
                                    }
                                    else
                                        checkedValues += "~R~" + "~|~";
                                }
                            }
                            surfaceFieldItem.surfaceFieldValueChar = checkedValues;
                        }
                    }
                    break;
                default:
                    break;
            }
            fieldData.Add(surfaceFieldItem);
        }

        // The registration e-mail is sent only for a respondent user when the e-mail-sent box was
        // not ticked. Its return value becomes the new mailSent.
        if (utils.verifySession("user"))
        {
            oUser user = (oUser)Session["user"];
            if (user.userType == (int)pNums.UserType.RESPONDENT && !mailSent)
            {
                mailSent = SendRegistrationEmail(fName, fSurname, fEmail, fPatientNumber, fCell, fRegDate);
            }
        }
        // emailSentItem is the same object already in fieldData, so setting it here changes what
        // gets saved. The box is set too, so the form shows the result.
        if (emailSentBox != null)
            emailSentItem.surfaceFieldValueBool = emailSentBox.Checked = mailSent;

        foreach (oSurfaceFieldData fd in fieldData)
        {
            fd.surfaceItemId = surfaceItem.recId;
        }

        // The whole list is saved in one call, including untouched labels, images, inactive fields
        // and fields whose control was missing.
        xData.SaveTypedCollection("recId", typeof(oSurfaceFieldData), fieldData, "pal_", false);
        return true;
    }
    
    /// <summary>
    /// Shows the child surface for ChildAppItem in the parent's child placeholder, using the
    /// ChildIsView and ChildIsNew flags set earlier, for example by PersistChildEdit. Any exception
    /// is logged and the response is redirected to "/error" without ending the request.
    /// </summary>
    private void PersistChildApp()
    {
        try
        {
            if (this.ChildAppItem != null)
            {
                foreach (oSurface childApp in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", this.ChildAppItem.surfaceId.ToString(), "", "pal_", false))
                {
                    //If Page Not Exists, Fix it
                    if (!File.Exists(Server.MapPath(surfacePath + childApp.name + ".ascx")))
                        this.BuildControl(childApp);

                    ISurfaceBase ua = (ISurfaceBase)LoadControl(surfacePath + childApp.name + ".ascx");
                    // The id joins the surface name and the item recId, so name "Orders" with item
                    // 12 gives "Orders12".
                    ua.ID = childApp.name + this.ChildAppItem.recId.ToString();

                    ua.SurfaceApp = childApp;
                    ua.ParentSurfaceItemId = this.SurfaceAppItemId;
                    ua.ParentSurfaceId = this.SurfaceApp.recId;
                    ua.SurfaceAppItem = ChildAppItem;
                    ua.SurfaceAppItemId = ChildAppItem.recId;
                    ua.IsClone = this.ChildIsClone;
                    ua.IsChildSurface = true;
                    
                    // The field modal panel inside the child is hidden, so only the child's form
                    // is shown.
                    if (ua.FindControl("pnlSurfaceFieldModal") != null)
                        ((Panel)ua.FindControl("pnlSurfaceFieldModal")).Visible = false;

                    string idSuffix = string.Empty;
                    // A child that hosts its own child targets the controls with the "Sub" suffix,
                    // such as "plcChildAppSub", and marks the new control as a sub-child.
                    if (this.IsChildSurface)
                    {
                        idSuffix = "Sub";
                        ua.IsSubChildSurface = true;
                    }



                    // The child is shown only when the parent has the placeholder. Otherwise it is
                    // built and then dropped.
                    if (this.Parent.FindControl("plcChildApp" + idSuffix) as PlaceHolder != null)
                    {
                        PlaceHolder children = this.Parent.FindControl("plcChildApp" + idSuffix) as PlaceHolder;
                        Label lbl = this.Parent.FindControl("lblChildAppTitle" + idSuffix) as Label;
                        UpdatePanel upd = this.Parent.FindControl("upChildApp" + idSuffix) as UpdatePanel;

                        // Clearing first keeps just one child in the placeholder at a time.
                        children.Controls.Clear();
                        children.Controls.Add(ua);
                        lbl.Text = childApp.surface;

                        // ReloadControl runs only after the control is in the placeholder. This
                        // path passes true as the last argument, while PersistChildEdit passes
                        // false.
                        ua.ReloadControl(this.ChildAppItem, this.ChildIsView, this.ChildIsNew, true);

                        upd.Update();

                        // The child grid is bound by the child's surfaceId once the panel update
                        // has been requested.
                        this.BindChildGrid(this.ChildAppItem.surfaceId);
                    }
                }
            }
        }
        catch (Exception gex)
        {
            exception.HandleException("surface:", MethodInfo.GetCurrentMethod().Name, gex.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// For an item whose surface grid uses modal editing, loads that surface's control for the
    /// item, stores the item and edit flags in ChildAppItem, ChildIsView and ChildIsNew, and
    /// registers script that opens the modal. An itemId of 0 or less does nothing. Unlike
    /// PersistChildApp, IsClone is not assigned and there is no exception handler.
    /// </summary>
    private void PersistChildEdit(int itemId)
    {
        if (itemId > 0)
        {
            foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
            {
                foreach (oSurfaceGridOptions so in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", item.surfaceId.ToString(), "", "pal_", false))
                {
                    // Grid options whose edit type is not MODAL are skipped, so nothing is shown
                    // for them.
                    pNums.SurfaceGridEditType et = (pNums.SurfaceGridEditType)so.surfaceGridEditTypeId;
                    if (et == pNums.SurfaceGridEditType.MODAL)
                    {
                        foreach (oSurface childApp in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", item.surfaceId.ToString(), "", "pal_", false))
                        {
                            if (!File.Exists(Server.MapPath(surfacePath + childApp.name + ".ascx")))
                                this.BuildControl(childApp);

                            ISurfaceBase ua = (ISurfaceBase)LoadControl(surfacePath + childApp.name + ".ascx");
                            ua.ID = childApp.name + item.recId.ToString();

                            ua.SurfaceApp = childApp;
                            ua.ParentSurfaceItemId = this.SurfaceAppItemId;
                            ua.ParentSurfaceId = this.SurfaceApp.recId;
                            ua.SurfaceAppItem = item;
                            ua.SurfaceAppItemId = item.recId;
                            ua.IsChildSurface = true;

                            if (ua.FindControl("pnlSurfaceFieldModal") != null)
                                ((Panel)ua.FindControl("pnlSurfaceFieldModal")).Visible = false;

                            string idSuffix = string.Empty;
                            if (this.IsChildSurface)
                            {
                                idSuffix = "Sub";
                                ua.IsSubChildSurface = true;
                            }
                            if (this.Parent.FindControl("plcChildApp" + idSuffix) as PlaceHolder != null)
                            {
                                PlaceHolder children = this.Parent.FindControl("plcChildApp" + idSuffix) as PlaceHolder;
                                Label lbl = this.Parent.FindControl("lblChildAppTitle" + idSuffix) as Label;
                                UpdatePanel upd = this.Parent.FindControl("upChildApp" + idSuffix) as UpdatePanel;
                                
                                children.Controls.Clear();
                                children.Controls.Add(ua);
                                lbl.Text = childApp.surface;

                                // Storing the item and the false view and new flags lets
                                // PersistChildApp rebuild the same child in edit mode on a later
                                // call.
                                this.ChildAppItem = item;
                                this.ChildIsView = false;
                                this.ChildIsNew = false;

                                ua.ReloadControl(this.ChildAppItem, this.ChildIsView, this.ChildIsNew, false);

                                upd.Update();
                            }
                            // The modal script is registered even when the placeholder is missing.
                            // Because the key is fixed, ScriptManager keeps only the first
                            // registration with it in a request.
                            ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), "myChildAppEdit", "$('#modChildApp" + idSuffix + "').modal();", true);

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A field not in SurfaceGridTotals reads as 0. The value is formatted with the format string,
    /// so 1234.5 with "N2" gives "1,234.50" under an en-US culture.
    /// </summary>
    protected string getTotalFor(string field, string formatString)
    {
        decimal total;
        SurfaceGridTotals.TryGetValue(field, out total);
        return total.ToString(formatString);
    }

    /// <summary>
    /// Same as getTotalFor, reading SurfaceGridAverages, which sumDataTable fills.
    /// </summary>
    protected string getAverageFor(string field, string formatString)
    {
        decimal average;
        SurfaceGridAverages.TryGetValue(field, out average);
        return average.ToString(formatString);
    }

    /// <summary>
    /// Adds each row's values for existing total keys to the amounts already in SurfaceGridTotals;
    /// it never resets them first. Keys must be put in the dictionaries beforehand, since only
    /// existing keys are summed or averaged.
    /// </summary>
    private void sumDataTable(DataTable dt)
    {
        try
        {
            // The keys are copied to a list because setting dictionary values while enumerating
            // its Keys would break the enumeration.
            List<string> keysTotal = new List<string>(SurfaceGridTotals.Keys);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                foreach (string key in keysTotal)
                {
                    if (dt.Columns.Contains(key))
                        SurfaceGridTotals[key] += Convert.ToDecimal(dt.Rows[i][key]);
                }
            }

            // Averages are computed only when there are rows, so there is no division by zero, and
            // with no rows they stay as they were. Each average is its total over the row count;
            // for example, 300 over 4 rows gives 75. An average key with no matching total throws
            // into the handler.
            if (dt.Rows.Count > 0)
            {
                List<string> keysAverage = new List<string>(SurfaceGridAverages.Keys);
                foreach (string key in keysAverage)
                    SurfaceGridAverages[key] = SurfaceGridTotals[key] / dt.Rows.Count;
            }
        }
        catch (Exception gex)
        {
            exception.HandleException("surface:", MethodInfo.GetCurrentMethod().Name, gex.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region PAGE EVENTS

    /// <summary>
    /// When a surface is set but no item is, a blank item for that surface fills the form, and the
    /// batch-edit child grid is rebound in every case where a surface is set. Because this runs at
    /// Init, whatever controls these calls add exist before ASP.NET loads postback data into
    /// controls.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        if (this.SurfaceApp != null)
        {
            
            if (this.SurfaceAppItem == null)
            {
                oSurfaceItem item = new oSurfaceItem();
                item.surfaceId = this.SurfaceApp.recId;
                PopulateSurfaceFormContentType(item);
            }

            this.RebindChildGridBatchEdit();
        }
    }
    #endregion
}
