public partial class controls_medical_symptoms : System.Web.UI.UserControl
{
}
