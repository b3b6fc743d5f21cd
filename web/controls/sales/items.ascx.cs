public partial class controls_sales_items : System.Web.UI.UserControl
{
}
