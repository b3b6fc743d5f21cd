namespace framework_business.controls
{
    public partial class controls_module_calendar : System.Web.UI.UserControl
    {
    }
}
