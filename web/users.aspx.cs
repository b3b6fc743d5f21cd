/*
 * Load handler allows only a visitor with a "user" session and permission for this page's
 * app-relative path; others are sent to /admin or Admin.aspx, and exceptions other than redirect
 * aborts are logged before /error.
 */
using System;
using System.Web.Profile;
using ASP;
using System.Web.Security;
using framework_library;
using framework_business;
using System.Reflection;

public partial class Admin_Users : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!utils.verifySession("user"))
            {
                Response.Redirect("/admin");
                return;
            }
            else
            {
                // Reached only with a valid session, so the permission check can use the logged-in
                // user.
                if (!handler.ValidatePermission(Page.AppRelativeVirtualPath)) Response.Redirect("Admin.aspx");
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            throw;
        }
        catch (Exception ex)
        {
            exception.HandleException("Admin_Users:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"], true);
            // The false argument avoids a second abort while handling this exception.
            Response.Redirect("/error", false);
        }
    }

    new protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }
    new protected global_asax ApplicationInstance
    {
        get { return (global_asax)Context.ApplicationInstance; }
    }
}
