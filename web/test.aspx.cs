/*
 * Import button handler reads access user records that are active and not purged and maps each
 * one's first name, last name and email onto a new oUser with a fixed customer code, Employee type
 * and empty password.
 */
using System;
using System.Web.Profile;
using ASP;
using System.Web.Security;
using framework_library;
using framework_business;
using System.Web.UI.WebControls;

public partial class Test : System.Web.UI.Page
{
    protected void btnImport_Click(object sender, EventArgs e)
    {
        GetUsers();
    }

    void GetUsers()
    {
        // Each record is cast to oAccessUsers in the loop, matching the type passed here.
        recordSet oAccess = xDataAlt.GetTypedByCriteriaSpecific("userId", typeof(oAccessUsers), "isActive,isPurged", "1,0", "", "", false);
        foreach (oAccessUsers oOld in oAccess)
        {

            oUser oNew = new oUser();
            oNew.customerCode = "GLOB-1";
            // Every imported user gets the Employee type, stored as its integer value.
            oNew.userType = (int)pNums.UserType.Employee;
            oNew.name = oOld.userFirstname;
            oNew.surname = oOld.userLastname;
            oNew.email = oOld.userEmailAddress;
            oNew.password = "";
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
