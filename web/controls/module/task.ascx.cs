namespace framework_business.controls
{
    public partial class controls_module_task : System.Web.UI.UserControl
    {
    }
}
