/*
 * Declares the tariffs control and typed Profile and ApplicationInstance accessors; its empty
 * Page_Load runs no session or permission check.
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

public partial class Medical_Tariffs : System.Web.UI.Page
{
    #region Properties

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ( this.Context.Profile as System.Web.Profile.DefaultProfile ); }
    }

    /// <summary>
    /// The as-cast returns null if the running application object is not of the site's global_asax
    /// type.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get { return ( this.Context.ApplicationInstance as ASP.global_asax ); }
    }

    #endregion

    protected controls_medical_tariffs tariffs1;

    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
