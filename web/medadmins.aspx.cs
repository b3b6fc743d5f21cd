/*
 * Load handler sends visitors without a "user" session to /admin and those without permission for
 * this page's path to Admin.aspx; it has no catch, so any failure propagates.
 */
using System;
using System.Web.Profile;
using ASP;
using System.Web.Security;
using framework_library;
using framework_business;

public partial class Medical_MedAdmins : System.Web.UI.Page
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
        if (!utils.verifySession("user"))
        {
            Response.Redirect("/admin");
            return;
        }

        // Reached only when the session check passed, because the redirect above aborts the
        // request.
        if (!handler.ValidatePermission(Page.AppRelativeVirtualPath)) Response.Redirect("Admin.aspx");
    }
}
