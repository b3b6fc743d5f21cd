namespace framework_business.controls
{
    public partial class controls_admin_loyaltygroups : System.Web.UI.UserControl
    {
    }
}
