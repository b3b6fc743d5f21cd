/*
 * Error landing page. Only when a debugger is attached to the process does it put the text of the
 * exception record with the highest recId into lblException; otherwise the label keeps its markup
 * value.
 */
using framework_business;
using framework_library;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class Error : System.Web.UI.Page
{
    #region Properties

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ( this.Context.Profile as System.Web.Profile.DefaultProfile ); }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get { return ( this.Context.ApplicationInstance as ASP.global_asax ); }
    }

    #endregion

    protected System.Web.UI.WebControls.Label lblException;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (System.Diagnostics.Debugger.IsAttached)
        {
            // Records come sorted by recId descending, so the loop takes the first one and breaks.
            // With no records the label stays unchanged.
            foreach (oExceptions x in xData.GetTypedByCriteriaSpecific("recId", typeof(oExceptions), "", "", "recId DESC", "pal_", false))
            {
                lblException.Text = x.Exception;
                break;
            }
        }
    }
}
