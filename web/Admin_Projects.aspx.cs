/*
 * Guards the page hosting controls_admin_projects. A visitor with no "user" session entry goes to
 * /admin. A logged-in user stays only if marked as set up and if the licence looked up by the
 * setup's licence key carries the setup's customer code.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;

using framework_library;
using framework_business;
using framework_business.controls;
using Telerik.Web.UI;

public partial class Admin_Projects : System.Web.UI.Page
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

    protected controls_admin_projects projects1;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!utils.verifySession("user"))
                Response.Redirect("/admin");
            else
            {
                oUser oUser = ( oUser ) Session["user"];
                oSetup setup = handler.ReturnSetup(false);

                // Check if project has a licence issued and that user has accepted
                if (oUser.isSetup)
                {
                    // Both failure redirects pass false, so the request is not ended at once. The
                    // rest of the page lifecycle still runs after the redirect is queued.
                    if (licenceHandler.GetLicence(setup.licenceKey).customerCode != setup.code)
                        Response.Redirect("/admin", false);
                }
                else
                    Response.Redirect("/admin", false);
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Only the first redirect, for a missing session, raises ThreadAbortException.
            // Rethrowing lets it end the request normally.
            throw;
        }
        catch (Exception x)
        {
            // Failures such as a licence lookup error are logged with the session user, and the
            // visitor is sent to /error.
            exception.HandleException("Admin_Content:", MethodBase.GetCurrentMethod().Name, x.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
