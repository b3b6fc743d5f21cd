namespace framework_library.xControls
{
    public partial class controls_admin_templates : System.Web.UI.UserControl
    {
    }
}
