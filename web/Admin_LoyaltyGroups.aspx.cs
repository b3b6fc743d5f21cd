/*
 * Guards the page hosting controls_admin_loyaltygroups. A visitor with no "user" session entry
 * goes to /admin. A logged-in user who fails the permission check for this page's path goes to
 * Admin.aspx.
 */
using System;
using framework_library;
using framework_business;
using framework_business.controls;
using Telerik.Web.UI;
using System.Reflection;

public partial class Admin_LoyaltyGroups : System.Web.UI.Page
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

    protected controls_admin_loyaltygroups groups1;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!utils.verifySession("user"))
                Response.Redirect("/admin");
            else
                if (!handler.ValidatePermission(this.Page.AppRelativeVirtualPath))
                    Response.Redirect("Admin.aspx");
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Response.Redirect(url) ends the request through ThreadAbortException. Rethrowing
            // keeps a normal redirect out of the error log.
            throw;
        }
        catch (Exception x)
        {
            // Any other exception is recorded with the session user and the visitor is sent to
            // /error. False leaves the request running rather than aborting inside the catch.
            exception.HandleException("Admin_LoyaltyGroups:", MethodBase.GetCurrentMethod().Name, x.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
