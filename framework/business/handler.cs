/*
 * Gathers helpers that pages share: the setup row kept in the application cache, the signed-in
 * user and its page permissions, an HTML carousel built from banner rows, and a licence lookup
 * over HTTP. Every database read goes through xData.GetTypedByCriteriaSpecific with the prefix
 * pal_, so criteria are comma-separated field and value lists matched by position. The cached
 * setup is shared by the whole process and is read again only when a caller passes reload or the
 * entry has gone from the cache. The user lives in the session under the key user.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using framework_library;

namespace framework_business
{
    public static class handler
    {
        /// <summary>The practice's setup row, kept in the cache until a caller asks to reload it.</summary>
        public static oSetup ReturnSetup(bool reload)
        {
            // The as cast yields null both when nothing is cached and when the entry holds another
            // type, so either case falls through to a fresh read.
            oSetup setup = HttpRuntime.Cache["setup"] as oSetup;
            if (setup == null || reload)
            {
                setup = new oSetup();
                // An empty field list selects every row, ordered by recId, and the loop keeps only
                // the first, so the lowest recId wins. An empty table leaves the blank oSetup,
                // which is cached and returned like a real row until a reload.
                foreach (oSetup s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSetup), "", "", "recId", "pal_", false))
                {
                    setup = s;
                    break;
                }
                // The cache indexer stores the row with no expiry, so it stays until the runtime
                // evicts it or a reload replaces it.
                HttpRuntime.Cache["setup"] = setup;
            }
            return setup;
        }

        /// <summary>The signed-in user, else a new (anonymous) one.</summary>
        public static oUser ReturnUser()
        {
            // The session is read only after verifySession has confirmed the key. The fallback new
            // oUser has recId 0.
            if (utils.verifySession("user"))
                return (oUser)HttpContext.Current.Session["user"];
            return new oUser();
        }

        /// <summary>Whether the signed-in user may open the page at that app-relative path.</summary>
        public static bool ValidatePermission(string page)
        {
            if (!utils.verifySession("user"))
                return false;
            // userId and page are both matched by equality, so page must be the exact stored path.
            // For user 7 and page home.aspx the values passed are "7,home.aspx". Because values
            // are split on commas, page must not contain one.
            return xData.GetTypedByCriteriaSpecific("recId", typeof(oPermission), "userId,page", ReturnUser().recId + "," + page, "", "pal_", false).Count > 0;
        }

        /// <summary>A carousel of the active banners of that type, in sequence order.</summary>
        public static string ReturnBannerCarousel(int bannerTypeId, string id, bool showCaptions, bool showIndicators, bool showControls)
        {
            // With bannerTypeId 1 the values are "1,1". The isActive value "1" becomes true in
            // SQLHelper.ConvertValue, and the rows come back sorted by sequence.
            ArrayList banners = xData.GetTypedByCriteriaSpecific("recId", typeof(oBanner), "bannerTypeId,isActive", bannerTypeId + ",1", "sequence", "pal_", false);
            // With no active banners the result is an empty string, so the caller renders no
            // carousel markup at all.
            if (banners.Count == 0)
                return "";
            StringBuilder html = new StringBuilder();
            // The markup follows Bootstrap carousel classes and data attributes. id ties the
            // indicators and the arrow links to this div, so each carousel on a page needs its own
            // id.
            html.AppendLine("<div id=\"" + id + "\" class=\"carousel slide\" data-ride=\"carousel\">");
            if (showIndicators)
            {
                html.AppendLine("<ol class=\"carousel-indicators\">");
                // There is one indicator per banner, and index i matches the slide order below.
                // Only the first indicator starts active.
                for (int i = 0; i < banners.Count; i++)
                    html.AppendLine("<li data-target=\"#" + id + "\" data-slide-to=\"" + i + "\"" + (i == 0 ? " class=\"active\"" : "") + "></li>");
                html.AppendLine("</ol>");
            }
            html.AppendLine("<div class=\"carousel-inner\" role=\"listbox\">");
            for (int i = 0; i < banners.Count; i++)
            {
                oBanner b = (oBanner)banners[i];
                // The first slide is marked active because the Bootstrap carousel shows no slide
                // at load without one.
                html.AppendLine("<div class=\"item" + (i == 0 ? " active" : "") + "\">");
                // The image path is /upload/banner/ plus the stored file name. File name and title
                // are attribute-encoded before they go into the tag.
                string img = "<img src=\"/upload/banner/" + HttpUtility.HtmlAttributeEncode(b.fileName) + "\" alt=\"" + HttpUtility.HtmlAttributeEncode(b.title) + "\">";
                // An empty link leaves the image bare; otherwise the image is wrapped in an anchor
                // to the encoded link.
                html.AppendLine(b.link != "" ? "<a href=\"" + HttpUtility.HtmlAttributeEncode(b.link) + "\">" + img + "</a>" : img);
                if (showCaptions)
                    html.AppendLine("<div class=\"carousel-caption\">" + HttpUtility.HtmlEncode(b.title) + "</div>");
                html.AppendLine("</div>");
            }
            html.AppendLine("</div>");
            // The previous and next arrows both point at the same id as the indicators.
            if (showControls)
            {
                html.AppendLine("<a class=\"left carousel-control\" href=\"#" + id + "\" role=\"button\" data-slide=\"prev\"><span class=\"glyphicon glyphicon-chevron-left\"></span></a>");
                html.AppendLine("<a class=\"right carousel-control\" href=\"#" + id + "\" role=\"button\" data-slide=\"next\"><span class=\"glyphicon glyphicon-chevron-right\"></span></a>");
            }
            html.AppendLine("</div>");
            return html.ToString();
        }
    }

    /// <summary>
    /// Holds only the customer code the licence service returned; an empty code means no customer.
    /// </summary>
    public class licence
    {
        public string customerCode = "";
    }

    /// <summary>Asks the licence service (appSetting "LicenceService") whom a licence key belongs to.</summary>
    public static class licenceHandler
    {
        /// <summary>The licence of that key; a refused or unreachable check gives a licence of no customer.</summary>
        public static licence GetLicence(string licenceKey)
        {
            licence l = new licence();
            try
            {
                // Calls the URL from appSetting LicenceService with the key as an escaped query
                // value, sending a null key as empty. The trimmed response body is taken as the
                // customer code.
                using (System.Net.WebClient wc = new System.Net.WebClient())
                    l.customerCode = wc.DownloadString(System.Configuration.ConfigurationManager.AppSettings["LicenceService"] + "?key=" + Uri.EscapeDataString(licenceKey ?? "")).Trim();
            }
            catch (System.Net.WebException) { }
            // Only WebException is caught, which covers refused connections, unreachable hosts and
            // error statuses; any other exception reaches the caller.
            return l;
        }
    }
}
