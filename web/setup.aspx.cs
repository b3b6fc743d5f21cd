/*
 * Entry page for setup users: it requires a "user" session whose account has isSetup set, else
 * redirects to /admin, then on first load opens the panel named by the "view" query parameter in
 * setup1. Other errors are logged and sent to /error.
 */
using System;
using System.Web.Profile;
using ASP;
using System.Web.Security;
using framework_library;
using framework_business;
using System.Reflection;

public partial class Admin_Setup : System.Web.UI.Page
{
    new protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }
    new protected global_asax ApplicationInstance
    {
        get { return (global_asax)Context.ApplicationInstance; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!utils.verifySession("user"))
            {
                Response.Redirect("/admin");
                return;
            }

            // The session was just verified, so the cast reads the stored user before checking its
            // setup flag.
            if (!((oUser)Session["user"]).isSetup)
            {
                Response.Redirect("/admin");
                return;
            }

            // Only on the initial request, so postbacks do not reset the panel from the query
            // string.
            if (!this.Page.IsPostBack)
            {
                if (Request.QueryString["view"] != null)
                {
                    // ActivePanel is set before ReloadControl so the reload shows the requested
                    // panel.
                    setup1.ActivePanel = Request.QueryString["view"].ToString();
                    setup1.ReloadControl();
                }
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            throw;
        }
        catch (Exception ex)
        {
            exception.HandleException("Admin_Content:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
