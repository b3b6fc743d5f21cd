public partial class controls_admin_productCategories : System.Web.UI.UserControl
{
}
