public partial class controls_admin_gallery : System.Web.UI.UserControl
{
}
