using System;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>The sign-in behind the "admin" route: puts the user into Session["user"], which every guarded page reads.</summary>
public partial class Admin_SignIn : System.Web.UI.Page
{
    protected Label lblMessage;
    protected TextBox txtEmail, txtPassword;

    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        foreach (oUser user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "email,isActive", txtEmail.Text.Trim() + ",1", "", "pal_", false))
        {
            if (user.password == txtPassword.Text)
            {
                Session["user"] = user;
                Response.Redirect("~/Admin.aspx", false);
                return;
            }
        }
        lblMessage.Text = "The e-mail address or password is not correct.";
    }
}
