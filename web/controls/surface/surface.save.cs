/*
 * Collects the values entered on a dynamically built surface form and turns each active field into
 * an oSurfaceFieldData object that is added to the caller's list. SaveSurfaceForm loads the
 * surface's field definitions and the values already stored for the item. For each field it reuses
 * the stored row, reads the control whose ID matches the field name, and writes the value into the
 * column that suits the field type. Some types have side effects: a controlled number advances a
 * counter that is saved at once, a child surface may create its parent item, images are written to
 * disk, and module controls fill the data themselves. After the loop it may send a registration
 * email built from patient values gathered along the way, and it records whether that email has
 * gone.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Linq;

using System.Collections;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;

using framework_business;
using framework_library;

public partial class controls_surface_surface : ISurfaceBase
{
    #region saveSurfaceForm
    /// <summary>
    /// Returns true when every active field was read. Returns false when a unique field holds a
    /// duplicate value, or when an exception is logged and the user is redirected to the error
    /// page. surfaceData only grows, so on an early false it keeps the entries added before the
    /// failing field. createParentSurfaceItem is only ever set to true here, never cleared.
    /// </summary>
    private bool SaveSurfaceForm(ref oSurfaceItem _surfaceItem, ref ArrayList surfaceData, ref bool createParentSurfaceItem)
    {
        try
        {
            // The current user decides two things after the loop: whether a respondent triggers
            // the registration email, and whether a ROAM user is linked to the item.
            oUser user = handler.ReturnUser();
            // The field definitions and the item's stored values are loaded once up front. The
            // per-field loop below filters the stored table instead of querying again.
            ArrayList fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", _surfaceItem.surfaceId.ToString(), "sequence", "pal_", false);
            DataTable surfaceFieldData = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "recId", "pal_", false);
            // tmp has the stored table's schema but no rows. It is cleared and refilled for each
            // field so that only that field's stored rows are converted.
            DataTable tmp = surfaceFieldData.Clone();
            // Both start as empty actions and are replaced by the last action with actionType 1
            // named Divide or Lookup. SpecialText fields compare their action id against these two
            // recIds to choose how their value is computed.
            oSurfaceAction divideAction = new oSurfaceAction();
            oSurfaceAction lookupAction = new oSurfaceAction();
            foreach (oSurfaceAction action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType", "1", "", "pal_", false))
            {
                if (action.action == "Divide")
                    divideAction = action;
                else if (action.action == "Lookup")
                    lookupAction = action;
            }

            // These capture patient details from specific field names as the loop passes them.
            // They are used only for the registration email after the loop, so each stays empty
            // unless its field is on the form and active.
            string name = string.Empty;
            string surname = string.Empty;
            string email = string.Empty;
            string patientNumber = string.Empty;
            string cellnumber = string.Empty;
            string regDate = string.Empty;
            // Set only when the form has the EmailSent checkbox, so the final mail state can be
            // written back after the loop.
            CheckBox emailSentBox = null;
            oSurfaceFieldData emailSentData = null;

            // Header and footer design fields and inactive fields are skipped entirely and add
            // nothing to surfaceData.
            foreach (oSurfaceField _surfaceField in fields)
            {
                if (_surfaceField.surfaceFieldTypeId != (int)pNums.FieldType.DesignHeader && _surfaceField.surfaceFieldTypeId != (int)pNums.FieldType.DesignFooter)
                    if (_surfaceField.isActive)
                    {
                        oSurfaceFieldData data = new oSurfaceFieldData();
                        tmp.Clear();
                        // Rows are matched on surfaceFieldID. When a row matches, the first one
                        // replaces the blank object, so its recId and previous values carry into
                        // the save. When none match, tmp stays empty and data remains the blank
                        // object created above.
                        surfaceFieldData.AsEnumerable().Where(r => r.Field<int>("surfaceFieldID").Equals(_surfaceField.recId)).CopyToDataTable(tmp, LoadOption.OverwriteChanges);

                        //There should be only one result
                        foreach (oSurfaceFieldData _data in utils.ConvertDataTableToList(tmp, typeof(oSurfaceFieldData)))
                        {
                            data = _data;
                            break;
                        }

                        // The keys are always reassigned from the current field and item, so a
                        // reused stored row and a fresh object end up with the same identity
                        // columns.
                        data.surfaceFieldID = _surfaceField.recId;
                        data.surfaceId = _surfaceItem.surfaceId;
                        data.surfaceItemId = _surfaceItem.recId;
                        // Each case looks up its control by the field name, some with a suffix,
                        // and leaves the reused or blank values in place when the control is
                        // missing. Field types not listed here still add the data object, carrying
                        // only its keys and stored values.
                        switch ((pNums.FieldType)_surfaceField.surfaceFieldTypeId)
                        {
                            #region case 3
                            case pNums.FieldType.Char:
                                TextBox tb_chr = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (tb_chr != null)
                                {
                                    //First go check if the value is unique
                                    if (_surfaceField.isUnique)
                                    {
                                        string currentValue = tb_chr.Text;
                                        // The uniqueness check here runs only for an item that is
                                        // already active. IsDuplicate receives false here and true
                                        // in the Number case.
                                        if (_surfaceItem.isActive)
                                        {
                                            if (IsDuplicate(data.surfaceItemId, _surfaceField, currentValue, false))
                                            {
                                                // A duplicate stops the whole save at once: the
                                                // caller gets false and the later fields are not
                                                // read.
                                                return false;
                                            }
                                        }
                                    }

                                    // The raw text is stored even when it is empty, so clearing
                                    // the box clears the stored text.
                                    data.surfaceFieldValueChar = tb_chr.Text;

                                    // These names are matched exactly. A field with any other name
                                    // does not feed the registration email.
                                    switch (_surfaceField.surfaceFieldName)
                                    {
                                        case "PatientInformation_PatientDetails_FirstNames":
                                            name = tb_chr.Text;
                                            break;
                                        case "PatientInformation_PatientDetails_Surname":
                                            surname = tb_chr.Text;
                                            break;
                                        case "PatientInformation_PatientDetails_EmailAddress":
                                            email = tb_chr.Text;
                                            break;
                                        case "PatientInformation_PatientDetails_MobileNumber":
                                            cellnumber = tb_chr.Text;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            #endregion

                            #region case 4
                            case pNums.FieldType.Number:
                                TextBox tb_num = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (tb_num != null)
                                {
                                    // The field named ParentSurfaceItemId is handled in the else
                                    // branch, which fills it from the parent item instead of from
                                    // the text box.
                                    if (_surfaceField.surfaceFieldName != "ParentSurfaceItemId")
                                    {
                                        // This uniqueness check runs whether or not the item is
                                        // active.
                                        if (_surfaceField.isUnique)
                                        {
                                            string currentValue = tb_num.Text;
                                            if (IsDuplicate(data.surfaceItemId, _surfaceField, currentValue, true))
                                            {
                                                return false;
                                            }
                                        }

                                        // Text that does not parse, including an empty box,
                                        // becomes 0.
                                        int surfaceFieldValueNum = 0;
                                        int.TryParse(tb_num.Text, out surfaceFieldValueNum);

                                        // A controlled field issues the next counter value
                                        // whenever the entered number differs from the stored one.
                                        // Example: stored 7, the box shows 8 and controlledValue
                                        // is "41", so result becomes 42, the field definition is
                                        // saved with "42", and both the data and the box show 42.
                                        // When the numbers match, the stored value is kept and no
                                        // counter value is used.
                                        if (_surfaceField.isControlled && data.surfaceFieldValueNum != surfaceFieldValueNum)
                                        {
                                            int result = 0;
                                            // An empty or unparsable controlledValue counts as 0,
                                            // so the first issued number is 1.
                                            int.TryParse(_surfaceField.controlledValue, out result);
                                            result++;
                                            _surfaceField.controlledValue = result.ToString();
                                            // The advanced counter is written to the field
                                            // definition immediately, before the item itself. It
                                            // stays advanced even if a later field makes this
                                            // method return false.
                                            xData.UpdateTyped("recId", _surfaceField.recId.ToString(), typeof(oSurfaceField), _surfaceField, "pal_", false);
                                            data.surfaceFieldValueNum = result;
                                            // Writing the number back to the box shows the issued
                                            // value on the form after the postback.
                                            tb_num.Text = result.ToString();
                                        }
                                        else
                                            data.surfaceFieldValueNum = surfaceFieldValueNum;

                                        switch (_surfaceField.surfaceFieldName)
                                        {
                                            case "PatientInformation_PatientDetails_PatientNumber":
                                                // The patient number is the stored value, so for a
                                                // controlled field it is the issued counter value.
                                                patientNumber = data.surfaceFieldValueNum.ToString();
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // Only a new item, with recId 0 or less, gets its parent
                                        // link here. An existing item keeps the parent id already
                                        // in its stored row.
                                        if (_surfaceItem.recId <= 0)
                                        {
                                            int parentId = 0;
                                            // A child surface with no known parent item gets a
                                            // new, inactive parent item on ParentSurfaceId. It is
                                            // saved straight away so its recId can be stored as
                                            // the link.
                                            if (ParentSurfaceItemId == 0 && IsChildSurface)
                                            {
                                                // The thrown exception is caught at the end of this
                                                // method, which logs it and redirects to the error
                                                // page.
                                                if (ParentSurfaceId == 0)
                                                    throw new Exception("The parent surface Id for the child surface " + SurfaceApp.name + " is 0.");
                                                // The creator is the session user when one is
                                                // present, and 0 otherwise.
                                                int userId = 0;
                                                if (utils.verifySession("user"))
                                                    userId = ((oUser)Session["user"]).recId;
                                                oSurfaceItem si = new oSurfaceItem();
                                                si.createdBy = userId;
                                                si.dateCreated = DateTime.Now;
                                                si.isActive = false;
                                                si.isDeleted = false;
                                                si.surfaceId = ParentSurfaceId;
                                                si.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), si, "pal_", false);
                                                parentId = si.recId;
                                                // Storing the new id makes the ParentSurfaceItemId
                                                // == 0 check above fail on later passes, so the same
                                                // parent is reused. createParentSurfaceItem tells
                                                // the caller that a parent was made.
                                                ParentSurfaceItemId = parentId;
                                                createParentSurfaceItem = true;
                                            }
                                            else
                                                parentId = ParentSurfaceItemId;

                                            // Outside a child surface, the current
                                            // ParentSurfaceItemId is stored as it stands, which
                                            // may be 0.
                                            data.surfaceFieldValueNum = parentId;
                                        }
                                    }
                                }
                                break;
                            #endregion

                            #region case 5
                            case pNums.FieldType.Decimal:
                                TextBox tb_dec = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (tb_dec != null)
                                {
                                    // decimal.TryParse uses the current culture's number format
                                    // and yields 0 for empty or unparsable text, and that 0 is
                                    // stored.
                                    decimal surfaceFieldValueDecimal;
                                    decimal.TryParse(tb_dec.Text, out surfaceFieldValueDecimal);
                                    data.surfaceFieldValueDecimal = surfaceFieldValueDecimal;
                                }
                                break;
                            #endregion

                            #region case 6
                            case pNums.FieldType.List:
                                DropDownList ddl_list = (DropDownList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (ddl_list != null)
                                {
                                    // A list bound to a relational object stores the selected
                                    // value as text. Any other list stores it as a lookup id in
                                    // surfaceFieldLookupID, which is 0 when the value does not
                                    // parse.
                                    if (_surfaceField.relationalObject.Length > 0 && _surfaceField.relationalObject != "0")
                                    {
                                        data.surfaceFieldValueChar = ddl_list.SelectedValue;
                                    }
                                    else
                                    {
                                        int surfaceFieldLookupID = 0;
                                        int.TryParse(ddl_list.SelectedValue, out surfaceFieldLookupID);
                                        data.surfaceFieldLookupID = surfaceFieldLookupID;
                                        // An optional text box named "reason" plus the field name
                                        // supplies extra text, stored in the text column next to
                                        // the lookup id.
                                        TextBox tb_reason = (TextBox)pnlSurfaceForm.FindControl("reason" + _surfaceField.surfaceFieldName);
                                        if (tb_reason != null)
                                            data.surfaceFieldValueChar = tb_reason.Text;
                                    }
                                }
                                break;
                            #endregion

                            #region case 30
                            case pNums.FieldType.ListMulti:
                                ListBox ddl_lstmul = (ListBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (ddl_lstmul != null)
                                {
                                    // Selected values are joined with commas in list order, for
                                    // example "2,5". No selection gives an empty string, which
                                    // clears any stored value.
                                    string values = string.Empty;
                                    foreach (ListItem li in ddl_lstmul.Items)
                                    {
                                        if (li.Selected)
                                        {
                                            if (values == string.Empty)
                                                values = li.Value;
                                            else
                                                values = values + "," + li.Value;
                                        }
                                    }
                                    data.surfaceFieldValueChar = values;
                                }
                                break;
                            #endregion

                            #region case 7
                            case pNums.FieldType.Date:
                                TextBox tb_date = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (tb_date != null)
                                {
                                    // An empty box leaves the date column as it was, so clearing
                                    // the box does not clear a stored date.
                                    if (tb_date.Text != string.Empty)
                                        data.surfaceFieldValueDate = utils.formatStringToDate(tb_date.Text);

                                    switch (_surfaceField.surfaceFieldName)
                                    {
                                        case "PatientInformation_PatientDetails_RegistrationDate":
                                            // regDate takes the raw text, not the parsed date, for
                                            // use in the registration email.
                                            regDate = tb_date.Text;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            #endregion

                            #region case 8
                            case pNums.FieldType.Bool:
                                CheckBox cb = (CheckBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (cb != null)
                                {
                                    // The EmailSent checkbox records whether the registration
                                    // email was already sent before this save. After the loop it
                                    // and its stored value are set to whether the email has gone,
                                    // so a save that sends none leaves it for a later save.
                                    if (_surfaceField.surfaceFieldName == "PatientInformation_PatientDetails_EmailSent")
                                    {
                                        // mailSent is a member of the class, not a local, so the
                                        // value read here is what the check after the loop sees.
                                        mailSent = cb.Checked;
                                        emailSentBox = cb;
                                        emailSentData = data;
                                    }
                                    data.surfaceFieldValueBool = cb.Checked;
                                }
                                break;
                            #endregion

                            #region case 9
                            case pNums.FieldType.RadioList:
                                RadioButtonList rbl = (RadioButtonList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (rbl != null)
                                {
                                    int value = 0;
                                    // This works like a list without a relational object: no
                                    // selection or an unparsable value gives lookup id 0, and the
                                    // reason box fills the text column.
                                    int.TryParse(rbl.SelectedValue, out value);
                                    data.surfaceFieldLookupID = value;
                                    TextBox tb_reason = (TextBox)pnlSurfaceForm.FindControl("reason" + _surfaceField.surfaceFieldName);
                                    if (tb_reason != null)
                                        data.surfaceFieldValueChar = tb_reason.Text;
                                }
                                break;
                            #endregion

                            #region case 20
                            case pNums.FieldType.MultiLine:
                                // The multi-line field is an HTML text area, so its text is read
                                // from Value instead of Text.
                                HtmlTextArea mtxt = (HtmlTextArea)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (mtxt != null)
                                    data.surfaceFieldValueChar = mtxt.Value;
                                break;
                            #endregion
                            #region case 14
                            case pNums.FieldType.SpecialText:
                                // The text column is cleared first, so text stored by an earlier
                                // save does not survive when the calculation below yields nothing.
                                data.surfaceFieldValueChar = "";
                                TextBox spTxt = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (spTxt != null)
                                {
                                    // The field's action decides its value. Divide and Lookup
                                    // compute it from other fields on the form, and any other
                                    // action stores what was typed.
                                    if (_surfaceField.actionType == 1 && _surfaceField.action == divideAction.recId)
                                    {
                                        // v1 comes from the field named by actionSource and v2
                                        // from the field whose recId is in actionValue. Only Char,
                                        // Number and Decimal sources are parsed, and text that
                                        // does not parse leaves the value null.
                                        decimal? v1 = null;
                                        decimal? v2 = null;
                                        bool isDecVal = false;

                                        foreach (oSurfaceField tmpField in fields)
                                        {
                                            // Because of this if/else, the source field is never
                                            // also taken as the divisor, even when actionValue
                                            // names it.
                                            if (tmpField.recId == _surfaceField.actionSource)
                                            {
                                                switch ((pNums.FieldType)tmpField.surfaceFieldTypeId)
                                                {
                                                    case pNums.FieldType.Char:
                                                        TextBox tb_srcChr = (TextBox)pnlSurfaceForm.FindControl(tmpField.surfaceFieldName);
                                                        decimal tmpValChr;
                                                        if (tb_srcChr != null && Decimal.TryParse(tb_srcChr.Text, out tmpValChr))
                                                            v1 = tmpValChr;
                                                        break;
                                                    case pNums.FieldType.Number:
                                                        TextBox tb_srcNum = (TextBox)pnlSurfaceForm.FindControl(tmpField.surfaceFieldName);
                                                        decimal tmpValNum;
                                                        if (tb_srcNum != null && Decimal.TryParse(tb_srcNum.Text, out tmpValNum))
                                                            v1 = tmpValNum;
                                                        break;
                                                    case pNums.FieldType.Decimal:
                                                        TextBox tb_srcDec = (TextBox)pnlSurfaceForm.FindControl(tmpField.surfaceFieldName);
                                                        decimal tmpVal;
                                                        if (tb_srcDec != null && Decimal.TryParse(tb_srcDec.Text, out tmpVal))
                                                            v1 = tmpVal;
                                                        break;
                                                }
                                                // The result format follows the source field: a
                                                // Decimal source gives a formatted decimal, and any
                                                // other source gives a whole number.
                                                if (tmpField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                                    isDecVal = true;
                                            }
                                            else
                                            {
                                                // An actionValue that is empty or not a positive id
                                                // matches no divisor, so v2 stays null and the
                                                // result stays empty.
                                                int divisorId = 0;
                                                int.TryParse(_surfaceField.actionValue, out divisorId);
                                                if (divisorId > 0 && tmpField.recId == divisorId)
                                                {
                                                    switch ((pNums.FieldType)tmpField.surfaceFieldTypeId)
                                                    {
                                                        case pNums.FieldType.Char:
                                                            TextBox tb_srcChr = (TextBox)pnlSurfaceForm.FindControl(tmpField.surfaceFieldName);
                                                            decimal tmpValChr;
                                                            if (tb_srcChr != null && Decimal.TryParse(tb_srcChr.Text, out tmpValChr))
                                                                v2 = tmpValChr;
                                                            break;
                                                        case pNums.FieldType.Number:
                                                            TextBox tb_srcNum = (TextBox)pnlSurfaceForm.FindControl(tmpField.surfaceFieldName);
                                                            decimal tmpValNum;
                                                            if (tb_srcNum != null && Decimal.TryParse(tb_srcNum.Text, out tmpValNum))
                                                                v2 = tmpValNum;
                                                            break;
                                                        case pNums.FieldType.Decimal:
                                                            TextBox tb_srcDec = (TextBox)pnlSurfaceForm.FindControl(tmpField.surfaceFieldName);
                                                            decimal tmpVal;
                                                            if (tb_srcDec != null && Decimal.TryParse(tb_srcDec.Text, out tmpVal))
                                                                v2 = tmpVal;
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                        // Both values must be present and the divisor non-zero;
                                        // otherwise the text is empty. Whole-number results use
                                        // Decimal.Round, which rounds halves to the even
                                        // neighbour: 7 / 2 = 3.5 gives 4, but 5 / 2 = 2.5 gives 2.
                                        if ((v1.HasValue && v2.HasValue) && v2 != 0)
                                        {
                                            if (isDecVal)
                                                data.surfaceFieldValueChar = utils.returnFormattedDecimal((v1 / v2).ToString(), false);
                                            else
                                                data.surfaceFieldValueChar = Decimal.Round((decimal)v1 / (decimal)v2, 0).ToString();
                                        }
                                        else
                                            data.surfaceFieldValueChar = "";
                                    }
                                    else if (_surfaceField.actionType == 1 && _surfaceField.action == lookupAction.recId)
                                    {
                                        // Only the first field matching actionSource is read. Its
                                        // text is parsed as a decimal and, when that succeeds,
                                        // passed to CalculateLookup, whose returned text is
                                        // stored. A missing box or unparsable text leaves the text
                                        // column empty.
                                        decimal result = 0;
                                        bool numberResult = false;
                                        foreach (oSurfaceField tmpField in fields)
                                        {
                                            if (tmpField.recId == _surfaceField.actionSource)
                                            {
                                                TextBox tb_srcNum = (TextBox)pnlSurfaceForm.FindControl(tmpField.surfaceFieldName);
                                                if (tb_srcNum != null)
                                                {
                                                    numberResult = Decimal.TryParse(tb_srcNum.Text, out result);
                                                }
                                                break;
                                            }
                                        }
                                        if (numberResult)
                                            data.surfaceFieldValueChar = CalculateLookup(_surfaceField, result);
                                    }
                                    else
                                    {
                                        // Typed text that parses as a decimal is stored only in
                                        // the decimal column, leaving the text column empty.
                                        // Anything else is stored as text.
                                        decimal num;
                                        if (decimal.TryParse(spTxt.Text, out num))
                                            data.surfaceFieldValueDecimal = num;
                                        else
                                            data.surfaceFieldValueChar = spTxt.Text;

                                        // For actionType 5, the typed text is also kept in the
                                        // session under surfaceCodeUsed, replacing any earlier
                                        // value.
                                        if (_surfaceField.actionType == 5)
                                            Session["surfaceCodeUsed"] = spTxt.Text;
                                    }
                                }
                                break;
                            #endregion
                            #region case 25
                            // The address is spread over up to six controls named by the field
                            // name plus a digit. The city is a drop-down with suffix "2dd" when
                            // the setup code is STUD-1, and a text box otherwise.
                            case pNums.FieldType.Address:
                                TextBox addressStreet = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "1");
                                TextBox addressCityTB = null;
                                DropDownList addressCityDD = null;
                                if (handler.ReturnSetup(false).code == "STUD-1")
                                    addressCityDD = (DropDownList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "2dd");
                                else
                                    addressCityTB = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "2");
                                TextBox addressState = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "3");
                                TextBox addressCode = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "4");
                                TextBox addressCountry = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "5");
                                TextBox addressMobile = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "6");


                                // Each part is written as "~n~value~|~" with its index n, so every
                                // stored piece names which part it is. A missing control adds only
                                // the separator, which keeps the parts that follow in place.
                                string addresstemp = string.Empty;

                                if (addressStreet != null)
                                    addresstemp = addresstemp + "~1~" + addressStreet.Text + "~|~";
                                else
                                    addresstemp = addresstemp + "~|~";

                                // Which city control is read follows the same setup check as the
                                // lookup above.
                                if (handler.ReturnSetup(false).code == "STUD-1")
                                {
                                    if (addressCityDD != null)
                                        addresstemp = addresstemp + "~2~" + addressCityDD.SelectedValue + "~|~";
                                    else
                                        addresstemp = addresstemp + "~|~";
                                }
                                else
                                {
                                    if (addressCityTB != null)
                                        addresstemp = addresstemp + "~2~" + addressCityTB.Text + "~|~";
                                    else
                                        addresstemp = addresstemp + "~|~";
                                }

                                if (addressState != null)
                                    addresstemp = addresstemp + "~3~" + addressState.Text + "~|~";
                                else
                                    addresstemp = addresstemp + "~|~";

                                if (addressCode != null)
                                    addresstemp = addresstemp + "~4~" + addressCode.Text + "~|~";
                                else
                                    addresstemp = addresstemp + "~|~";

                                if (addressCountry != null)
                                {
                                    // An empty country box is stored as South Africa rather than
                                    // left blank. A missing country control adds only the
                                    // separator.
                                    if (addressCountry.Text == string.Empty)
                                        addresstemp = addresstemp + "~5~South Africa~|~";
                                    else
                                        addresstemp = addresstemp + "~5~" + addressCountry.Text + "~|~";
                                }
                                else
                                    addresstemp = addresstemp + "~|~";


                                // The mobile part gets no trailing separator, and nothing is added
                                // when its control is missing.
                                if (addressMobile != null)
                                    addresstemp = addresstemp + "~6~" + addressMobile.Text;


                                // Drops the trailing "~|~" separators so the stored value does not
                                // end with an empty part, e.g. street and city only gives
                                // "~1~Main~|~~2~Town".
                                while (addresstemp.Length > 3 && addresstemp.Substring(addresstemp.Length - 3).Equals("~|~"))
                                    addresstemp = addresstemp.Substring(0, addresstemp.Length - 3);

                                data.surfaceFieldValueChar = addresstemp;

                                break;
                            #endregion

                            #region case 26
                            case pNums.FieldType.CheckboxList:
                                // alternateView reads a CheckBoxList and writes each selected
                                // value followed by "~R~~|~", with no text and no entries for
                                // unselected items. For example, selected values 3 and 7 give
                                // "3~R~~|~7~R~~|~".
                                if (_surfaceField.alternateView)
                                {
                                    CheckBoxList cbl = (CheckBoxList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                    if (cbl != null)
                                    {
                                        string resultCbl = "";
                                        foreach (ListItem cbLi in cbl.Items)
                                            if (cbLi.Selected)
                                                resultCbl = resultCbl + cbLi.Value + "~R~~|~";
                                        data.surfaceFieldValueChar = resultCbl;
                                    }
                                }
                                else
                                {
                                    // The default view reads a panel. For each child that has
                                    // controls, only a first control of type CheckBox counts,
                                    // optionally paired with a text box whose ID is the checkbox
                                    // ID plus "Text".
                                    Panel cbPanel = (Panel)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                    if (cbPanel != null)
                                    {
                                        string cbPanelResult = "";
                                        foreach (Control c in cbPanel.Controls)
                                        {
                                            if (c != null && c.Controls.Count > 0)
                                            {
                                                Control c1 = c.Controls[0];
                                                // The exact type comparison skips controls derived
                                                // from CheckBox, such as a RadioButton.
                                                if (c1.GetType() == typeof(CheckBox))
                                                {
                                                    CheckBox cb2 = (CheckBox)c1;
                                                    if (cb2.Checked)
                                                    {
                                                        string valuecb = "";
                                                        string txtcb = "";
                                                        // The value is the part of the checkbox ID after its
                                                        // last underscore. An ID with no underscore past the
                                                        // first character gives an empty value and no text.
                                                        if (cb2.ID.LastIndexOf("_") > 0)
                                                        {
                                                            valuecb = cb2.ID.Substring(cb2.ID.LastIndexOf("_") + 1);
                                                            TextBox tb_cb = (TextBox)cb2.Parent.FindControl(cb2.ID + "Text");
                                                            if (tb_cb != null)
                                                                txtcb = txtcb + tb_cb.Text;
                                                        }
                                                        // Every checkbox adds one entry, checked or not, so
                                                        // the entries line up with the panel's order. For
                                                        // example, "opt_3" checked with text "left" and
                                                        // "opt_4" unchecked give "3~R~left~|~~R~~|~".
                                                        cbPanelResult = cbPanelResult + valuecb + "~R~" + txtcb + "~|~";
                                                    }
                                                    else
                                                        cbPanelResult = cbPanelResult + "~R~~|~";
                                                }
                                            }
                                        }
                                        data.surfaceFieldValueChar = cbPanelResult;
                                    }
                                }
                                break;
                            #endregion

                            #region case 17
                            case pNums.FieldType.Image:
                                RadAsyncUpload fu = (RadAsyncUpload)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (fu != null)
                                {
                                    // The item id is 0 for an item not saved yet. Its images then
                                    // go to the folder for 0 and are recorded in the session
                                    // instead of being shown.
                                    int surfaceItemId = data.surfaceItemId;
                                    // With no new upload, the file path from the reused stored row
                                    // is kept.
                                    if (fu.UploadedFiles.Count > 0)
                                    {
                                        // Each uploaded file overwrites the field's text, so with
                                        // several files only the last one's path is stored.
                                        foreach (UploadedFile pic in fu.UploadedFiles)
                                        {
                                            //save a copy in a temporary folder for file resizing
                                            String fileExtension = pic.GetExtension();
                                            // A new GUID name keeps uploads from overwriting each
                                            // other in the shared temp and item folders.
                                            Guid guid = Guid.NewGuid();
                                            String modifiedName = guid.ToString() + fileExtension;
                                            // The upload is saved in the temp folder first.
                                            // ResizeImageMaxWidth then writes the copy kept in the
                                            // item folder under the same name.
                                            String tempPic = this.Server.MapPath(tempPath) + modifiedName;

                                            String itemFolder = this.Server.MapPath("~/upload/surface/" + surfaceItemId.ToString() + "/");

                                            //create the temp and item folders if they dont exist
                                            utils.validateFolder(this.Server.MapPath(tempPath));
                                            utils.validateFolder(itemFolder);

                                            // The stored value is the item id and file name,
                                            // relative to the surface upload folder: for item 12
                                            // it is "12/" followed by the GUID name and the
                                            // extension.
                                            data.surfaceFieldValueChar = surfaceItemId.ToString() + "/" + modifiedName;

                                            pic.SaveAs(tempPic);
                                            utils.ResizeImageMaxWidth(tempPic, itemFolder, modifiedName, true, true, 800);
                                            //an item not saved yet keeps the image in the session, to be linked when it is saved
                                            if (surfaceItemId == 0)
                                            {
                                                // Entries are joined with ";", and each holds the
                                                // folder, file name and field id separated by "|".
                                                if (utils.verifySession("SurfaceItemImagesNotLinked"))
                                                    Session["SurfaceItemImagesNotLinked"] = Session["SurfaceItemImagesNotLinked"] + ";" + itemFolder.TrimEnd('/') + "|" + modifiedName + "|" + data.surfaceFieldID;
                                                else
                                                    Session["SurfaceItemImagesNotLinked"] = itemFolder.TrimEnd('/') + "|" + modifiedName + "|" + data.surfaceFieldID;

                                            }
                                            else
                                            {
                                                // For a saved item, the field's container div gets
                                                // the new picture as its background, so the form
                                                // shows it after this postback.
                                                HtmlGenericControl bkDiv = (HtmlGenericControl)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "Div");
                                                if (bkDiv != null)
                                                {
                                                    string path = "/upload/surface/" + surfaceItemId.ToString() + "/" + modifiedName;
                                                    bkDiv.Style.Add("background-image", "url(" + path + ")");
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            #endregion

                            #region case 28
                            case pNums.FieldType.Module:
                                string moduleType = string.Empty;
                                string moduleControlId = string.Empty;
                                // The field's controlledValue is used as the module's recId here.
                                // If several modules matched, the last one would win.
                                foreach (oModule m in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", _surfaceField.controlledValue, "", "pal_", false))
                                {
                                    moduleType = m.module;
                                    moduleControlId = m.objectName + _surfaceField.surfaceFieldName;
                                }

                                // A body-map module is not read on the server. A startup script
                                // calls formSaveClick on the client with the item and field ids,
                                // and data is added with only its keys and stored values.
                                if (moduleType == "BodyMap") //special body map
                                {
                                    string surfaceItemId = data.surfaceItemId.ToString();
                                    string surfaceFieldId = data.surfaceFieldID.ToString();
                                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "formSaveClick", "formSaveClick(" + surfaceItemId + "," + surfaceFieldId + ");", true);
                                }
                                else
                                {
                                    // Other modules are found by the module's objectName plus the
                                    // field name. Because the control is typed dynamic,
                                    // SaveControlData is bound at run time, and a control without
                                    // that method throws, which is caught and logged below. The
                                    // control writes into data through the ref parameter.
                                    dynamic d = this.FindControl(moduleControlId);
                                    if (d != null)
                                    {
                                        d.SaveControlData(ref data);
                                    }
                                }
                                break;
                            #endregion
                        }
                        // The same object is added whether it was reused or new, so later changes
                        // made through emailSentData also show in surfaceData.
                        surfaceData.Add(data);
                    }
            }

            // Only respondents trigger the email, and only when the EmailSent box was not already
            // ticked. When the form has no such box, mailSent keeps whatever value it already
            // held.
            if (user.userType == (int)pNums.UserType.RESPONDENT && !mailSent)
            {
                // The names, numbers and date passed here are whatever the matching fields held,
                // and each is empty when its field was missing or inactive.
                mailSent = SendRegistrationEmail(name, surname, email, patientNumber, cellnumber, regDate);
            }
            // The chained assignment sets the box and then the stored value to mailSent.
            // emailSentData is already in surfaceData, so the list sees the change.
            if (emailSentBox != null)
                emailSentData.surfaceFieldValueBool = emailSentBox.Checked = mailSent;

            //link the surfaceItem to a patient
            if (SurfaceApp.linkUser && user.userType == (int)oUser.enumtype.ROAM)
                _surfaceItem.userLink = user.recId;

            // Reaching here means every active field was read without finding a duplicate.
            return true;
        }
        catch (Exception ex)
        {
            // The error is logged with this method's name, its message and the session user.
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"], true);
            // Passing false does not end the response, so execution continues and the method
            // returns false to its caller.
            Response.Redirect("/error", false);
            return false;
        }
    }
    #endregion
}
