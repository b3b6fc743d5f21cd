/*
 * Loads one surface item's stored values into its form and decides what the user may see and
 * change. A first pass walks the surface's active fields, fills each control by field type from
 * the item's data rows and records the parent id of each field that got a value. A second pass
 * binds child-form grids, first copying template or existing child items under this item when
 * configured. The recorded ids become the accordion groups to expand, and the wizard state picks
 * the button panels and tabs. Exceptions are logged, then the response goes to the error page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Telerik.Web.UI;

public partial class controls_surface_surface : ISurfaceBase
{

    /// <summary>
    /// isNew, like IsClone and an unfinished wizard, only widens which fields are enabled; it does
    /// not change which values are loaded. _surfaceItem supplies the surface id, the record id used
    /// to pick data rows, the creator and updater for related fields and the wizard flag. The child
    /// grids, the status button and the wizard branch read SurfaceAppItemId, SurfaceAppItem and
    /// SurfaceApp instead.
    /// </summary>
    private void PopulateSurfaceForm(oSurfaceItem _surfaceItem, bool isNew)
    {
        // Stays false unless the wizard branch near the end finds a SurfaceAppItem to read it
        // from; with no such item, the check there treats the wizard as unfinished.
        bool isWizardCompleted = false;
        try
        {
            // Only active fields of this surface are read, ordered by sequence, so controls are
            // filled in the configured field order. The data rows are every stored value of this
            // one item, and later loops pick a field's row by matching surfaceFieldID. Criteria
            // columns and values are passed as parallel comma-joined strings, so a surface id of
            // 12 gives the pair "surfaceId,isActive" and "12,1".
            DataTable dtSurfaceFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);
            ArrayList alSurfaceFieldData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "recId", "pal_", false);
            // The field table is converted to a typed list once; the same list is walked again for
            // child-form fields, for lookup source fields and for the accordion ids at the end.
            ArrayList alSurfaceFields = utils.ConvertDataTableToListParallel(dtSurfaceFields, typeof(oSurfaceField));

            // With no user in the session an empty oUser is kept, so the access-level comparisons
            // below run against its default values instead of failing on a null reference.
            oUser objUser = new oUser();
            if (utils.verifySession("user"))
                objUser = (oUser)Session["user"];

            // The setup's code string is compared with fixed codes in several places below to
            // switch on behaviour for particular installations.
            oSetup setup = handler.ReturnSetup(false);
            // Only actions of type 1 are loaded, and the ones named Divide and Lookup are kept so
            // calculated fields can be compared by action id. If either name is missing, its
            // placeholder stays a new, empty action, and the comparisons below match against
            // whatever recId that object carries.
            oSurfaceAction objActionDivide = new oSurfaceAction();
            oSurfaceAction objActionLookup = new oSurfaceAction();
            foreach (oSurfaceAction objAction in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType", "1", "", "pal_", false))
            {
                if (objAction.action == "Divide")
                    objActionDivide = objAction;
                else if (objAction.action == "Lookup")
                    objActionLookup = objAction;
            }

            // Collects the parent ids of fields that end up holding a value, each wrapped in
            // pipes, as in "|7||12|" for parents 7 and 12. Searching for "|1|" cannot match inside
            // "|12|", so each Contains check below detects an id exactly and keeps the list free
            // of duplicates.
            string expandSurfaceGroupAccordianIds = "";

            foreach (oSurfaceField objSurfaceField in alSurfaceFields)
            {
                // Child-form fields are skipped here and handled in the second loop after this
                // one, once every other control already holds its value.
                if (objSurfaceField.surfaceFieldTypeId == (int)SQLHelper.SQLDataTypeEnum.SQLChildFormData)
                    continue;

                // Fields of type 2 or 16 own a container named "divf" plus the field name, and its
                // visibility depends on the setup code, the wizard flag and the user's level. In
                // the general case a user type of 3 against an access level of 4 hides the
                // container, while equal values show it.
                if (objSurfaceField.surfaceFieldTypeId == 2 || objSurfaceField.surfaceFieldTypeId == 16)
                {
                    Control ctrlGroupSection = pnlSurfaceForm.FindControl("divf" + objSurfaceField.surfaceFieldName);
                    if (ctrlGroupSection != null)
                    {
                        // Under SHOU-1 these two containers are left as they are here; the tickbox
                        // handling further down shows or hides them from the stored answer.
                        if (setup.code == "SHOU-1" && (objSurfaceField.surfaceFieldName == "PatientInformation_EmployerDetailsInjuryonDuty" || objSurfaceField.surfaceFieldName == "PatientInformation_MedicalAidIfapplicable"))
                        {
                            //skip
                        }
                        else if (setup.code == "GLOB-1" && objSurfaceField.surfaceFieldTypeId == 16 && !_surfaceItem.isWizardCompleted)
                        {
                            ctrlGroupSection.Visible = false;
                        }
                        else
                        {
                            ctrlGroupSection.Visible = (objUser.userType >= objSurfaceField.accessLevel);
                        }
                    }
                }

                // enableField starts false and is switched on by either rule below. A field that
                // is neither read-only nor controlled is always editable; a read-only but
                // uncontrolled field becomes editable only on a new item, a clone or an item whose
                // wizard is unfinished. A controlled field is never enabled by these rules, so a
                // read-only uncontrolled field is locked on a completed saved item but open on a
                // new one.
                bool enableField = false;

                if (!objSurfaceField.isReadOnly && !objSurfaceField.isControlled)
                    enableField = true;

                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                {
                    if (!objSurfaceField.isControlled)
                        enableField = true;
                }

                // Types 1 and 2 carry no value and get no control filling; type 2 only had its
                // container visibility set above.
                if (objSurfaceField.surfaceFieldTypeId != 1 && objSurfaceField.surfaceFieldTypeId != 2)
                {
                    switch ((pNums.FieldType)objSurfaceField.surfaceFieldTypeId)
                    {
                        // Related fields show a value taken from elsewhere as a label pair in the
                        // view panel rather than as an editable control. A read-only related field
                        // only has its "srt" control hidden and leaves the labels untouched.
                        case pNums.FieldType.RelatedOrValueSurfaceField:
                            if (objSurfaceField.isReadOnly)
                            {
                                Control ctrlSurfaceReadFieldLabel = this.FindControl("srt" + objSurfaceField.surfaceFieldName);
                                if (ctrlSurfaceReadFieldLabel != null)
                                    ctrlSurfaceReadFieldLabel.Visible = false;
                            }
                            else
                            {
                                bool isDivControl = false;
                                string fieldLabel = string.Empty;
                                string fieldValue = string.Empty;
                                // The relationalSurface text picks the source: "user" shows who
                                // last saved the item, "date" shows when, and any other text is
                                // compared with surface ids to read another field's stored value.
                                if (objSurfaceField.relationalSurface == "user")
                                {
                                    // The updater is used when updatedBy is above zero, otherwise
                                    // the creator. Each returned row overwrites the value, and
                                    // with no row the label and value stay empty.
                                    foreach (oUserShared objUserShared in xData.GetTypedByCriteriaSpecific("recId", typeof(oUserShared), "recId", (_surfaceItem.updatedBy > 0 ? _surfaceItem.updatedBy : _surfaceItem.createdBy).ToString(), "", "v_", false))
                                    {
                                        fieldLabel = objSurfaceField.surfaceFieldDisplay;
                                        fieldValue = objUserShared.userDisplay;
                                    }
                                }
                                else if (objSurfaceField.relationalSurface == "date")
                                {
                                    // Both dates are compared with a fixed early cutoff below
                                    // which a date counts as unset. The updated date is preferred
                                    // when set, otherwise the created date, formatted with the
                                    // general short date-and-time pattern of the current culture.
                                    if (_surfaceItem.dateCreated > new DateTime(1901, 1, 1) || _surfaceItem.dateUpdated > new DateTime(1901, 1, 1))
                                    {
                                        fieldLabel = objSurfaceField.surfaceFieldDisplay;
                                        fieldValue = string.Format("{0:g}", (_surfaceItem.dateUpdated > new DateTime(1901, 1, 1) ? _surfaceItem.dateUpdated : _surfaceItem.dateCreated));
                                    }
                                }
                                else
                                {
                                    // The related value is read from this item unless
                                    // relationalSurface differs from this item's surface and
                                    // ParentSurfaceItemId is above zero; then the parent item's
                                    // row is read. A field on surface 5 relating to surface 3
                                    // therefore reads the parent item's data when a parent id is
                                    // set.
                                    string parentSurfaceItemId = _surfaceItem.recId.ToString();
                                    if (objSurfaceField.relationalSurface != _surfaceItem.surfaceId.ToString() && ParentSurfaceItemId > 0)
                                        parentSurfaceItemId = ParentSurfaceItemId.ToString();
                                    // relationalFields holds the id of one field on the related
                                    // surface; its display name becomes the label, and its field
                                    // type decides how the stored value is turned into text.
                                    foreach (oSurfaceField objDisplaySurfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,recId", objSurfaceField.relationalSurface.ToString() + "," + objSurfaceField.relationalFields.ToString(), "", "pal_", false))
                                    {
                                        fieldLabel = objDisplaySurfaceField.surfaceFieldDisplay;
                                        // Rows are matched on surface, field and the item chosen
                                        // above; each matching row overwrites fieldValue, so when
                                        // several exist the last one returned is shown.
                                        foreach (oSurfaceFieldData objSurfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", objSurfaceField.relationalSurface.ToString() + "," + objSurfaceField.relationalFields.ToString() + "," + parentSurfaceItemId, "", "pal_", false))
                                        {
                                            switch ((pNums.FieldType)objDisplaySurfaceField.surfaceFieldTypeId)
                                            {
                                                // Text-like types show the character column as
                                                // stored; the number, decimal and date types show
                                                // their own typed columns, with dates in the short
                                                // date pattern of the current culture.
                                                case pNums.FieldType.VariableBox:
                                                case pNums.FieldType.SystemTextarea:
                                                case pNums.FieldType.RelatedPicklistMulti:
                                                case pNums.FieldType.SystemListbox:
                                                    fieldValue = objSurfaceFieldData.surfaceFieldValueChar;
                                                    break;
                                                case pNums.FieldType.VariableNumber:
                                                    fieldValue = objSurfaceFieldData.surfaceFieldValueNum.ToString();
                                                    break;
                                                case pNums.FieldType.VariableDecimalBox:
                                                    fieldValue = objSurfaceFieldData.surfaceFieldValueDecimal.ToString();
                                                    break;
                                                case pNums.FieldType.SystemDate:
                                                    fieldValue = objSurfaceFieldData.surfaceFieldValueDate.ToShortDateString();
                                                    break;
                                                // Single-choice types store a lookup id, and its
                                                // display text is shown, or nothing when no lookup
                                                // row has that id. Only the first lookup row
                                                // returned is used.
                                                case pNums.FieldType.SystemDropdown:
                                                case pNums.FieldType.RelatedTickbox:
                                                    fieldValue = "";
                                                    foreach (oSurfaceLookup objLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", objSurfaceFieldData.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                    {
                                                        fieldValue = objLookup.display;
                                                        break;
                                                    }
                                                    break;
                                                case pNums.FieldType.SystemCheckbox:
                                                    // Checkbox values appear as the literal words Yes or
                                                    // No.
                                                    fieldValue = (objSurfaceFieldData.surfaceFieldValueBool ? "Yes" : "No");
                                                    break;
                                                case pNums.FieldType.VariableCalculated:
                                                    fieldValue = "";
                                                    // A Lookup calculation is recomputed from its source
                                                    // field rather than shown as stored. The source is
                                                    // searched for in this form's own field list and
                                                    // this item's data rows, not in the related item's,
                                                    // so the related surface's field only supplies the
                                                    // formula passed to CalculateLookup.
                                                    if (objDisplaySurfaceField.actionType == 1 && objDisplaySurfaceField.action == objActionLookup.recId)
                                                    {
                                                        decimal valDecimal = 0;
                                                        bool convDecimalOk = false;
                                                        foreach (oSurfaceField objBaseSurfaceField in alSurfaceFields)
                                                        {
                                                            if (objBaseSurfaceField.recId == objDisplaySurfaceField.actionSource)
                                                            {
                                                                foreach (oSurfaceFieldData objBaseSurfaceFieldData in alSurfaceFieldData)
                                                                {
                                                                    if (objBaseSurfaceField.recId == objBaseSurfaceFieldData.surfaceFieldID)
                                                                    {
                                                                        // A number source goes through its text form, a
                                                                        // decimal is taken as it is, and any other type must
                                                                        // parse as a decimal from its character value; text
                                                                        // such as "12.5" converts, while empty or
                                                                        // non-numeric text leaves convDecimalOk false. Only
                                                                        // the first data row of the source field is read.
                                                                        if (objBaseSurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.VariableNumber)
                                                                        {
                                                                            convDecimalOk = decimal.TryParse(objBaseSurfaceFieldData.surfaceFieldValueNum.ToString(), out valDecimal);
                                                                        }
                                                                        else if (objBaseSurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.VariableDecimalBox)
                                                                        {
                                                                            convDecimalOk = true;
                                                                            valDecimal = objBaseSurfaceFieldData.surfaceFieldValueDecimal;
                                                                        }
                                                                        else
                                                                            convDecimalOk = decimal.TryParse(objBaseSurfaceFieldData.surfaceFieldValueChar, out valDecimal);
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // CalculateLookup only runs on a successful
                                                        // conversion; otherwise the value stays the empty
                                                        // text set at the start of this case.
                                                        if (convDecimalOk)
                                                            fieldValue = CalculateLookup(objDisplaySurfaceField, valDecimal);
                                                    }
                                                    else
                                                    {
                                                        // Type-1 actions other than Divide first show the
                                                        // stored decimal, formatted, and may then be
                                                        // replaced by an Age result. Divide results and
                                                        // calculated fields of any other action type show
                                                        // the character value as stored.
                                                        if (objDisplaySurfaceField.actionType == 1 && objDisplaySurfaceField.action != objActionDivide.recId)
                                                        {
                                                            fieldValue = utils.returnFormattedDecimal(Convert.ToString(objSurfaceFieldData.surfaceFieldValueDecimal), false); 
                                                            // Only the first action with the field's action id
                                                            // is examined, because the loop ends after one pass
                                                            // whatever its name.
                                                            foreach (oSurfaceAction objDisplayAction in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", objDisplaySurfaceField.action.ToString(), "", "pal_", false))
                                                            {
                                                                if (objDisplayAction.action == "Age") //get date from field and calculate age
                                                                {
                                                                    DateTime? surfaceFieldValueAgeDate = null;

                                                                    // The date comes from the action's source field on
                                                                    // the display field's surface, for the same item the
                                                                    // calculated row belongs to; only the first row
                                                                    // found is taken.
                                                                    foreach (oSurfaceFieldData objDateSurfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", objDisplaySurfaceField.surfaceId + "," + objSurfaceFieldData.surfaceItemId + "," + objDisplaySurfaceField.actionSource, "", "pal_", false))
                                                                    {
                                                                        surfaceFieldValueAgeDate = objDateSurfaceFieldData.surfaceFieldValueDate;
                                                                        break;
                                                                    }
                                                                    // Without a date row this break leaves the action
                                                                    // loop and the formatted decimal set above remains
                                                                    // the shown value. With one, the years part of
                                                                    // utils.FormatAge between that date and now replaces
                                                                    // it.
                                                                    if (surfaceFieldValueAgeDate == null)
                                                                        break;
                                                                    fieldValue = utils.FormatAge(surfaceFieldValueAgeDate.Value, DateTime.Now).years.ToString();
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        else
                                                            fieldValue = objSurfaceFieldData.surfaceFieldValueChar;
                                                    }
                                                    break;
                                                case pNums.FieldType.RelatedPicklistCheckbox:
                                                    fieldValue = "";
                                                    // The stored value is a list of lookup ids joined by
                                                    // "~|~", and an id may be followed by "~R~" and free
                                                    // text, which is dropped here. For "5~|~9~R~note",
                                                    // ids 5 and 9 are looked up; if their displays are A
                                                    // and B the value becomes "A, B". An id with no
                                                    // lookup row adds nothing.
                                                    string[] lookups = objSurfaceFieldData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                                    for (int i = 0; i < lookups.Length; i++)
                                                    {
                                                        string itemFind = lookups[i];
                                                        string itemFindReal = "";
                                                        if (itemFind.IndexOf("~R~") >= 0)
                                                            itemFindReal = itemFind.Substring(0, itemFind.IndexOf("~R~"));
                                                        else
                                                            itemFindReal = itemFind;
                                                        foreach (oSurfaceLookup objLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", itemFindReal, "", "pal_", false))
                                                        {
                                                            if (fieldValue == string.Empty)
                                                                fieldValue = objLookup.display;
                                                            else
                                                                fieldValue = fieldValue + ", " + objLookup.display;
                                                            break;
                                                        }
                                                    }
                                                    break;

                                                case pNums.FieldType.VariableImage:
                                                    HtmlGenericControl divUploadImageControl = ((HtmlGenericControl)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName + "Div"));
                                                    // The stored upload path is shown, even when it is empty.
                                                    if (divUploadImageControl != null)
                                                    {
                                                        string imageUrl = "/upload/surface/" + objSurfaceFieldData.surfaceFieldValueChar;
                                                        divUploadImageControl.Style.Add("background-image", "url(" + imageUrl + ")");
                                                    }
                                                    // Marks that the value went into a styled div, so
                                                    // the value label further down is not overwritten
                                                    // with the empty text this case leaves in
                                                    // fieldValue.
                                                    isDivControl = true;
                                                    break;

                                                case pNums.FieldType.VariableAttach:
                                                    HtmlGenericControl spnSurfaceAttachments = ((HtmlGenericControl)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName + "LabelfAttachments"));
                                                    int sfiId = 0;
                                                    // The attachment and note lists need a numeric item
                                                    // id; a parentSurfaceItemId that fails to parse or
                                                    // is not above zero leaves the span unbound.
                                                    int.TryParse(parentSurfaceItemId, out sfiId);
                                                    if (spnSurfaceAttachments != null && sfiId > 0)
                                                        BindAttachments(sfiId, spnSurfaceAttachments, objDisplaySurfaceField.surfaceFieldName);
                                                    break;
                                                case pNums.FieldType.VariableNote:
                                                    HtmlGenericControl spnSurfaceNotes = ((HtmlGenericControl)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName + "LabelfNotes"));
                                                    int surfaceItemid = 0;
                                                    int.TryParse(parentSurfaceItemId, out surfaceItemid);
                                                    if (spnSurfaceNotes != null && surfaceItemid > 0)
                                                        BindNotes(surfaceItemid, spnSurfaceNotes);
                                                    break;
                                            }
                                        }
                                    }
                                }
                                // Label and value controls are looked up in the view panel, not
                                // the form panel. The label receives the display text as it is,
                                // which clears it when no source row was found.
                                Label lblSurfaceFieldLabel = (Label)pnlSurfaceView.FindControl("lbl" + objSurfaceField.surfaceFieldName + "Label");
                                if (lblSurfaceFieldLabel != null)
                                    lblSurfaceFieldLabel.Text = fieldLabel;
                                if (!isDivControl)
                                {
                                    // Only the value is HTML-encoded, so stored text containing
                                    // markup characters shows literally instead of being rendered
                                    // as markup.
                                    Label lblSurfaceFieldValue = (Label)pnlSurfaceView.FindControl("lbl" + objSurfaceField.surfaceFieldName + "Value");
                                    if (lblSurfaceFieldValue != null)
                                        lblSurfaceFieldValue.Text = HttpUtility.HtmlEncode(fieldValue);
                                }
                            }
                            break;

                        case pNums.FieldType.VariableBox:
                            TextBox txtSurfaceFormVariableBox = (TextBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (txtSurfaceFormVariableBox != null)
                            {
                                // Each editable case first resets its control, so a field with no
                                // stored row shows empty rather than whatever the control already
                                // held; the first data row for the field then wins.
                                txtSurfaceFormVariableBox.Text = "";
                                foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                {
                                    if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                    {
                                        txtSurfaceFormVariableBox.Text = objSurfaceFieldData.surfaceFieldValueChar;
                                        break;
                                    }
                                }
                                txtSurfaceFormVariableBox.Enabled = enableField;
                                // A non-empty box marks its parent group for expansion; the
                                // pipe-wrapped Contains check keeps the id from being added twice
                                // when several fields share a parent.
                                if (txtSurfaceFormVariableBox.Text != "" && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                            }
                            break;
                        case pNums.FieldType.VariableNumber:
                            TextBox txtSurfaceFormVariableNumber = (TextBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (txtSurfaceFormVariableNumber != null)
                            {
                                // A controlled number is the next value after controlledValue:
                                // "41" gives 42, and text that does not parse gives 1 because
                                // TryParse leaves zero. The box is disabled so the generated value
                                // cannot be typed over.
                                if (objSurfaceField.isControlled)
                                {
                                    int totalExistingItems = 0;
                                    int.TryParse(objSurfaceField.controlledValue, out totalExistingItems);
                                    totalExistingItems = totalExistingItems + 1;
                                    txtSurfaceFormVariableNumber.Enabled = false;
                                    txtSurfaceFormVariableNumber.Text = totalExistingItems.ToString();
                                }
                                else
                                    txtSurfaceFormVariableNumber.Text = "";
                                // The stored value replaces that number except when cloning a
                                // controlled field, so a clone gets a fresh number instead of
                                // copying the source item's.
                                if (!IsClone || !objSurfaceField.isControlled)
                                {
                                    foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                    {
                                        if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                        {
                                            txtSurfaceFormVariableNumber.Text = objSurfaceFieldData.surfaceFieldValueNum.ToString();
                                            break;
                                        }
                                    }
                                }
                                // Setting Enabled from enableField keeps a controlled box
                                // disabled, since enableField is never true for controlled fields.
                                txtSurfaceFormVariableNumber.Enabled = enableField;
                                if (txtSurfaceFormVariableNumber.Text != "" && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                            }
                            break;
                        case pNums.FieldType.VariableDecimalBox:
                            TextBox txtSurfaceFormVariableDecimalBox = (TextBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (txtSurfaceFormVariableDecimalBox != null)
                            {
                                txtSurfaceFormVariableDecimalBox.Text = "";
                                foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                {
                                    if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                    {
                                        // The decimal is shown through
                                        // utils.returnFormattedDecimal applied to its text form
                                        // rather than as the raw decimal.
                                        txtSurfaceFormVariableDecimalBox.Text = utils.returnFormattedDecimal(Convert.ToString(objSurfaceFieldData.surfaceFieldValueDecimal), false);
                                        break;
                                    }
                                }
                                txtSurfaceFormVariableDecimalBox.Enabled = enableField;
                                if (txtSurfaceFormVariableDecimalBox.Text != "" && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                            }
                            break;
                        case pNums.FieldType.SystemDropdown:
                            DropDownList ddlSurfaceFormPicklist = (DropDownList)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            TextBox txtReasonSurfaceFormPicklist = (TextBox)pnlSurfaceForm.FindControl("reason" + objSurfaceField.surfaceFieldName);
                            RequiredFieldValidator reqFldSurfaceFormPicklist = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + objSurfaceField.surfaceFieldName);
                            if (ddlSurfaceFormPicklist != null)
                            {
                                // SelectedIndex -1 clears any earlier selection before the list is
                                // rebound and reselected.
                                ddlSurfaceFormPicklist.SelectedIndex = -1;
                                // A relationalObject other than empty or "0" names a type in the
                                // assembly that holds oModule. The list is filled with every row
                                // of that type, and the module row with the same objectName
                                // supplies the value and text column names; when several module
                                // rows match, the last one's columns apply.
                                if (objSurfaceField.relationalObject.Length > 0 && objSurfaceField.relationalObject != "0")
                                {
                                    Type objObjectType = typeof(oModule).Assembly.GetType(objSurfaceField.relationalObject);
                                    foreach (DataRow drObject in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", objSurfaceField.relationalObject, "", "pal_", false).Rows)
                                    {
                                        DataTable dtObject = xData.GetTypedByCriteriaSpecificTable("recId", objObjectType, "", "", "", "pal_", false);
                                        ddlSurfaceFormPicklist.DataSource = dtObject;
                                        ddlSurfaceFormPicklist.DataValueField = drObject["valueField"].ToString();
                                        ddlSurfaceFormPicklist.DataTextField = drObject["displayField"].ToString();
                                    }
                                    // After binding, a leading item with value "0" is inserted:
                                    // "No available items" when the list is empty, which also
                                    // clears enableField so the dropdown is disabled below, or
                                    // "Select" otherwise. Lists without a relationalObject keep
                                    // the items they already hold.
                                    ddlSurfaceFormPicklist.DataBind();
                                    if (ddlSurfaceFormPicklist.Items.Count == 0)
                                    {
                                        enableField = false;
                                        ddlSurfaceFormPicklist.Items.Insert(0, new ListItem("No available items", "0"));
                                    }
                                    else
                                        ddlSurfaceFormPicklist.Items.Insert(0, new ListItem("Select", "0"));
                                }
                                // Only the first data row for this field is used, because every
                                // path inside the match ends with a break.
                                if (alSurfaceFieldData != null && alSurfaceFieldData.Count > 0)
                                {
                                    foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                    {
                                        if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                        {
                                            // Object-backed lists store the chosen value in the
                                            // character column; a value not among the bound items
                                            // leaves the placeholder selected and skips the reason
                                            // handling.
                                            if (objSurfaceField.relationalObject.Length > 0 && objSurfaceField.relationalObject != "0")
                                            {
                                                if (ddlSurfaceFormPicklist.Items.FindByValue(objSurfaceFieldData.surfaceFieldValueChar.ToString()) == null)
                                                    break;
                                                ddlSurfaceFormPicklist.SelectedValue = objSurfaceFieldData.surfaceFieldValueChar.ToString();
                                                break;
                                            }
                                            // Lookup-backed lists store the lookup id; it is
                                            // selected only when present among the items, and the
                                            // character column then holds the reason text.
                                            if (ddlSurfaceFormPicklist.Items.FindByValue(objSurfaceFieldData.surfaceFieldLookupID.ToString()) != null)
                                            {
                                                ddlSurfaceFormPicklist.SelectedValue = objSurfaceFieldData.surfaceFieldLookupID.ToString();
                                            }
                                            if (txtReasonSurfaceFormPicklist == null)
                                                break;
                                            txtReasonSurfaceFormPicklist.Text = objSurfaceFieldData.surfaceFieldValueChar;
                                            foreach (oSurfaceLookup objLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", objSurfaceFieldData.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                            {
                                                // The reason box is shown when any lookup in the
                                                // selected lookup's category asks for a reason, and
                                                // enabled only when the selected lookup itself does,
                                                // in which case the validator is pointed at the box.
                                                // A lookup that needs no reason disables the box and
                                                // clears the loaded text. With no reason-bearing
                                                // lookup in the category the box is hidden.
                                                ArrayList listCategory = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", objLookup.categoryId + ",1", "", "pal_", false);
                                                if (listCategory != null && listCategory.Count > 0)
                                                {
                                                    txtReasonSurfaceFormPicklist.Visible = true;
                                                    if (objLookup.wantsReason)
                                                    {
                                                        txtReasonSurfaceFormPicklist.Enabled = true;
                                                        if (reqFldSurfaceFormPicklist != null)
                                                            reqFldSurfaceFormPicklist.ControlToValidate = txtReasonSurfaceFormPicklist.ID;
                                                    }
                                                    else
                                                    {
                                                        txtReasonSurfaceFormPicklist.Enabled = false;
                                                        txtReasonSurfaceFormPicklist.Text = "";
                                                    }
                                                }
                                                else
                                                    txtReasonSurfaceFormPicklist.Visible = false;
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // With no data rows for the item at all, the reason box starts
                                    // disabled and is shown only when the field's lookup category
                                    // contains a lookup that wants a reason.
                                    if (txtReasonSurfaceFormPicklist != null)
                                    {
                                        txtReasonSurfaceFormPicklist.Enabled = false;
                                        ArrayList listCategory = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", objSurfaceField.lookupCategory + ",1", "", "pal_", false);
                                        if (listCategory != null && listCategory.Count > 0)
                                            txtReasonSurfaceFormPicklist.Visible = true;
                                        else
                                            txtReasonSurfaceFormPicklist.Visible = false;
                                    }
                                }
                                // enableField is applied after the empty-list check may have
                                // cleared it, and a disabled dropdown also disables its reason box
                                // so the pair cannot be edited apart.
                                ddlSurfaceFormPicklist.Enabled = enableField;
                                if (txtReasonSurfaceFormPicklist != null && !ddlSurfaceFormPicklist.Enabled)
                                    txtReasonSurfaceFormPicklist.Enabled = false;

                                // This one field name triggers SetPatientType after its stored
                                // value is selected.
                                if (objSurfaceField.surfaceFieldName == "PatientType_PatientType_PatientType")
                                   SetPatientType("PatientType_PatientType_PatientType");

                                // Only a real selection marks the parent group; the "0"
                                // placeholder does not.
                                if (ddlSurfaceFormPicklist.SelectedItem != null && ddlSurfaceFormPicklist.SelectedIndex != -1 && ddlSurfaceFormPicklist.SelectedValue != "0" && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";

                                // For auto-postback dropdowns
                                // SetToggleViewActionVisibilityPicklist runs after the stored
                                // value is selected, so it receives the control with the loaded
                                // choice.
                                if (ddlSurfaceFormPicklist.AutoPostBack)
                                    SetToggleViewActionVisibilityPicklist(ddlSurfaceFormPicklist);
                            }

                            break;
                        case pNums.FieldType.SystemListbox:
                            ListBox lstSurfaceFormPicklist = (ListBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (lstSurfaceFormPicklist != null)
                            {
                                // List boxes bind the same way as dropdowns but get no placeholder
                                // item and no empty-list check.
                                if (objSurfaceField.relationalObject.Length > 0 && objSurfaceField.relationalObject != "0")
                                {
                                    Type objObjectType = typeof(oModule).Assembly.GetType(objSurfaceField.relationalObject);
                                    foreach (DataRow drObject in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", objSurfaceField.relationalObject, "", "pal_", false).Rows)
                                    {
                                        DataTable dtObject = xData.GetTypedByCriteriaSpecificTable("recId", objObjectType, "", "", "", "pal_", false);
                                        lstSurfaceFormPicklist.DataSource = dtObject;
                                        lstSurfaceFormPicklist.DataValueField = drObject["valueField"].ToString();
                                        lstSurfaceFormPicklist.DataTextField = drObject["displayField"].ToString();
                                    }
                                    lstSurfaceFormPicklist.DataBind();
                                }
                                lstSurfaceFormPicklist.ClearSelection();
                                if (alSurfaceFieldData != null && alSurfaceFieldData.Count > 0)
                                {
                                    foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                    {
                                        if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                        {
                                            // List box selections are stored as values joined by
                                            // commas, not by "~|~": "3,7" selects the items with
                                            // values 3 and 7, and a value with no item is ignored.
                                            // Every data row for the field is applied, since the
                                            // outer loop does not stop at the first match.
                                            string[] lookups = objSurfaceFieldData.surfaceFieldValueChar.ToString().Split(',');
                                            for (int i = 0; i < lookups.Length; i++)
                                            {
                                                string itemfind = lookups[i];
                                                foreach (ListItem listItem in lstSurfaceFormPicklist.Items)
                                                {
                                                    if (listItem.Value == itemfind)
                                                    {
                                                        listItem.Selected = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                lstSurfaceFormPicklist.Enabled = enableField;
                                if (lstSurfaceFormPicklist.GetSelectedIndices().Count() > 0 && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                            }

                            break;
                        case pNums.FieldType.SystemDate:
                            TextBox txtSurfaceFormSystemDateBox = (TextBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (txtSurfaceFormSystemDateBox != null)
                            {
                                // Dates show as day/month/year, or as the full month name and year
                                // when surfaceDateTypeId is 2; the same pattern formats the
                                // default, the stored value and the comparisons below.
                                string dateDisplayFormat = "dd/MM/yyyy";
                                if (objSurfaceField.surfaceDateTypeId == 2)
                                    dateDisplayFormat = "MMMM yyyy";
                                // The starting text is today's date when defaultToCurrent is set,
                                // else defaultValue, else empty; a stored row then overrides it.
                                if (objSurfaceField.defaultToCurrent)
                                    txtSurfaceFormSystemDateBox.Text = DateTime.Now.ToString(dateDisplayFormat);
                                else if (objSurfaceField.defaultValue != "")
                                    txtSurfaceFormSystemDateBox.Text = objSurfaceField.defaultValue;
                                else
                                    txtSurfaceFormSystemDateBox.Text = "";
                                // On a clone, a field that defaults to today keeps today's date
                                // instead of the source item's stored date.
                                if (!IsClone || !objSurfaceField.defaultToCurrent)
                                {
                                    foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                    {
                                        if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                        {
                                            txtSurfaceFormSystemDateBox.Text = objSurfaceFieldData.surfaceFieldValueDate.ToString(dateDisplayFormat);
                                            // The group is marked for expansion only when the
                                            // stored date is non-empty, differs from both today's
                                            // date and the item's creation date in this pattern,
                                            // and is not the sentinel early date.
                                            if (txtSurfaceFormSystemDateBox.Text != "")
                                                if (txtSurfaceFormSystemDateBox.Text != DateTime.Now.ToString(dateDisplayFormat))
                                                    if (txtSurfaceFormSystemDateBox.Text != _surfaceItem.dateCreated.ToString(dateDisplayFormat) && objSurfaceFieldData.surfaceFieldValueDate != DateTime.Parse("1900/01/01"))
                                                        if (!expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                                            // The sentinel date stands for no value and is shown
                                            // as an empty box.
                                            if (objSurfaceFieldData.surfaceFieldValueDate == DateTime.Parse("1900/01/01"))
                                                txtSurfaceFormSystemDateBox.Text = "";
                                            break;
                                        }
                                    }
                                }
                                txtSurfaceFormSystemDateBox.Enabled = enableField;
                            }
                            break;
                        case pNums.FieldType.SystemCheckbox:
                            CheckBox chkSurfaceFormSystemCheckbox = (CheckBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (chkSurfaceFormSystemCheckbox != null)
                            {
                                // The box is unchecked unless a stored row says otherwise; a
                                // checked box marks its parent group for expansion.
                                chkSurfaceFormSystemCheckbox.Checked = false;
                                foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                {
                                    if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                    {
                                        chkSurfaceFormSystemCheckbox.Checked = objSurfaceFieldData.surfaceFieldValueBool;
                                        break;
                                    }
                                }
                                chkSurfaceFormSystemCheckbox.Enabled = enableField;
                                if (chkSurfaceFormSystemCheckbox.Checked && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                            }
                            break;
                        case pNums.FieldType.RelatedTickbox:
                            RadioButtonList rblSurfaceFormTickBox = (RadioButtonList)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            TextBox txtReasonSurfaceFormTickBox = (TextBox)pnlSurfaceForm.FindControl("reason" + objSurfaceField.surfaceFieldName);
                            RequiredFieldValidator reqFldSurfaceFormTickBox = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + objSurfaceField.surfaceFieldName);
                            if (rblSurfaceFormTickBox != null)
                            {
                                // The tickbox starts with no selection. Its reason box is cleared
                                // and disabled, and shown only when the field's lookup category
                                // holds a lookup that wants a reason.
                                rblSurfaceFormTickBox.SelectedIndex = -1;
                                if (txtReasonSurfaceFormTickBox != null)
                                {
                                    txtReasonSurfaceFormTickBox.Text = "";
                                    txtReasonSurfaceFormTickBox.Enabled = false;
                                    ArrayList listCategory = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", objSurfaceField.lookupCategory + ",1", "", "pal_", false);
                                    if (listCategory != null && listCategory.Count > 0)
                                        txtReasonSurfaceFormTickBox.Visible = true;
                                    else
                                        txtReasonSurfaceFormTickBox.Visible = false;
                                }
                                if (alSurfaceFieldData != null && alSurfaceFieldData.Count > 0)
                                {
                                    foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                    {
                                        if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                        {
                                            // A stored lookup id of zero means no answer, so
                                            // nothing is selected and the reason and group logic
                                            // below is skipped.
                                            if (objSurfaceFieldData.surfaceFieldLookupID.ToString() != "0")
                                            {
                                                if (rblSurfaceFormTickBox.Items.FindByValue(objSurfaceFieldData.surfaceFieldLookupID.ToString()) != null)
                                                {
                                                    rblSurfaceFormTickBox.SelectedValue = objSurfaceFieldData.surfaceFieldLookupID.ToString();
                                                }
                                                // For this one question the answer decides which of
                                                // the two groups left alone under SHOU-1 is shown:
                                                // "Yes" shows the employer-details group and hides
                                                // the medical-aid group, and any other selection
                                                // does the reverse.
                                                if (rblSurfaceFormTickBox.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                                {
                                                    Control ctrlEmployerDetailsGroup = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                                    if (ctrlEmployerDetailsGroup != null)
                                                        ctrlEmployerDetailsGroup.Visible = (rblSurfaceFormTickBox.SelectedItem != null && rblSurfaceFormTickBox.SelectedItem.Text == "Yes");
                                                    Control ctrlMedicalAidGroup = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                                    if (ctrlMedicalAidGroup != null)
                                                        ctrlMedicalAidGroup.Visible = !(rblSurfaceFormTickBox.SelectedItem != null && rblSurfaceFormTickBox.SelectedItem.Text == "Yes");
                                                    // Both update panels are refreshed so a partial
                                                    // postback redraws the groups whose visibility just
                                                    // changed.
                                                    UpdatePanel upSurfaceEmployerDetailsGroup = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                                    if (upSurfaceEmployerDetailsGroup != null)
                                                        upSurfaceEmployerDetailsGroup.Update();
                                                    UpdatePanel upSurfaceMedicalAidGroup = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                                    if (upSurfaceMedicalAidGroup != null)
                                                        upSurfaceMedicalAidGroup.Update();
                                                }
                                                // Reason handling matches the dropdown's with one
                                                // addition: the validator is aimed at the reason box
                                                // and enabled only when the field is required, and
                                                // disabled otherwise.
                                                if (txtReasonSurfaceFormTickBox != null)
                                                {
                                                    txtReasonSurfaceFormTickBox.Text = objSurfaceFieldData.surfaceFieldValueChar;
                                                    foreach (oSurfaceLookup objLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", objSurfaceFieldData.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                    {
                                                        ArrayList listCategory = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", objLookup.categoryId + ",1", "", "pal_", false);
                                                        if (listCategory != null && listCategory.Count > 0)
                                                        {
                                                            txtReasonSurfaceFormTickBox.Visible = true;
                                                            if (objLookup.wantsReason)
                                                            {
                                                                txtReasonSurfaceFormTickBox.Enabled = true;
                                                                if (reqFldSurfaceFormTickBox != null)
                                                                {
                                                                    if (objSurfaceField.required)
                                                                    {
                                                                        reqFldSurfaceFormTickBox.ControlToValidate = txtReasonSurfaceFormTickBox.ID;
                                                                        reqFldSurfaceFormTickBox.Enabled = true;
                                                                    }
                                                                    else
                                                                        reqFldSurfaceFormTickBox.Enabled = false;
                                                                }
                                                            }
                                                            else
                                                                txtReasonSurfaceFormTickBox.Enabled = false;
                                                        }
                                                        else
                                                            txtReasonSurfaceFormTickBox.Visible = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With no data rows for the item, this question counts as
                                    // unanswered: the employer-details group is hidden and the
                                    // medical-aid group shown.
                                    if (rblSurfaceFormTickBox.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                    {
                                        Control ctrlEmployerDetailsGroup = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                        if (ctrlEmployerDetailsGroup != null)
                                            ctrlEmployerDetailsGroup.Visible = false;
                                        Control ctrlMedicalAidGroup = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                        if (ctrlMedicalAidGroup != null)
                                            ctrlMedicalAidGroup.Visible = true;
                                        UpdatePanel upSurfaceEmployerDetailsGroup = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                        if (upSurfaceEmployerDetailsGroup != null)
                                            upSurfaceEmployerDetailsGroup.Update();
                                        UpdatePanel upSurfaceMedicalAidGroup = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                        if (upSurfaceMedicalAidGroup != null)
                                            upSurfaceMedicalAidGroup.Update();
                                    }
                                }
                                // The toggle call runs before enableField is applied, and a
                                // disabled tickbox also disables its reason box.
                                if (rblSurfaceFormTickBox.AutoPostBack)
                                    SetToggleViewActionVisibilityRadioButtonList(rblSurfaceFormTickBox);
                                rblSurfaceFormTickBox.Enabled = enableField;
                                if (txtReasonSurfaceFormTickBox != null && !rblSurfaceFormTickBox.Enabled)
                                    txtReasonSurfaceFormTickBox.Enabled = false;
                                // Any selected answer marks the parent group for expansion.
                                if (rblSurfaceFormTickBox.SelectedItem != null && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                            }
                            break;
                        case pNums.FieldType.SystemTextarea:
                            HtmlTextArea txtSurfaceFormTextarea = (HtmlTextArea)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (txtSurfaceFormTextarea != null)
                            {
                                txtSurfaceFormTextarea.Value = "";
                                foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                {
                                    if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                    {
                                        txtSurfaceFormTextarea.Value = objSurfaceFieldData.surfaceFieldValueChar;
                                        break;
                                    }
                                }
                                // HtmlTextArea has no Enabled property, so editability is set
                                // through Disabled, the inverse of enableField.
                                txtSurfaceFormTextarea.Disabled = !enableField;
                                if (txtSurfaceFormTextarea.Value != "" && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                            }
                            break;
                        case pNums.FieldType.VariableCalculated:
                            TextBox txtSurfaceFormVariableCalculated = (TextBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (txtSurfaceFormVariableCalculated != null)
                            {
                                txtSurfaceFormVariableCalculated.Text = "";
                                // A Lookup calculation ignores any stored value and is recomputed
                                // from its source field in this item, exactly as in the
                                // related-field case; an unconvertible source leaves the box
                                // empty.
                                if (objSurfaceField.actionType == 1 && objSurfaceField.action == objActionLookup.recId)
                                {
                                    decimal valDecimal = 0;
                                    bool convDecimalOk = false;
                                    foreach (oSurfaceField objBaseSurfaceField in alSurfaceFields)
                                    {
                                        if (objBaseSurfaceField.recId == objSurfaceField.actionSource)
                                        {
                                            foreach (oSurfaceFieldData objBaseSurfaceFieldData in alSurfaceFieldData)
                                            {
                                                if (objBaseSurfaceField.recId == objBaseSurfaceFieldData.surfaceFieldID)
                                                {
                                                    if (objBaseSurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.VariableNumber)
                                                    {
                                                        convDecimalOk = decimal.TryParse(objBaseSurfaceFieldData.surfaceFieldValueNum.ToString(), out valDecimal);
                                                    }
                                                    else if (objBaseSurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.VariableDecimalBox)
                                                    {
                                                        convDecimalOk = true;
                                                        valDecimal = objBaseSurfaceFieldData.surfaceFieldValueDecimal;
                                                    }
                                                    else
                                                        convDecimalOk = decimal.TryParse(objBaseSurfaceFieldData.surfaceFieldValueChar, out valDecimal);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (convDecimalOk)
                                        txtSurfaceFormVariableCalculated.Text = CalculateLookup(objSurfaceField, valDecimal);
                                }
                                else
                                {
                                    foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                    {
                                        if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                        {
                                            // Divide results are kept in the character column and
                                            // shown as stored.
                                            if (objSurfaceField.actionType == 1 && objSurfaceField.action == objActionDivide.recId)
                                                txtSurfaceFormVariableCalculated.Text = objSurfaceFieldData.surfaceFieldValueChar;
                                            else
                                            {
                                                // Other calculated values show the formatted decimal
                                                // when it is nonzero, and a non-empty character
                                                // value then overrides it: 12.5 with empty text
                                                // shows 12.5 formatted, while any stored text wins
                                                // over the number.
                                                if (objSurfaceFieldData.surfaceFieldValueDecimal != 0)
                                                    txtSurfaceFormVariableCalculated.Text = utils.returnFormattedDecimal(Convert.ToString(objSurfaceFieldData.surfaceFieldValueDecimal), false);
                                                if (objSurfaceFieldData.surfaceFieldValueChar != string.Empty)
                                                    txtSurfaceFormVariableCalculated.Text = objSurfaceFieldData.surfaceFieldValueChar;
                                            }
                                            break;
                                        }
                                    }
                                }
                                // Action type 5 fills an empty box with the next item code from
                                // sp_GetNextSurfaceItemCodeByUserId for the session user, or user
                                // id 0 without a session. The first column of the first row is
                                // used, and "-1" or no row leaves the box empty. Any text already
                                // in the box prevents the call.
                                if (objSurfaceField.actionType == 5 && txtSurfaceFormVariableCalculated.Text == "")
                                {
                                    int userId = 0;
                                    if (utils.verifySession("user"))
                                        userId = ((oUser)Session["user"]).recId;
                                    List<oDynamicParam> paramList = new List<oDynamicParam>{
                                        new oDynamicParam{ paramDisplayName = "userId", paramObject = userId }
                                    };
                                    DataTable dtGetNextSurfaceItemCodeByUserId = xData.GetTypedTableByProc("recId", typeof(oSurfaceItemCode), "sp_GetNextSurfaceItemCodeByUserId", paramList, "pal_", false);
                                    if (dtGetNextSurfaceItemCodeByUserId.Rows.Count > 0)
                                    {
                                        txtSurfaceFormVariableCalculated.Text = dtGetNextSurfaceItemCodeByUserId.Rows[0].Field<string>(0);
                                        if (txtSurfaceFormVariableCalculated.Text == "-1")
                                            txtSurfaceFormVariableCalculated.Text = "";
                                    }
                                    else
                                        txtSurfaceFormVariableCalculated.Text = "";
                                }
                                // Lookup and Divide results are always read-only; other calculated
                                // fields follow enableField.
                                if (objSurfaceField.actionType == 1 && (objSurfaceField.action == objActionLookup.recId || objSurfaceField.action == objActionDivide.recId))
                                    txtSurfaceFormVariableCalculated.Enabled = false;
                                else
                                    txtSurfaceFormVariableCalculated.Enabled = enableField;
                                if (txtSurfaceFormVariableCalculated.Text != "" && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                            }
                            break;

                        case pNums.FieldType.RelatedPicklistMulti:
                            bool populateComboMultiple = false;
                            int levelCountMultipleCombo = 0;
                            // Multi-level boxes are named by the field name plus the level,
                            // starting at 1. The loop clears each box in turn and stops at the
                            // first level with no box, or after 50 levels.
                            do
                            {
                                populateComboMultiple = false;
                                levelCountMultipleCombo = levelCountMultipleCombo + 1;

                                // Under STUD-1, level 2 is a dropdown named with the suffix "dd",
                                // bound to the display column of SuburbTable behind a "Select"
                                // placeholder. This branch never sets populateComboMultiple, so
                                // for that setup the loop ends after level 2.
                                if (levelCountMultipleCombo == 2 && handler.ReturnSetup(false).code == "STUD-1")
                                {
                                    DropDownList ddlSuburb = (DropDownList)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName + levelCountMultipleCombo + "dd");
                                    if (ddlSuburb != null)
                                    {
                                        ddlSuburb.DataSource = SuburbTable;
                                        ddlSuburb.DataValueField = "display";
                                        ddlSuburb.DataTextField = "display";
                                        ddlSuburb.DataBind();
                                        ddlSuburb.Items.Insert(0, new ListItem("Select", "0"));
                                        ddlSuburb.SelectedIndex = 0;
                                    }
                                }
                                else
                                {
                                    // Each level's text box is cleared, and finding it lets the
                                    // loop go on to the next level.
                                    TextBox txtSurfaceFormPicklistMulti = (TextBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName + levelCountMultipleCombo);
                                    if (txtSurfaceFormPicklistMulti != null)
                                    {
                                        txtSurfaceFormPicklistMulti.Text = "";
                                        populateComboMultiple = true;
                                        if (txtSurfaceFormPicklistMulti.Text == "" && levelCountMultipleCombo == 4 && handler.ReturnSetup(false).code == "STUD-1")
                                        {
                                            txtSurfaceFormPicklistMulti.Text = "Western Cape";
                                            txtSurfaceFormPicklistMulti.Enabled = false;
                                        }
                                    }
                                }
                            } while (populateComboMultiple && levelCountMultipleCombo < 50);

                            foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                            {
                                if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                {
                                    // levelCount follows the entry position, so the first entry
                                    // feeds level 1, the second level 2 and so on; short entries
                                    // are skipped but still use up their level.
                                    int levelCount = 0;
                                    // Each level entry reads as one character, the level digit,
                                    // one more character, then the value. The value starts at
                                    // index 3. An entry shorter than 3 characters, such as the
                                    // empty one left by a missing box, fills no level.
                                    string[] lookups = objSurfaceFieldData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                    for (int i = 0; i < lookups.Length; i++)
                                    {
                                        string lookup = lookups[i];
                                        levelCount = levelCount + 1;
                                        if (lookup.Length < 3)
                                            continue;
                                        // Under STUD-1, the level-2 entry rebinds the suburb
                                        // dropdown and selects the text after the first three
                                        // characters when it is one of the bound values; otherwise
                                        // "Select" stays chosen.
                                        if (levelCount == 2 && handler.ReturnSetup(false).code == "STUD-1")
                                        {
                                            DropDownList ddlSuburb = (DropDownList)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName + levelCount + "dd");
                                            if (ddlSuburb != null)
                                            {
                                                ddlSuburb.DataSource = SuburbTable;
                                                ddlSuburb.DataValueField = "display";
                                                ddlSuburb.DataTextField = "display";
                                                ddlSuburb.DataBind();
                                                ddlSuburb.Items.Insert(0, new ListItem("Select", "0"));
                                                ddlSuburb.SelectedIndex = 0;
                                                if (ddlSuburb.Items.FindByValue(lookup.Substring(3)) != null)
                                                {
                                                    ddlSuburb.SelectedValue = lookup.Substring(3);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            TextBox txtSurfaceFormPicklistMulti = (TextBox)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName + levelCount);
                                            // A box is filled only when the entry's second
                                            // character equals its level, so only single-digit
                                            // levels can match. For "[1]North~|~[2]South" the
                                            // first box shows North and the second South. Only
                                            // boxes that receive an entry get enableField.
                                            if (txtSurfaceFormPicklistMulti != null && lookup.Substring(1, 1) == levelCount.ToString())
                                            {
                                                txtSurfaceFormPicklistMulti.Enabled = enableField;
                                                txtSurfaceFormPicklistMulti.Text = lookup.Substring(3);
                                                // Under STUD-1 an empty level-4 value is replaced by
                                                // the fixed text "Western Cape" and the box is
                                                // locked.
                                                if (txtSurfaceFormPicklistMulti.Text == "" && levelCount == 4 && handler.ReturnSetup(false).code == "STUD-1")
                                                {
                                                    txtSurfaceFormPicklistMulti.Text = "Western Cape";
                                                    txtSurfaceFormPicklistMulti.Enabled = false;
                                                }
                                                if (txtSurfaceFormPicklistMulti.Text != "" && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case pNums.FieldType.RelatedPicklistCheckbox:
                            // alternateView picks between a CheckBoxList and a panel of separate
                            // checkboxes; both read the same "~|~" list of lookup ids, each
                            // optionally followed by "~R~" and extra text.
                            if (objSurfaceField.alternateView)
                            {
                                CheckBoxList chkSurfaceFormPicklistCheckbox = (CheckBoxList)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                                if (chkSurfaceFormPicklistCheckbox != null)
                                {
                                    chkSurfaceFormPicklistCheckbox.SelectedIndex = -1;
                                    if (alSurfaceFieldData != null && alSurfaceFieldData.Count > 0)
                                    {
                                        foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                        {
                                            if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID && objSurfaceFieldData.surfaceFieldValueChar.ToString() != "")
                                            {
                                                string[] lookups = objSurfaceFieldData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);            
                                                for (int i = 0; i < lookups.Length; i++)
                                                {
                                                    string itemFind = lookups[i];
                                                    string itemFindReal = "";
                                                    if (itemFind.IndexOf("~R~") >= 0)
                                                    {
                                                        itemFindReal = itemFind.Substring(0, itemFind.IndexOf("~R~"));
                                                    }
                                                    else
                                                        itemFindReal = itemFind;
                                                    // In the list view only the part before "~R~" is
                                                    // used to select an item; the extra text has nowhere
                                                    // to go and is dropped.
                                                    if (chkSurfaceFormPicklistCheckbox.Items.FindByValue(itemFindReal) != null)
                                                    {
                                                        chkSurfaceFormPicklistCheckbox.Items.FindByValue(itemFindReal).Selected = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    chkSurfaceFormPicklistCheckbox.Enabled = enableField;
                                    if (Extensions.GetSelectedItems(chkSurfaceFormPicklistCheckbox.Items).Count() > 0 && !expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                        expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                                }
                            }
                            else
                            {
                                Panel pnlSurfaceFormPicklistCheckbox = (Panel)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                                if (pnlSurfaceFormPicklistCheckbox != null)
                                {
                                    // Before loading, each child of the panel whose first control
                                    // is a CheckBox is unticked, and its companion box, named
                                    // after the checkbox id plus "Text", is emptied and disabled.
                                    foreach (Control ctrl in pnlSurfaceFormPicklistCheckbox.Controls)
                                    {
                                        if (ctrl != null)
                                        {
                                            if (ctrl.Controls.Count > 0)
                                            {
                                                Control ctrlFound = ctrl.Controls[0];
                                                if (ctrlFound.GetType() == typeof(CheckBox))
                                                {
                                                    CheckBox chkControl = (CheckBox)ctrlFound;
                                                    chkControl.Checked = false;
                                                    TextBox txtControl = (TextBox)ctrl.FindControl(chkControl.ID + "Text");
                                                    if (txtControl != null)
                                                    {
                                                        txtControl.Text = "";
                                                        txtControl.Enabled = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (alSurfaceFieldData != null && alSurfaceFieldData.Count > 0)
                                    {
                                        foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                        {
                                            if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID && objSurfaceFieldData.surfaceFieldValueChar.ToString() != "")
                                            {
                                                string[] lookups = objSurfaceFieldData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                                for (int i = 0; i < lookups.Length; i++)
                                                {
                                                    string itemFind = lookups[i];
                                                    string itemFindReal = "";
                                                    string textExtra = "";
                                                    // Entries split into the lookup id and the text
                                                    // after "~R~". For "4~|~8~R~other", the checkbox
                                                    // named by the field name plus "_4" is ticked, and
                                                    // the one ending "_8" is ticked with "other" placed
                                                    // in its "Text" companion, which is enabled.
                                                    if (itemFind.IndexOf("~R~") >= 0)
                                                    {
                                                        itemFindReal = itemFind.Substring(0, itemFind.IndexOf("~R~"));
                                                        textExtra = itemFind.Substring(itemFind.IndexOf("~R~") + "~R~".Length);
                                                    }
                                                    else
                                                        itemFindReal = itemFind;

                                                    // Every child of the panel is searched for the
                                                    // checkbox, so ids that match no checkbox are
                                                    // ignored; each tick marks the parent group for
                                                    // expansion.
                                                    foreach (Control ctrl in pnlSurfaceFormPicklistCheckbox.Controls)
                                                    {
                                                        CheckBox chkControl = (CheckBox)ctrl.FindControl(objSurfaceField.surfaceFieldName + "_" + itemFindReal);
                                                        if (chkControl != null)
                                                        {
                                                            chkControl.Checked = true;
                                                            TextBox txtControl = (TextBox)chkControl.Parent.FindControl(chkControl.ID + "Text");
                                                            if (txtControl != null)
                                                            {
                                                                txtControl.Text = textExtra;
                                                                txtControl.Enabled = true;
                                                            }
                                                            if (!expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                                                expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Only direct children of the panel that are themselves
                                    // CheckBox controls with AutoPostBack get the toggle call.
                                    foreach (Control ctrl in pnlSurfaceFormPicklistCheckbox.Controls)
                                    {
                                        if (ctrl.GetType() == typeof(CheckBox))
                                        {
                                            CheckBox chkControl = (CheckBox)ctrl;
                                            if (chkControl.AutoPostBack)
                                                SetToggleViewActionVisibilityCheckboxList(chkControl);
                                        }
                                    }

                                    // The whole panel takes enableField last, after the companion
                                    // text boxes were enabled for ticked items.
                                    pnlSurfaceFormPicklistCheckbox.Enabled = enableField;
                                }
                            }
                            break;
                        case pNums.FieldType.RelatedMultiselectBoundCheckbox:
                            // The bound checkbox field loads the field whose id is in
                            // relationalFields and passes both to SetSurfaceControlState only when
                            // that field is a child checkbox field.
                            foreach (oSurfaceField objFieldSurfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", objSurfaceField.relationalFields.ToString(), "", "pal_", false))
                            {
                                if (objFieldSurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.ItemRelatedMultiselectChildCheckbox)
                                    SetSurfaceControlState(_surfaceItem, alSurfaceFieldData, objSurfaceField, objFieldSurfaceField);
                            }
                            break;
                        case pNums.FieldType.ItemRelatedMultiselectChildCheckbox:
                            // A child checkbox field is passed on alone, with null in place of a
                            // related field.
                            SetSurfaceControlState(_surfaceItem, alSurfaceFieldData, objSurfaceField, null);
                            break;
                        case pNums.FieldType.SystemLabelButton:
                            Button btnLabel = (Button)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName);
                            if (btnLabel != null)
                            {           
                                // Only this one field's button shows a status. The visit logs of
                                // SurfaceAppItemId are sorted newest sign-in first and only that
                                // log is read: a sign-out year past 1900 gives "Status: In
                                // Progress" in the success style, otherwise "Status: Pending" in
                                // the warning style, and both drop the danger style. With no logs
                                // the button is left unchanged.
                                if (objSurfaceField.surfaceFieldName == "PatientProfile_PatientStatus")
                                {
                                    foreach (oMedicalPatientVisitLog objMedicalPatientVisitLog in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog), "surfaceItemId", SurfaceAppItemId.ToString(), "signInDate DESC", "pal_", false))
                                    {
                                        if (objMedicalPatientVisitLog.signOutDate.Year > 1900)
                                        {
                                            btnLabel.Text = "Status: In Progress";
                                            btnLabel.AddCssClass("btn-success");
                                            btnLabel.RemoveCssClass("btn-warning");
                                            btnLabel.RemoveCssClass("btn-danger");
                                        }
                                        else
                                        {
                                            btnLabel.Text = "Status: Pending";
                                            btnLabel.AddCssClass("btn-warning");
                                            btnLabel.RemoveCssClass("btn-success");
                                            btnLabel.RemoveCssClass("btn-danger");
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        case pNums.FieldType.VariableImage:
                            HtmlGenericControl imgDivSurfaceFormImage = (HtmlGenericControl)pnlSurfaceForm.FindControl(objSurfaceField.surfaceFieldName + "Div");
                            if (imgDivSurfaceFormImage != null)
                            {
                                // Without a stored file name the div shows the placeholder image;
                                // a stored name is served from the surface upload folder and marks
                                // the group for expansion.
                                string imageUrl = "/images/placeholder.png";
                                foreach (oSurfaceFieldData objSurfaceFieldData in alSurfaceFieldData)
                                {
                                    if (objSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                    {
                                        if (objSurfaceFieldData.surfaceFieldValueChar != "")
                                        {
                                            imageUrl = "/upload/surface/" + objSurfaceFieldData.surfaceFieldValueChar;
                                            if (!expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.parentId + "|"))
                                                expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + objSurfaceField.parentId + "|";
                                        }
                                        break;
                                    }
                                }
                                imgDivSurfaceFormImage.Style.Add("background-image", "url(" + imageUrl + ")");
                            }
                            break;
                    }
                }
            }

            // Child-form fields skipped in the first pass are handled here, after all other
            // controls hold their loaded values, which is the state any PerformSave call below
            // sees.
            foreach (oSurfaceField objSurfaceField in alSurfaceFields)
            {
                if (objSurfaceField.surfaceFieldTypeId == (int)SQLHelper.SQLDataTypeEnum.SQLChildFormData)
                {               
                    // The grid div is required; the grid, compare and single-item panels are
                    // optional and found by names built from the surface id and field name, such
                    // as "pnlSurfaceGrid_4_Contacts" for surface 4 and field Contacts.
                    HtmlGenericControl divSurfaceGrid = (HtmlGenericControl)pnlSurfaceForm.FindControl("div" + objSurfaceField.surfaceFieldName);

                    Panel pnlSurfaceFormGrid = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + objSurfaceField.surfaceId + "_" + objSurfaceField.surfaceFieldName) != null)
                        pnlSurfaceFormGrid = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + objSurfaceField.surfaceId + "_" + objSurfaceField.surfaceFieldName);

                    Panel pnlSurfaceCompare = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + objSurfaceField.surfaceId + "_" + objSurfaceField.surfaceFieldName) != null)
                        pnlSurfaceCompare = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + objSurfaceField.surfaceId + "_" + objSurfaceField.surfaceFieldName);

                    Panel pnlSurfaceFormItem = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceForm_" + objSurfaceField.surfaceId + "_" + objSurfaceField.surfaceFieldName) != null)
                        pnlSurfaceFormItem = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceForm_" + objSurfaceField.surfaceId + "_" + objSurfaceField.surfaceFieldName);

                    if (divSurfaceGrid != null)
                    {
                        DataTable dtGrid;

                        int childSurfaceId = 0;
                        oSurface childSurface = new oSurface();
                        // relationalSurface is matched here against the child surface's name; only
                        // the first match is used, and no match leaves childSurfaceId at zero so
                        // the field is skipped.
                        foreach (oSurface objSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", objSurfaceField.relationalSurface, "", "pal_", false))
                        {
                            childSurfaceId = objSurface.recId;
                            childSurface = objSurface;
                            break;
                        }

                        if (childSurfaceId > 0)
                        {
                            // relationalValues doubles as the row limit; text that is not a number
                            // gives 0.
                            int rowLimit = 0;
                            int.TryParse(objSurfaceField.relationalValues, out rowLimit);
                            List<oDynamicParam> _itemListParams = new List<oDynamicParam> {
                                   new oDynamicParam{ paramDisplayName = "SurfaceID", paramObject = childSurfaceId},
                                   new oDynamicParam{ paramDisplayName = "ParentSurfaceItemId", paramObject = SurfaceAppItemId},
                                   new oDynamicParam{ paramDisplayName = "RowLimit", paramObject = rowLimit}
                                };

                            dtGrid = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", _itemListParams, "pal_", false);
                            // Seeding happens only for fields with defaultToCurrent, when either
                            // the parent has no child rows yet or SurfaceAppItemId is zero but
                            // rows came back. In the first case rows stored under parent zero
                            // serve as the template; in the second the returned rows are copied.
                            if ((dtGrid.Rows.Count == 0 && objSurfaceField.defaultToCurrent) || (SurfaceAppItemId == 0 && objSurfaceField.defaultToCurrent && dtGrid.Rows.Count > 0))
                            {
                                DataTable dtSource;

                                int userId = 0;
                                if (utils.verifySession("user"))
                                    userId = ((oUser)Session["user"]).recId;
                                // The child surface's fields, active or not, are loaded so the
                                // ParentSurfaceItemId field can be recognised in each copied row.
                                ArrayList alSurfaceFieldsStatic = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", childSurfaceId.ToString(), "", "pal_", false);

                                if (dtGrid.Rows.Count == 0)
                                {
                                    List<oDynamicParam> _itemListParamsStatic = new List<oDynamicParam> {
                                        new oDynamicParam{ paramDisplayName = "SurfaceID", paramObject = childSurfaceId},
                                        new oDynamicParam{ paramDisplayName = "ParentSurfaceItemId", paramObject = 0}
                                    };

                                    // Template rows are those stored under parent item 0; this
                                    // call passes no RowLimit.
                                    dtSource = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", _itemListParamsStatic, "pal_", false);
                                }
                                else
                                    dtSource = dtGrid.Copy();

                                // A parent with id zero, or a clone, is passed to PerformSave
                                // first. A false result ends the whole method here, so no grid,
                                // attachment, accordion, button or tab setup happens on that pass.
                                if (SurfaceAppItemId == 0 || IsClone)
                                    if (!PerformSave(false, true))
                                        return;

                                // Each source row becomes a new active child item of the child
                                // surface, created by the session user or user 0, with its wizard
                                // unfinished and lastTabCompleted at 0; the id returned by
                                // SaveTyped is used for its data rows.
                                foreach (DataRow dr in dtSource.Rows)
                                {
                                    string sourceSurfaceItemId = dr["itemID"].ToString();

                                    oSurfaceItem newSurfaceItem = new oSurfaceItem();
                                    newSurfaceItem.createdBy = userId;
                                    newSurfaceItem.dateCreated = DateTime.Now;
                                    newSurfaceItem.isActive = true;
                                    newSurfaceItem.isDeleted = false;
                                    newSurfaceItem.isWizardCompleted = false;
                                    newSurfaceItem.lastTabCompleted = 0;
                                    newSurfaceItem.surfaceId = childSurfaceId;
                                    newSurfaceItem.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), newSurfaceItem, "pal_", false);

                                    foreach (oSurfaceFieldData objSurfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", sourceSurfaceItemId, "", "pal_", false))
                                    {
                                        // Each data row of the source item is copied by zeroing
                                        // its recId and repointing surfaceItemId at the new item
                                        // before saving; the id SaveTyped returns is written back.
                                        objSurfaceFieldData.recId = 0;
                                        objSurfaceFieldData.surfaceItemId = newSurfaceItem.recId;
                                        foreach (oSurfaceField objStaticSurfaceField in alSurfaceFieldsStatic)
                                        {
                                            if (objStaticSurfaceField.recId == objSurfaceFieldData.surfaceFieldID)
                                            {
                                                // The copied value of the field named
                                                // ParentSurfaceItemId is replaced with
                                                // SurfaceAppItemId, tying the copy to this parent.
                                                if (objStaticSurfaceField.surfaceFieldName == "ParentSurfaceItemId")
                                                    objSurfaceFieldData.surfaceFieldValueNum = SurfaceAppItemId;

                                                break;
                                            }
                                        }

                                        objSurfaceFieldData.recId = xData.SaveTyped("recId", typeof(oSurfaceFieldData), objSurfaceFieldData, "pal_", false);
                                    }
                                }

                                List<oDynamicParam> _itemListParams2 = new List<oDynamicParam> {
                                   new oDynamicParam{ paramDisplayName = "SurfaceID", paramObject = childSurfaceId},
                                   new oDynamicParam{ paramDisplayName = "ParentSurfaceItemId", paramObject = SurfaceAppItemId}
                                };

                                // The grid is read again for the parent, without a RowLimit, so it
                                // includes the rows just created.
                                dtGrid = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", _itemListParams2, "pal_", false);
                            }

                            if (pnlSurfaceFormGrid != null)
                            {
                                // Every Repeater directly inside the grid panel gets aggregates
                                // set and the same rows bound; the last one found is kept for the
                                // edit check below.
                                Repeater rptRepeater = null;
                                foreach (Control ctl in pnlSurfaceFormGrid.Controls)
                                {
                                    if (ctl.GetType() == typeof(Repeater))
                                    {
                                        rptRepeater = (Repeater)ctl;
                                        SetAggregates(dtGrid, childSurfaceId);
                                        rptRepeater.DataSource = dtGrid;
                                        rptRepeater.DataBind();
                                    }
                                }
                                // Comparable fields with a compare panel show the compare view
                                // with its dropdowns bound and hide the grid.
                                if (objSurfaceField.isComparable && pnlSurfaceCompare != null)
                                {
                                    BindCompareDropdowns(childSurface, objSurfaceField.surfaceFieldName);
                                    pnlSurfaceCompare.Visible = true;
                                    pnlSurfaceFormGrid.Visible = false;
                                }
                                else if (rptRepeater != null && rptRepeater.Items.Count > 0 && dtGrid.Rows.Count > 0 && dtGrid.Columns["itemId"] != null && !objSurfaceField.isReadOnly)
                                {
                                    // Otherwise, for an editable field with bound rows and an
                                    // itemId column, only the first grid option of the child
                                    // surface is examined; when it allows editing with edit type
                                    // 3, the first row's item opens for editing in the first
                                    // repeater item.
                                    foreach (oSurfaceGridOptions objSurfaceGridOptions in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", childSurface.recId.ToString(), "", "pal_", false))
                                    {
                                        if (objSurfaceGridOptions.allowEdit && objSurfaceGridOptions.surfaceGridEditTypeId == 3)
                                        {
                                            int itemId = int.Parse(dtGrid.Rows[0]["itemId"].ToString());
                                            RepeaterItem item = rptRepeater.Items[0];

                                            EditChild(itemId, item, false);
                                        }

                                        break;
                                    }
                                }
                            }

                            // A relationalValues of "1" also limits the grid to one row above, and
                            // with a form panel that single child item is loaded through
                            // PopulateSurfaceView. Without rows the panel is shown empty.
                            if (objSurfaceField.relationalValues == "1" && pnlSurfaceFormItem != null)
                            {
                                pnlSurfaceFormItem.Visible = true;
                                if (dtGrid.Rows.Count > 0)
                                {
                                    int itemId = dtGrid.Rows[0].Field<int>("itemID");

                                    //load values and bind to form
                                    oSurfaceItem tmpSurfaceItem = new oSurfaceItem();
                                    // If several items share the id the last returned is shown,
                                    // and with none an empty item is passed.
                                    foreach (oSurfaceItem objSurfaceItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
                                        tmpSurfaceItem = objSurfaceItem;
                                    PopulateSurfaceView(tmpSurfaceItem, true);
                                }
                            }
                        }
                    }
                }
            }

            // Attachments and notes of this item are bound after both field passes.
            BindSurfaceAttachments(_surfaceItem.recId, false);
            BindSurfaceNotes(_surfaceItem.recId, false);

            // Turns the collected parent ids into the client ids of the accordions to open. Only
            // controlled fields of type 2 whose recId was recorded count, each as "tog" plus its
            // name joined by commas: recorded fields Contact then Address give
            // "togContact,togAddress".
            string ExpandSurfaceGroupAccordianIds = "";
            foreach (oSurfaceField objSurfaceField in alSurfaceFields)
            {
                // The else pairs with the innermost if, so it runs only when all three checks pass
                // and the list already has an entry.
                if (objSurfaceField.surfaceFieldTypeId == 2)
                    if (objSurfaceField.isControlled)
                        if (expandSurfaceGroupAccordianIds.Contains("|" + objSurfaceField.recId + "|"))
                            if (ExpandSurfaceGroupAccordianIds == string.Empty)
                                ExpandSurfaceGroupAccordianIds = "tog" + objSurfaceField.surfaceFieldName;
                            else
                                ExpandSurfaceGroupAccordianIds = ExpandSurfaceGroupAccordianIds + (",tog" + objSurfaceField.surfaceFieldName);
            }

            // The list is kept in ViewState on every load, but the expand script is registered
            // only on postbacks.
            ViewState["ExpandSurfaceGroupAccordianIds"] = ExpandSurfaceGroupAccordianIds;
            if (Page.IsPostBack)
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "expandGroupsPopulate", "ExpandSurfaceGroupAccordian('" + ExpandSurfaceGroupAccordianIds + "');", true);

            if (SurfaceApp.isWizzard)
            {
                if (SurfaceAppItem != null)
                    isWizardCompleted = SurfaceAppItem.isWizardCompleted;
                // The wizard form applies when the wizard is unfinished and the user is a
                // respondent or the setup is GLOB-1; only the wizard buttons remain and
                // SetLastTabUsed picks the tab.
                if (!isWizardCompleted && (objUser.userType == (int)pNums.UserType.RESPONDENT || setup.code == "GLOB-1"))
                {
                    // Top-level tabs are fields of this surface that are active, have parent 0 and
                    // type 1; for surface 42 the values string is "42,1,0,1".
                    ArrayList alSurfaceFieldForTabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + 1, "sequence", "pal_", false);
                    pnlWizzardButtons.Visible = true;
                    pnlFormButtons.Visible = false;
                    pnlFormButtonsSingleItem.Visible = false;
                    lnkSave.Visible = false;
                    lnkRefresh.Visible = false;
                    lnkBack.Visible = false;
                    SetLastTabUsed(alSurfaceFieldForTabs);
                }
                else
                {
                    ArrayList alSurfaceFieldForTabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + 1, "sequence", "pal_", false);
                    MaintainActiveTab(alSurfaceFieldForTabs, false);
                    SetTabsVisible(alSurfaceFieldForTabs, false);
                    // For SHOU-1 and GLOB-1, employees and above with a SurfaceAppItem get a
                    // startup script selecting a tab. The index is that of the first tab hidden
                    // from the wizard whose access level is above this.User's type, counted from
                    // zero, or of the last tab when none is: tabs open, open, restricted give
                    // setCurrentTab(2). With no tabs no script is added.
                    if (setup.code == "SHOU-1" || setup.code == "GLOB-1")
                        if (objUser.userType >= (int)pNums.UserType.Employee && SurfaceApp.isWizzard && SurfaceAppItem != null)
                        {
                            int firstAccessTab = 0;
                            foreach (oSurfaceField objSurfaceField in alSurfaceFieldForTabs)
                            {
                                firstAccessTab++;
                                if (objSurfaceField.isHiddenFromWizzard && this.User.userType < objSurfaceField.accessLevel)
                                    break;
                            }
                            if (firstAccessTab > 0)
                            {
                                string showNonWizardTabClick = "setCurrentTab(" + (firstAccessTab - 1) + ")";
                                if (Page.IsPostBack)
                                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showFirstNonWizard", showNonWizardTabClick, true);
                            }
                        }
                    // SHOU-1 users below employee level get the single-item save button, whose
                    // click runs ValidateSurfaceWizardTabs on the client and stops the postback
                    // when it returns false.
                    if (setup.code == "SHOU-1" && objUser.userType < (int)pNums.UserType.Employee)
                    {
                        pnlFormButtons.Visible = false;
                        pnlFormButtonsSingleItem.Visible = true;
                        pnlWizzardButtons.Visible = false;
                        lnkSave.Visible = false;
                        lnkRefresh.Visible = false;
                        lnkBack.Visible = false;
                        btnSaveSingle.ValidationGroup = "";
                        btnSaveSingle.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                    }
                    else
                    {
                        pnlFormButtons.Visible = true;
                        pnlFormButtonsSingleItem.Visible = false;
                        pnlWizzardButtons.Visible = false;
                        lnkSave.Visible = true;
                        lnkRefresh.Visible = true;
                        lnkBack.Visible = true;
                        // Everyone else gets the full button set; the validation groups are
                        // cleared and each save button's click runs ValidateSurfaceWizardTabs
                        // first, a false result stopping the postback.
                        btnSave.ValidationGroup = "";
                        btnSaveAndNew.ValidationGroup = "";
                        btnSaveBack.ValidationGroup = "";
                        btnSave.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                        btnSaveAndNew.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                        btnSaveBack.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                    }
                }
            }
            else
            {
                // Non-wizard surfaces always get the full button set, and tab visibility comes
                // from SetTabsVisibleNoWizard over the same top-level tab query.
                pnlFormButtons.Visible = true;
                pnlFormButtonsSingleItem.Visible = false;
                pnlWizzardButtons.Visible = false;
                lnkSave.Visible = true;
                lnkRefresh.Visible = true;
                lnkBack.Visible = true;
                ArrayList alSurfaceFieldForTabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + 1, "sequence", "pal_", false);
                SetTabsVisibleNoWizard(alSurfaceFieldForTabs, false);
            }

            // SetCustomVisible is the last step of a successful pass, so visibility it sets is not
            // changed again by this method.
            SetCustomVisible();
        }
        catch (Exception ex)
        {
            // Any failure is logged with this method's name, the message and the session user,
            // then the response is redirected to the error page without ending it, so the page
            // lifecycle carries on and controls keep whatever was set before the failure.
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

}
