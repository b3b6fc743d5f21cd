namespace framework_business.controls
{
    public partial class controls_medical_diagnosis : System.Web.UI.UserControl
    {
    }
}
