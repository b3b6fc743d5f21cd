namespace framework_business.controls
{
    public partial class controls_module_featuredProducts : System.Web.UI.UserControl
    {
    }
}
