public partial class controls_admin_campaigns : System.Web.UI.UserControl
{
}
