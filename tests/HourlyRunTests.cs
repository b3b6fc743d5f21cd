/*
 * Tests the hourly run of Global.asax by hosting a temporary copy of the site in its own ASP.NET
 * application domain, with rewritten settings, and letting the cache's own timer fire the run's
 * callback. The service at Switch holds the responses posted for practice GLOB-1, and Pending
 * reads back those still held. The front server's access log shows when the run has finished,
 * because the run ends with a POST to /home. Each test first seeds rows through Db and the switch,
 * then checks the recorded responses, the pending queue and the mail files.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Xml.Linq;
using Xunit;

namespace tests
{
    /// <summary>The hourly run of Global.asax: armed by a request, fired as the cache's timer fires it, by an item that expires.</summary>
    [Collection("site")]
    public class HourlyRunTests
    {
        /// <summary>
        /// The tests post responses here and read back those still pending; the switch-offline case
        /// uses a different port instead.
        /// </summary>
        private const string Switch = "http://127.0.0.1:9102/";
        /// <summary>
        /// This is written into the copied web.config as the pickup directory, so every mail the
        /// run sends lands here as a file.
        /// </summary>
        private const string MailFolder = "/tmp/practice-mail-test";

        /// <summary>
        /// An empty string means the run has collected every response that was held for GLOB-1.
        /// </summary>
        private static string Pending()
        {
            using (WebClient wc = new WebClient())
                return wc.DownloadString(Switch + "responses?practice=GLOB-1");
        }

        /// <summary>
        /// Hosts a copy of the site whose web.config carries these settings, arms the timer with the callback that
        /// AddItemToCache makes on an item that expires in a second, lets the cache's own timer fire it, waits for the run's
        /// self-request, then returns whether the next request armed the timer again; with again, also whether the run came
        /// once more when the next item expired with no request after it.
        /// </summary>
        private static bool ArmAndFire(string responses, string service, string hour, bool again = false)
        {
            // A fresh folder per call keeps hosts apart; the finally below deletes it.
            string site = Path.Combine(Path.GetTempPath(), "hourly-" + Guid.NewGuid().ToString("N"));
            string web = Path.GetFullPath("../../../../web");
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // The test's binaries go into bin so that the new host can load Runner.
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(f, Path.Combine(site, "bin", Path.GetFileName(f)));
            File.Copy(Path.Combine(web, "Global.asax"), Path.Combine(site, "Global.asax"));
            File.Copy(Path.Combine(web, "connections.config"), Path.Combine(site, "connections.config"));
            XDocument config = XDocument.Load(Path.Combine(web, "web.config"));
            // Only elements that carry a key are rewritten; every other setting keeps the site's
            // value.
            foreach (XElement add in config.Descendants("add").Where(a => a.Attribute("key") != null))
            {
                string key = (string)add.Attribute("key");
                if (key == "MediSwitchResponses") add.SetAttributeValue("value", responses);
                if (key == "MediSwitchService") add.SetAttributeValue("value", service);
                if (key == "loyaltyEmailHour") add.SetAttributeValue("value", hour);
            }
            // Single throws unless the config has exactly one such element.
            config.Descendants("specifiedPickupDirectory").Single().SetAttributeValue("pickupDirectoryLocation", MailFolder);
            config.Save(Path.Combine(site, "web.config"));
            // The runner lives in the hosted site's domain, so its ArmAndFire runs inside that
            // site.
            Runner runner = (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", site);
            try { return runner.ArmAndFire(Path.GetFullPath("../../../../run/nginx/access.log"), again); }
            finally { Directory.Delete(site, true); }
        }

        public class Runner : MarshalByRefObject
        {
            public bool ArmAndFire(string accessLog, bool again)
            {
                // Only text appended after this length is searched, so self-requests from earlier
                // runs are not counted.
                long logLength = new FileInfo(accessLog).Length;
                // the run ends with its self-request
                Func<bool> selfRequested = () => SpinWait.SpinUntil(() =>
                {
                    Thread.Sleep(100);
                    // ReadWrite sharing lets the file open while the server is still writing it.
                    using (FileStream log = new FileStream(accessLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        log.Seek(logLength, SeekOrigin.Begin);
                        return new StreamReader(log).ReadToEnd().Contains("\"POST /home ");
                    }
                }, TimeSpan.FromSeconds(90));
                // With the key taken, AddItemToCache only makes its callback; that callback goes on an item that expires
                // in a second, so the cache's timer fires it as it fires the hourly one.
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("home", "", new StringWriter()));
                HttpRuntime.Cache.Insert("Key", "");
                ASP.global_asax app = new ASP.global_asax();
                app.AddItemToCache(null, EventArgs.Empty);
                HttpContext.Current = null;
                // The private field that AddItemToCache has just set is read by reflection, so the
                // test arms the timer with the site's own callback.
                CacheItemRemovedCallback onRemove = (CacheItemRemovedCallback)typeof(ASP.global_asax).GetField("onRemove", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
                // The item expires one second from now, and its removal calls the site's callback.
                HttpRuntime.Cache.Insert("Key", "Value", null, DateTime.Now.AddSeconds(1), Cache.NoSlidingExpiration, CacheItemPriority.AboveNormal, onRemove);
                HttpRuntime.ProcessRequest(new SimpleWorkerRequest("home", "", new StringWriter()));
                Assert.True(selfRequested());
                HttpRuntime.ProcessRequest(new SimpleWorkerRequest("home", "", new StringWriter()));
                // The expired item is gone, so a Key found here must have been put back by this
                // request.
                bool armed = HttpRuntime.Cache["Key"] != null;
                if (!again) return armed;
                // the next item expires with no request to read it
                logLength = new FileInfo(accessLog).Length;
                // No request follows this insert, so a second run can only be set off by the
                // expiry itself.
                HttpRuntime.Cache.Insert("Key", "Value", null, DateTime.Now.AddSeconds(1), Cache.NoSlidingExpiration, CacheItemPriority.AboveNormal, onRemove);
                return armed && selfRequested();
            }
        }

        [Fact]
        public void Hourly_run_records_delayed_responses_once_mails_each_loyalty_member_and_asks_the_site_to_arm_it_again()
        {
            // The tag keeps this run's rows and mails apart from those of earlier runs on the
            // shared database.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            using (WebClient wc = new WebClient())
                wc.UploadString(Switch + "responses?practice=GLOB-1", "claim " + tag);
            // Two active members share one address and an inactive member has another; the checks
            // below expect one mail to the shared address and none to the inactive member.
            Db.Insert("INSERT INTO pal_LoyaltyMember (name, email, isActive) VALUES ('Ann', @0, 1), ('Ann again', @0, 1), ('Gone', @1, 0)", tag + "@example.com", tag + "x@example.com");
            Directory.CreateDirectory(MailFolder);
            foreach (string f in Directory.GetFiles(MailFolder)) File.Delete(f);
            // The current hour is passed, so the loyalty mails fall due in this run.
            Assert.True(ArmAndFire("1", Switch, DateTime.Now.Hour.ToString()));

            // Exactly one row shows the held response was recorded once.
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM pal_MediSwitchResponse WHERE response = @0", "claim " + tag)));
            Assert.Equal("", Pending());
            string[] mails = Directory.GetFiles(MailFolder).Select(File.ReadAllText).ToArray();
            Assert.Single(mails.Where(m => m.Contains(tag + "@example.com")));
            Assert.DoesNotContain(mails, m => m.Contains(tag + "x@example.com"));
        }

        [Fact]
        public void Hourly_run_comes_again_on_the_next_expiry_with_no_request_between()
        {
            // With recording off and hour "x", only the run's return on the second expiry is
            // checked.
            Assert.True(ArmAndFire("0", Switch, "x", again: true));
        }

        [Fact]
        public void Hourly_run_does_nothing_when_turned_off_out_of_hour_or_with_the_switch_offline()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            using (WebClient wc = new WebClient())
                wc.UploadString(Switch + "responses?practice=GLOB-1", "held " + tag);
            Db.Insert("INSERT INTO pal_LoyaltyMember (name, email, isActive) VALUES ('Ben', @0, 1)", tag + "@example.com");
            Directory.CreateDirectory(MailFolder);
            // This passes the next hour, wrapping 23 to 0.
            ArmAndFire("0", Switch, ((DateTime.Now.Hour + 1) % 24).ToString());
            // The tests run no switch on this port, so it stands for the switch being offline.
            ArmAndFire("1", "http://127.0.0.1:9199/", "x");
            Assert.Contains("held " + tag, Pending());
            Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM pal_MediSwitchResponse WHERE response = @0", "held " + tag)));
            Assert.DoesNotContain(Directory.GetFiles(MailFolder).Select(File.ReadAllText), m => m.Contains(tag));
            // With the switch reachable and recording on, the response that was held is finally
            // collected.
            ArmAndFire("1", Switch, "x");
            Assert.Equal("", Pending());
        }
    }
}
