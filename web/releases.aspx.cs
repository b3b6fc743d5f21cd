/*
 * Restricts the page to a setup user on an installation whose setup code equals a fixed value and
 * whose licence, looked up by the stored key, carries that same customer code; anyone else is
 * redirected to /admin. Unexpected errors are logged and sent to /error.
 */
using System;
using System.Web.Profile;
using ASP;
using System.Web.Security;
using framework_library;
using framework_business;
using System.Reflection;

public partial class Admin_Releases : System.Web.UI.Page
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
                oUser oUser = (oUser)Session["user"];
                oSetup oSetup = handler.ReturnSetup(false);

                // Both the code match and the isSetup flag must hold; failing either falls to the
                // else and redirects.
                if (oSetup.code == "FENLENIA-1" && oUser.isSetup)
                {
                    // Runs only after the code matched, so the licence lookup happens just for
                    // that installation.
                    if (licenceHandler.GetLicence(oSetup.licenceKey).customerCode != oSetup.code)
                        Response.Redirect("/admin");
                }
                else
                    Response.Redirect("/admin");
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

    new protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }
    new protected global_asax ApplicationInstance
    {
        get { return (global_asax)Context.ApplicationInstance; }
    }
}
