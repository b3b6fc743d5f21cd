/*
 * Lists the patients in the queue and lets a user open one. Page_Load binds the repeater to
 * visit-log rows on every request. As each item binds, its hidden field supplies a surface item
 * id, and that item's surface data fills the patient number, first names and surname labels. The
 * view link stores the chosen id in Session and redirects to the patient information page.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using System.Net.Mail;
using System.Web.Hosting;
using framework_business;
using framework_library;

public partial class controls_module_medicalPatientQue : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        BindPatientQue();
    }

    private void BindPatientQue()
    {
        // Asks for visit-log rows by the criterion signOutDate = 1900-01-01, with signInDate
        // passed as the last argument; the result is bound unchanged.
        var dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oMedicalPatientVisitLog), "signOutDate", "1900-01-01", "signInDate");

        rptPatientQue.DataSource = dt;
        rptPatientQue.DataBind();
    }

    protected void rptPatientQue_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
        try
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                var hfSurfaceItemId = (HiddenField)e.Item.FindControl("hfSurfaceItemId");

                if (hfSurfaceItemId != null)
                {
                    var surfaceItemId = hfSurfaceItemId.Value;

                    // Each bound item runs its own lookups: one for the surface item, then one
                    // whole surface table per match, which is scanned for the row whose itemID
                    // equals the hidden-field value.
                    var surfaceItems = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceItemId);

                    foreach (oSurfaceItem sItem in surfaceItems)
                    {
                        var dt = xData.GetSurfaceData(sItem.surfaceId);

                        foreach (DataRow row in dt.Rows)
                        {
                            if (row["itemID"].ToString() == surfaceItemId)
                            {
                                // Labels are filled only when all three patient columns exist,
                                // otherwise they keep their markup text; if several rows match,
                                // the last one wins.
                                if (dt.Columns.Contains("PatientInformation_PatientDetails_PatientNumber") && dt.Columns.Contains("PatientInformation_PatientDetails_FirstNames") && dt.Columns.Contains("PatientInformation_PatientDetails_Surname"))
                                {
                                    var lblPatientNumber = (Label)e.Item.FindControl("lblPatientNumber");
                                    if (lblPatientNumber != null) lblPatientNumber.Text = row["PatientInformation_PatientDetails_PatientNumber"].ToString();

                                    var lblPatientName = (Label)e.Item.FindControl("lblPatientName");
                                    if (lblPatientName != null) lblPatientName.Text = row["PatientInformation_PatientDetails_FirstNames"].ToString();

                                    var lblPatientSurname = (Label)e.Item.FindControl("lblPatientSurname");
                                    if (lblPatientSurname != null) lblPatientSurname.Text = row["PatientInformation_PatientDetails_Surname"].ToString();
                                }

                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("medicalPatientQue:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            // Passing false lets the response finish instead of ending it with a thread abort.
            Response.Redirect("/error", false);
        }
    }

    protected void lnkView_Click(object sender, EventArgs e)
    {
        if (sender is LinkButton)
        {
            var setupClient = handler.ReturnSetup(false);

            var surfaceItemId = ((LinkButton)sender).CommandArgument;

            // A CommandArgument that is not an integer makes Int32.Parse throw out of this
            // handler; ids of zero or below do nothing.
            var id = Int32.Parse(surfaceItemId);

            if (id > 0)
            {
                // The id travels to the next page in Session, not in the redirect URL.
                Session["surfaceItemId"] = id;
                Response.Redirect(setupClient.securePath + "/pages/patientinformation", false);
            }
        }
    }
}
