namespace framework_business.controls
{
    public partial class controls_medical_schemes : System.Web.UI.UserControl
    {
    }
}
