namespace framework_business.controls
{
    public partial class controls_admin_projects : System.Web.UI.UserControl
    {
    }
}
