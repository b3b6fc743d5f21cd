using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The host of a surface (routes "pages/{canvas-title}" and "pages/{canvas-title}/{setup-view}"): loads the surface whose
/// name is the title (without regard to case), writing its markup first when missing, with the item the patient queue
/// chose (Session "surfaceItemId"), and holds the dialogs its child surfaces open in.
/// </summary>
public partial class Canvas : System.Web.UI.Page
{
    protected Label lblMessage, lblChildAppTitle, lblChildAppTitleSub;
    protected PlaceHolder plcSurface, plcChildApp, plcChildAppSub;
    protected UpdatePanel upChildApp, upChildAppSub;
    private ISurfaceBase surface;

    protected void Page_Init(object sender, EventArgs e)
    {
        if (!utils.verifySession("user"))
            Response.Redirect("/admin");
        string title = (RouteData.Values["canvas-title"] ?? "").ToString();
        oSurface found = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "", "", "recId", "pal_", false).Cast<oSurface>()
            .FirstOrDefault(s => s.name.Equals(title, StringComparison.OrdinalIgnoreCase));
        if (found == null)
        {
            lblMessage.Text = "There is no page \"" + System.Web.HttpUtility.HtmlEncode(title) + "\".";
            return;
        }
        string path = "~/controls/surface/" + found.name + ".ascx";
        if (!File.Exists(MapPath(path)))
            ((controls_surface_surface)LoadControl("~/controls/surface/surface.ascx")).BuildControl(found);
        surface = (ISurfaceBase)LoadControl(path);
        surface.ID = "surface" + found.recId;
        surface.SurfaceApp = found;
        plcSurface.Controls.Add(surface);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (surface == null || IsPostBack)
            return;
        oSurfaceItem item = new oSurfaceItem();
        if (Session["surfaceItemId"] is int)
            foreach (oSurfaceItem chosen in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", Session["surfaceItemId"].ToString(), "", "pal_", false))
                if (chosen.surfaceId == surface.SurfaceApp.recId)
                {
                    item = chosen;
                    surface.SurfaceAppItem = chosen;
                    surface.SurfaceAppItemId = chosen.recId;
                    Session.Remove("surfaceItemId");
                }
        surface.ReloadControl(item, false, false);
    }
}
