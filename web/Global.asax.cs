using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Routing;
using System.Diagnostics;
using System.Configuration;
using System.Net;

namespace ASP {
    public class global_asax : HttpApplication {
        private static System.Web.Caching.CacheItemRemovedReason reason;
        private System.Web.Caching.CacheItemRemovedCallback onRemove;

        private const string DummyCacheItemKey = "Key";
        /// <summary>
        /// Static, so the guard is shared by every HttpApplication instance in the app domain
        /// rather than held per instance.
        /// </summary>
        private static bool processResponseActive = false;    //this is to block triggering multiple time in the same second
        private static bool processLoyaltyResponseActive = false;    //this is to block triggering multiple time in the same second
        /// <summary>
        /// Mono's cache timer fires only for the first timed item; an item added after it has run expires only when it is
        /// read. Reading the key each minute lets the hourly item expire on time with no visitor.
        /// </summary>
        private static System.Threading.Timer cacheReader;

        private void Application_Start(object sender, EventArgs e) {
            // The flags are static, so they are reset on each start of the app domain.
            processResponseActive = false;
            processLoyaltyResponseActive = false;

            RegisterRoutes(RouteTable.Routes);
            // The first cache timer is armed once at startup; after that each run relies on the
            // self-request to arm the next one.
            AddItemToCache(sender, e);
            cacheReader = new System.Threading.Timer(_ => HttpRuntime.Cache.Get(DummyCacheItemKey), null, 60000, 60000);
        }

        private void RegisterRoutes(RouteCollection routes) {
            // Ignore rules come first so handler requests such as ChartImg.axd never reach the
            // page routes.
            routes.Ignore("{resource}.axd/{*pathInfo}");
            routes.Ignore("{*pathInfo}", new { pathInfo = "^.*(ChartImg.axd)$" });

            routes.MapPageRoute("home", "home", "~/Default.aspx");
            routes.MapPageRoute("search", "search", "~/Search.aspx");
            routes.MapPageRoute("error", "error", "~/Error.aspx");
            routes.MapPageRoute("my cart", "my-cart", "~/Cart.aspx");
            routes.MapPageRoute("password reset", "reset-me", "~/Reset.aspx");
            routes.MapPageRoute("unsubscribe", "unsubscribe-me", "~/Unsubscribe.aspx");
            routes.MapPageRoute("Canvas Page", "pages/{canvas-title}", "~/Canvas.aspx");
            // Same page as the single-segment canvas route, with one more segment for the setup
            // view.
            routes.MapPageRoute("Company Setup Page", "pages/{canvas-title}/{setup-view}", "~/Canvas.aspx");
            routes.MapPageRoute("Product Category Page", "products/{product-category}", "~/Products.aspx");
            routes.MapPageRoute("Product Specific Page", "product/{product-name}", "~/Products.aspx");
            routes.MapPageRoute("Media Category Page", "media/{media-category}", "~/Media.aspx");
            routes.MapPageRoute("Media Specific Page", "article/{media-article}", "~/Media.aspx");
            routes.MapPageRoute("Administration", "admin", "~/Admin_SignIn.aspx");

        }
        private void Application_BeginRequest(object sender, EventArgs e) {
            // Each request, the hourly self-request among them, arms the timer again once it has run.
            AddItemToCache(sender, e);
        }

        private void Application_End(object sender, EventArgs e) {
            // Code that runs on application shutdown

        }

        private void Application_Error(object sender, EventArgs e) {
            // Code that runs when an unhandled error occurs

        }

        private void Session_Start(object sender, EventArgs e) {
            // Code that runs when a new session is started
        }

