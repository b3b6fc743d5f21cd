public partial class Admin_Setup
{
    protected controls_admin_setup setup1;
}
