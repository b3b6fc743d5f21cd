public partial class controls_admin_promotions : System.Web.UI.UserControl
{
}
