/*
 * Builds the home page. On first load it turns anonymous visitors away when setup says the site is
 * not a public website, then fills the banner carousel. It assembles the home and top content
 * blocks with the web address and gallery image placeholders filled in, and renders current home
 * promotions as Bootstrap grid rows. On every request it shows the add-task area to administrators
 * and doctors when the Tasks module is active. The add-task button puts a snapshot name and canvas
 * id in session and starts a client script; SaveSnapshot then writes the posted image as a PNG
 * under that session name.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.SessionState;
using Telerik.Web.UI;

using framework_library;
using framework_business;
using framework_business.controls;
using System.Reflection;
using System.Text;


public partial class _Default : System.Web.UI.Page
{
    /// <summary>
    /// Relative gallery root. An image URL is this root, the picture type's enum name and the file
    /// name, so a.jpg of a type named X gives upload/gallery/image/X/a.jpg.
    /// </summary>
    private const String imagePath = "upload/gallery/image/";
    /// <summary>
    /// App-relative folder, turned into a physical path by Server.MapPath in SaveSnapshot.
    /// </summary>
    private const String taskImagePath = "~/upload/tasks/";

    #region Properties

    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ( this.Context.Profile as System.Web.Profile.DefaultProfile ); }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get { return ( this.Context.ApplicationInstance as ASP.global_asax ); }
    }

    #endregion

    protected System.Web.UI.WebControls.LinkButton btnAddTask;
    protected System.Web.UI.WebControls.LinkButton btnNewSnapshot;
    protected System.Web.UI.UpdatePanel upAddTask;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divAddTask;
    protected System.Web.UI.WebControls.Label lblHomeTop;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divTop;
    protected System.Web.UI.WebControls.Label lblBanners;
    protected System.Web.UI.WebControls.Label lblHomeContent;
    protected System.Web.UI.WebControls.PlaceHolder plcPromotion;
    protected System.Web.UI.WebControls.Panel pnlPromotion;
    protected controls_module_featuredProducts featuredProducts1;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Redirect check, banners, content and promotions run only on the first request.
            // Postbacks skip all of them.
            if (!this.Page.IsPostBack)
            {
                // Check if user is logged in
                bool isSecure = utils.verifySession("user");

                // Hidden unless the check below shows it
                divAddTask.Visible = false;

                // Set content
                string homeContent = "";
                string top = "";
                oSetup setup = handler.ReturnSetup(true);

                // A setup that is not a website is closed to anonymous visitors. They go to the
                // secure path plus /admin when one is set, else to /admin on this host. The
                // redirect ends the request, so nothing below runs for them.
                if (!setup.isWebsite && !isSecure)
                    if (setup.securePath != string.Empty)
                        Response.Redirect(setup.securePath + "/admin");
                    else
                        Response.Redirect("/admin");

                // Load Banners
                lblBanners.Text = handler.ReturnBannerCarousel((int)pNums.BannerType.Home, "Slider", true, true, true);

                // Load Content - Loop through Content
                foreach (oContent c in xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "isActive", "1", "sequence", "pal_", false))
                {
                    // Matching ignores case. A title with "home" but no "top" joins the main
                    // block, and any title with "top" joins the top block, so "Home Top" lands
                    // only in the top block. Blocks are joined in the order the query returns
                    // records.
                    if (c.title.ToLower().Contains("home") && !c.title.ToLower().Contains("top"))
                        homeContent += c.contentHTML;

                    if (c.title.ToLower().Contains("top"))
                        top += c.contentHTML;
                }

                // Fills {WebAddress} from the WebAddy app setting. If that setting is missing,
                // Replace with null removes the placeholder.
                homeContent = homeContent.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);
                top = top.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);

                // Load Content - Replace Images
                ArrayList list = xData.GetTypedByCriteriaSpecific("recId", typeof(oGallery), "isActive", "1", "", "pal_", false);

                // Get images
                String imagePreCare = "";
                String imageShoulder = "";
                String imageAsk = "";
                String imagePublications = "";

                // Gallery titles must match exactly, case included, unlike the content titles
                // above. When several items share a title, the last one returned wins.
                foreach (oGallery i in list)
                {
                    // Get Folder Name
                    String imageType = "";
                    // The folder name is the PictureType member whose value equals pictureTypeId.
                    // With no match it stays empty, giving a path like
                    // upload/gallery/image//a.jpg.
                    foreach (pNums.PictureType t in Enum.GetValues(typeof(pNums.PictureType)))
                        if (( int ) t == i.pictureTypeId)
                            imageType = t.ToString();

                    // Return correct images to selected content
                    if (i.title == "Home Pre Post Operative Care")
                        imagePreCare = imagePath + imageType + "/" + i.fileName;
                    else if (i.title == "Home Shoulder Conditions")
                        imageShoulder = imagePath + imageType + "/" + i.fileName;
                    else if (i.title == "Home Ask Dr Doe")
                        imageAsk = imagePath + imageType + "/" + i.fileName;
                    else if (i.title == "Home Publications Testimonials")
                        imagePublications = imagePath + imageType + "/" + i.fileName;
                }

                // The same four placeholders are filled in both blocks. One whose gallery title
                // was not found becomes an empty string, since the image strings start empty.
                homeContent = homeContent.Replace("{Image Pre Post Operative Care}", imagePreCare);
                homeContent = homeContent.Replace("{Image Shoulder Conditions}", imageShoulder);
                homeContent = homeContent.Replace("{Image Ask Dr Doe}", imageAsk);
                homeContent = homeContent.Replace("{Image Publications Testimonials}", imagePublications);

                top = top.Replace("{Image Pre Post Operative Care}", imagePreCare);
                top = top.Replace("{Image Shoulder Conditions}", imageShoulder);
                top = top.Replace("{Image Ask Dr Doe}", imageAsk);
                top = top.Replace("{Image Publications Testimonials}", imagePublications);

                // Set content
                lblHomeTop.Text = top;
                // The accumulated markup is assigned as-is, so the content records' HTML renders
                // directly in the labels.
                lblHomeContent.Text = homeContent;

                // Set Promotions
                SetHomePromotions();
            }

            // Check if user is a task Administrator - Administrators and Doctors
            if (utils.verifySession("user"))
            {
                // This block runs on postbacks as well as the first load. It can only make the
                // add-task area visible, never hide it again.
                oUser user = ( oUser ) Session["user"];

                if (user.userType == (int)pNums.UserType.Administrator || user.userType == (int)pNums.UserType.Doctor)
                {
                    // Check if module active
                    ArrayList modList = xData.GetTypedByCriteriaBegins("recId", typeof(oModule), "module", "Tasks", "", "pal_", false);

                    // Only the first module whose name begins with "Tasks" decides. A null or
                    // empty result leaves the area hidden.
                    if (modList != null && modList.Count > 0 && ( ( oModule ) modList[0] ).isActive)
                        divAddTask.Visible = true;
                }
            }
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Redirects above end the request with ThreadAbortException. Rethrowing keeps them
            // from being logged as errors.
            throw;
        }
        catch (Exception x)
        {
            // Any other exception is logged under the page's tag and the visitor goes to /error
            // without a further thread abort.
            exception.HandleException("Default:", MethodBase.GetCurrentMethod().Name, x.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Adds one HTML literal per current home promotion to the placeholder, then shows the panel if
    /// any were added. If either control is not found by ID on the page, nothing is rendered.
    /// </summary>
    private void SetHomePromotions()
    {
        // Find Control
        PlaceHolder plcPromotion = (PlaceHolder)this.Page.FindControl("plcPromotion");
        Panel pnlPromotion = (Panel)this.Page.FindControl("pnlPromotion");

        if (plcPromotion != null && pnlPromotion != null)
        {
            // Selects active promotions flagged for the home page whose start date is on or before
            // today and end date on or after today, ordered by endDate. Today is passed as a short
            // date string in the server's culture.
            foreach (oPromotion o in xData.GetTypedByCriteriaSpecific("recId", typeof(oPromotion), "isActive,showOnHome,startDate,endDate", "1,1,~<=" + System.DateTime.Now.ToShortDateString() + ",~>=" + System.DateTime.Now.ToShortDateString(), "endDate", "pal_", false))
            {
                StringBuilder strBuild = new StringBuilder();
                strBuild.AppendLine("<div class=\"row\"><div class=\"col-md-12 text-center\">");
                strBuild.AppendLine("<h3>" + o.caption + "</h3>");
                strBuild.AppendLine("</div></div>");

                // 100% Image
                if (o.layoutTypeId == (int)pNums.LayoutType.Full)
                {
                    // Full layout gives each active file of this promotion its own full-width row.
                    foreach (oPromotionFile f in xData.GetTypedByCriteriaSpecific("recId", typeof(oPromotionFile), "promotionId,isActive", o.recId + ",1", "fileName", "pal_", false))
                    {
                        strBuild.AppendLine("<div class=\"row\">");
                        strBuild.AppendLine("<div class=\"col-md-12\">");
                        strBuild.AppendLine("<img src=\"/upload/promotion/" + f.path + "\" class=\"img-responsive img-center\">");
                        strBuild.AppendLine("</div>");
                        strBuild.AppendLine("</div>");
                    }
                }

                if (o.layoutTypeId == (int)pNums.LayoutType.Double)
                {
                    // Double layout puts files two per row: an odd counter opens a row and an even
                    // one closes it. With three files, file 1 opens, file 2 closes, file 3 opens,
                    // and counter ends at 4.
                    int counter = 1;
                    foreach (oPromotionFile f in xData.GetTypedByCriteriaSpecific("recId", typeof(oPromotionFile), "promotionId,isActive", o.recId + ",1", "fileName", "pal_", false))
                    {
                        if (counter % 2 != 0)
                            strBuild.AppendLine("<div class=\"row\">");

                        strBuild.AppendLine("<div class=\"col-md-6\">");
                        strBuild.AppendLine("<img src=\"/upload/promotion/" + f.path + "\" class=\"img-responsive img-center\">");
                        strBuild.AppendLine("</div>");

                        if (counter % 2 == 0)
                            strBuild.AppendLine("</div>");

                        counter++;
                    }

                    // Closes the last row when an odd number of files left it open
                    if (counter % 2 == 0)
                        strBuild.AppendLine("</div>");
                }

                // Each promotion is added even with no files or with a layout other than Full or
                // Double. It then renders only its caption row.
                plcPromotion.Controls.Add(new LiteralControl(strBuild.ToString()));
            }

            // Show panel if controls exist
            if (plcPromotion.Controls.Count > 0)
                pnlPromotion.Visible = true;
        }
    }

    /// <summary>
    /// Starts the snapshot flow. Canvas id -1 and a timestamped name go into session, then
    /// CaptureSnapshot is registered with that name; SaveSnapshot later reads the name back from
    /// session.
    /// </summary>
    protected void btnAddTask_Click(object sender, EventArgs e)
    {
        try
        {
            // Set Canvas
            int iCanvasId = -1;

            // Name of the temporary snapshot image
            String snapshotFileName = "canvas" + iCanvasId + "_tmp" + DateTime.Now.ToString("yyyyMMddhhmmssff");

            // Store variable
            Session["overlaySnapshotName"] = snapshotFileName;
            // Both values go into session before the script is registered, because SaveSnapshot
            // writes nothing when overlaySnapshotName is absent.
            Session["overlayCanvasId"] = iCanvasId;

            // The name passed is canvas-1_tmp plus 16 digits: year, month, day, 12-hour hour,
            // minute, second and hundredths. The "myHomeSnap" key registers the script once per
            // request.
            System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                "myHomeSnap", "CaptureSnapshot('" + snapshotFileName + "');", true);
        }
        catch (Exception x)
        {
            // Any failure is logged under the "Home:" tag and the user is sent to /error.
            exception.HandleException("Home:", MethodBase.GetCurrentMethod().Name, x.Message, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    // CaptureSnapshot (scripts/snapshot.js) sends the page's picture here: the PNG, base64, kept as the new task's temporary image
    [System.Web.Services.WebMethod(EnableSession = true)]
    public static void SaveSnapshot(String image)
    {
        HttpContext context = HttpContext.Current;
        // Returns quietly when this session holds no snapshot name, so no file is written.
        if (context.Session["overlaySnapshotName"] == null)
            return;

        // The file is the session name plus .png in the mapped folder. WriteAllBytes overwrites an
        // existing file of that name. Invalid base64 throws FormatException before anything is
        // written.
        String folder = context.Server.MapPath(taskImagePath);
        utils.validateFolder(folder);
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, context.Session["overlaySnapshotName"] + ".png"), Convert.FromBase64String(image));
    }
}
