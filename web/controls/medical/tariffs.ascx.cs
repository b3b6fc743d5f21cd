namespace framework_business.controls
{
    public partial class controls_medical_tariffs : System.Web.UI.UserControl
    {
    }
}