        private void Session_End(object sender, EventArgs e) {
            // Code that runs when a session ends. 
            // Note: The Session_End event is raised only when the sessionstate mode
            // is set to InProc in the Web.config file. If session mode is set to StateServer 
            // or SQLServer, the event is not raised
        }
        #region appRestart
        //hourly run: claims-switch responses, loyalty mail, then a request to the site itself
        public void RemovedCallback(string k, object v, System.Web.Caching.CacheItemRemovedReason r) {
            reason = r;

            // Scheduled work runs only when no debugger is attached; otherwise the callback does
            // nothing, not even the self-request.
            if (!Debugger.IsAttached) { //trying to avoid performing this in local enviroment
                if (!processResponseActive) {   //trying to block multiple triggers in 1sec.
                    try {
                        // A missing setting or "0" turns delayed response processing off; any
                        // other value turns it on.
                        if (ConfigurationManager.AppSettings["MediSwitchResponses"] != null && ConfigurationManager.AppSettings["MediSwitchResponses"] != "0") {
                            processResponseActive = true;   //trying to block multiple triggers in 1sec.
                            MediSwitch mediSwitch = new MediSwitch();

							// Delayed responses are processed only while the switch service
							// reports itself online; otherwise they wait for a later run.
							if( mediSwitch.isOnline() ) {   //checking online status
								mediSwitch.ProcessDelayed();
							}
                        }
                    }
                    catch { }
                    finally {
                        // Cleared in finally so a failed run cannot leave the flag set and block
                        // every later run.
                        processResponseActive = false;
                    }
                }

                if (!processLoyaltyResponseActive) { //trying to block multiple triggers in 1sec.
                    if (ConfigurationManager.AppSettings["loyaltyEmail"] != null && ConfigurationManager.AppSettings["loyaltyEmail"] != "0") {
                        try {
                            if (ConfigurationManager.AppSettings["loyaltyEmailHour"] != null) {
                                // Local server time. Since the timer fires about once an hour, a
                                // setting of 9 sends mail only on the run that lands between 09:00
                                // and 09:59.
                                int currentHour = DateTime.Now.Hour;

                                // A non-numeric hour throws here and is swallowed below, so no
                                // loyalty mail is sent.
                                int dueHour = Convert.ToInt32(ConfigurationManager.AppSettings["loyaltyEmailHour"]);

                                if (currentHour == dueHour) {
                                    processLoyaltyResponseActive = true;
                                    Loyalty loyalty = new Loyalty();
                                    loyalty.SendLoyaltyMembers();
                                }


                            }
                        }
                        catch { }
                        finally {
                            processLoyaltyResponseActive = false;
                        }
                    }
                }
                WebClient wc = new WebClient();
                try {
                    // Posting to the site's own configured address serves a request, so the
                    // application stays loaded and can arm the cache timer again; a missing or
                    // unreachable address is swallowed.
                    wc.UploadString(ConfigurationManager.AppSettings["WebAddy"], string.Empty);
                }
                catch (Exception) { }
                finally {
                    wc.Dispose();
                }

            }
        }

        /// <summary>
        /// Arms the hourly timer by adding an item that expires 60 minutes out; its removal fires
        /// RemovedCallback. Nothing is added if the key is already cached, so at most one timer
        /// runs per cache.
        /// </summary>
        public void AddItemToCache(object sender, EventArgs e) {
            // Mono calls this for an expired item while it holds the cache's lock, so the run goes to the thread pool:
            // there it can read the cache, and the site can serve its self-request.
            onRemove = (k, v, r) => System.Threading.ThreadPool.QueueUserWorkItem(_ => RemovedCallback(k, v, r));
            if (HttpContext.Current.Cache[DummyCacheItemKey] == null) {
                HttpContext.Current.Cache.Add(
                DummyCacheItemKey, // Key 
                "Value", // Value 
                null, // File Dependency 
                DateTime.Now.AddMinutes(60), // Time at which the item is expired 
                System.Web.Caching.Cache.NoSlidingExpiration, // Sliding expiry time 
                System.Web.Caching.CacheItemPriority.AboveNormal, // Item priority 
                onRemove); // This is a delegate that is fired when the item has been 
                // removed from the cache
            }
        }
        #endregion
    }
}
