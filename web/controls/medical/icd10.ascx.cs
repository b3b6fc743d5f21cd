public partial class controls_medical_icd10 : System.Web.UI.UserControl
{
}
