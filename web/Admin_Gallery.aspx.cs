/*
 * Guards the page hosting controls_admin_gallery. A visitor with no "user" session entry goes to
 * /admin. A logged-in user without permission for this page's app-relative path is sent to
 * Admin.aspx.
 */
using framework_business;
using framework_library;
using System;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class Admin_Gallery : System.Web.UI.Page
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

    protected controls_admin_gallery gallery1;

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
            // A redirect above raises ThreadAbortException to stop the request. Rethrowing lets it
            // finish instead of being treated as an error.
            throw;
        }
        catch (Exception x)
        {
            // Other failures are logged with the session user and redirected to /error. False
            // avoids raising another thread abort while still inside the catch.
            exception.HandleException("Admin_Content:", MethodBase.GetCurrentMethod().Name, x.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
