public partial class controls_module_medicalPatientQue
{
    protected global::System.Web.UI.WebControls.Repeater rptPatientQue;
}
