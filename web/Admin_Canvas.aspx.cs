/*
 * Guards the page hosting controls_admin_canvas. A visitor with no "user" session goes to /admin,
 * and one who fails the path permission check goes to Admin.aspx.
 */
using System;
using framework_library;
using framework_business;

public partial class Admin_Canvas : System.Web.UI.Page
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

    protected controls_admin_canvas canvas1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // This page has no try/catch, so an exception from either check reaches the framework's
        // own error handling.
        if (!utils.verifySession("user"))
            Response.Redirect("/admin");
        else
            if (!handler.ValidatePermission(this.Page.AppRelativeVirtualPath))
                Response.Redirect("Admin.aspx");
    }
}
