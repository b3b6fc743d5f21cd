/*
 * Lets only administrators stay on this page. A visitor with no "user" session entry goes to
 * /admin, and a logged-in user whose userType is not Administrator goes to /home.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using framework_library;
using framework_business;
using framework_business.controls;
using Telerik.Web.UI;

public partial class Admin : System.Web.UI.Page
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

    protected void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect with no second argument ends the request. So the session cast below
        // runs only after verifySession has confirmed the "user" entry.
        if (!utils.verifySession("user"))
            Response.Redirect("/admin");
        else
            if (((oUser)Session["user"]).userType != (int)pNums.UserType.Administrator)
                Response.Redirect("/home");
    }
}
