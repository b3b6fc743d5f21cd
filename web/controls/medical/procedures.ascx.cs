public partial class controls_medical_procedures : System.Web.UI.UserControl
{
}
