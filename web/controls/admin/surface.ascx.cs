public partial class controls_admin_surface : System.Web.UI.UserControl
{
}
