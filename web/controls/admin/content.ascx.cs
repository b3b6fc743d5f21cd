public partial class controls_admin_content : System.Web.UI.UserControl
{
}
