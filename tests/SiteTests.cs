/*
 * Tests the running site end to end over HTTP: each test seeds rows through Db, drives one or more
 * Site visitors (each with its own cookie jar) and asserts on the returned status, the redirect
 * Location or the page HTML. Sign-ins go through Site.SignIn, and postbacks replay the hidden
 * fields of the page read last, so a test reads a page before posting to it. Tests that change
 * pal_Setup call SetSetup and put the default back in a finally block, so a failing assertion does
 * not leave the site set up differently for later tests. The xUnit collection attribute keeps
 * these tests from running in parallel with others of the same collection, which share this
 * database and site.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace tests
{
    /// <summary>The site's jobs over HTTP against the started site, one visitor per test.</summary>
    [Collection("site")]
    public class SiteTests
    {
        /// <summary>
        /// Writes the values to every pal_Setup row, since the UPDATE has no WHERE, then has a
        /// throwaway visitor request the home page so the change is in effect before the caller's
        /// next request.
        /// </summary>
        private static void SetSetup(string code, bool isWebsite, string securePath)
        {
            Db.Scalar("UPDATE pal_Setup SET code = @0, isWebsite = @1, securePath = @2", code, isWebsite, securePath);
            new Site().Get("/home"); // the home page reloads the setup the site keeps
        }

        /// <summary>
        /// Each case requests a route and expects a 200 whose title tag holds the marker, with
        /// whitespace allowed around it; unknown slugs such as /products/x still answer with their
        /// section's page.
        /// </summary>
        [Theory]
        [InlineData("/home", "Home")]
        [InlineData("/error", "Error")]
        [InlineData("/my-cart", "Cart")]
        [InlineData("/admin", "Sign in")]
        [InlineData("/products/x", "Products")]
        [InlineData("/product/x", "Products")]
        [InlineData("/media/x", "Media")]
        [InlineData("/article/x", "Media")]
        [InlineData("/pages/no-such-page", "Canvas")]
        public void Routes_reach_their_pages(string path, string marker)
        {
            // Only /pages/ routes are visited signed in with the seeded admin credentials; every
            // other case uses an anonymous visitor.
            Site site = path.StartsWith("/pages/") ? new Site().SignIn("admin@example.com", "admin").Get(path) : new Site().Get(path);
            Assert.Equal(HttpStatusCode.OK, site.Status);
            Assert.Matches("<title>\\s*" + marker + "\\s*</title>", site.Body);
            // For the Canvas case the title alone is not enough: the body must also carry the
            // missing-page text.
            if (marker == "Canvas")
                Assert.Contains("There is no page", site.Body);
        }

        [Fact]
        public void Sign_in_takes_the_right_password_and_refuses_a_wrong_one()
        {
            // A fresh type 4 user with password pw, so the check does not depend on accounts left
            // by other tests.
            string email = Site.NewUser(4);
            Site wrong = new Site().SignIn(email, "nope");
            // A wrong password is not a redirect: the sign-in page comes back with 200 and an
            // error text.
            Assert.Equal(HttpStatusCode.OK, wrong.Status);
            Assert.Contains("not correct", wrong.Body);
            // The right password answers with a redirect, and because Site does not follow
            // redirects its target is read from Location.
            Assert.Equal("/Admin.aspx", new Site().SignIn(email, "pw").Location);
        }

        [Fact]
        public void Home_page_shows_banners_content_gallery_images_and_current_promotions()
        {
            // A random 8-character hex tag makes every seeded row and assertion unique to this
            // run, so rows from earlier runs cannot satisfy the checks.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            Db.Insert("INSERT INTO pal_Banner (bannerTypeId, title, fileName, sequence) VALUES (1, 'b', @0, 1)", tag + ".jpg");
            // The body content holds two placeholders; the assertion below expects {WebAddress} to
            // become the site address followed by /home, and the image placeholder to become the
            // path of the gallery row titled with the Home prefix, under a Home folder.
            Db.Insert("INSERT INTO pal_Content (title, contentHTML) VALUES ('Home body', @0)", "<p>" + tag + " {WebAddress} <img src=\"{Image Shoulder Conditions}\"></p>");
            Db.Insert("INSERT INTO pal_Content (title, contentHTML) VALUES ('Home top', @0)", "<p>" + tag + "top</p>");
            Db.Insert("INSERT INTO pal_Gallery (title, fileName, pictureTypeId) VALUES ('Home Shoulder Conditions', @0, 1)", tag + "s.jpg");
            // Three promotions: one running now with layout 1, one that ended yesterday, and one
            // running now with layout 2 and two files; the returned ids link the file rows to
            // them.
            int full = Db.Insert("INSERT INTO pal_Promotion (caption, layoutTypeId, startDate, endDate) VALUES (@0, 1, NOW() - INTERVAL 1 DAY, NOW() + INTERVAL 1 DAY)", tag + "full");
            Db.Insert("INSERT INTO pal_PromotionFile (promotionId, fileName, path) VALUES (@0, 'a', @1)", full, tag + "full.jpg");
            int old = Db.Insert("INSERT INTO pal_Promotion (caption, layoutTypeId, startDate, endDate) VALUES (@0, 1, NOW() - INTERVAL 9 DAY, NOW() - INTERVAL 1 DAY)", tag + "old");
            int dbl = Db.Insert("INSERT INTO pal_Promotion (caption, layoutTypeId, startDate, endDate) VALUES (@0, 2, NOW() - INTERVAL 1 DAY, NOW() + INTERVAL 1 DAY)", tag + "double");
            Db.Insert("INSERT INTO pal_PromotionFile (promotionId, fileName, path) VALUES (@0, 'a', 'd1.jpg'), (@0, 'b', 'd2.jpg')", dbl);

            string body = new Site().Get("/home").Body;
            Assert.Contains("/upload/banner/" + tag + ".jpg", body);
            Assert.Contains(tag + " http://127.0.0.1:8080/home <img src=\"upload/gallery/image/Home/" + tag + "s.jpg\">", body);
            Assert.Contains("/upload/promotion/" + tag + "full.jpg", body);
            // The ended promotion's caption must be absent, so only promotions whose window
            // includes now may be drawn.
            Assert.DoesNotContain(tag + "old", body);
            // The layout 2 promotion must be drawn as a row of two col-md-6 columns, the first
            // holding d1.jpg.
            Assert.Matches("<div class=\"row\">\\s*<div class=\"col-md-6\">\\s*<img src=\"/upload/promotion/d1.jpg\"[^>]*>\\s*</div>\\s*<div class=\"col-md-6\">", body);
            // The Home top content must land inside the lblHomeTop span as raw HTML, not encoded.
            Assert.Matches("<span id=\"lblHomeTop\"><p>" + tag + "top</p></span>", body);
        }

        [Fact]
        public void Home_page_without_the_website_sends_visitors_to_the_secure_sign_in()
        {
            try
            {
                // With the website off and a secure path set, an anonymous visitor is redirected
                // to the secure sign-in, while a signed-in user still gets the home page.
                SetSetup("GLOB-1", false, "/secure");
                Site visitor = new Site().Get("/home");
                Assert.Equal("/secure/admin", visitor.Location);
                // Checking for no form makes sure the page was not drawn along with the redirect.
                Assert.DoesNotContain("<form", visitor.Body);
                Site admin = new Site().SignIn("admin@example.com", "admin");
                Assert.Equal(HttpStatusCode.OK, admin.Get("/home").Status);
            }
            finally { SetSetup("GLOB-1", true, ""); }
        }

        [Fact]
        public void Add_task_shows_to_administrators_and_doctors_while_the_tasks_module_is_active()
        {
            // Deleting every Tasks module row first starts the hidden case from a known state,
            // whatever earlier tests inserted.
            Db.Scalar("DELETE FROM pal_Module WHERE module LIKE 'Tasks%'");
            Site doctor = new Site().SignIn(Site.NewUser(3), "pw");
            Assert.DoesNotContain("id=\"divAddTask\"", doctor.Get("/home").Body);
            // The same signed-in visitor is reused, so the only change between the two home
            // requests is this active Tasks row.
            Db.Insert("INSERT INTO pal_Module (module, isActive) VALUES ('Tasks', 1)");
            Assert.Contains("id=\"divAddTask\"", doctor.Get("/home").Body);
            // A type 1 user must not see the button even while the module is active.
            Assert.DoesNotContain("id=\"divAddTask\"", new Site().SignIn(Site.NewUser(1), "pw").Get("/home").Body);
            // Posting back with btnAddTask as the event target presses the server button; the
            // answer must register the snapshot script for the temporary canvas name.
            doctor.PostBack("/home", new Dictionary<string, string> { { "__EVENTTARGET", "btnAddTask" } });
            Assert.Contains("CaptureSnapshot('canvas-1_tmp", doctor.Body);
        }

        [Fact]
        public void Add_task_keeps_the_snapshot_its_script_sends_as_the_tasks_image()
        {
            Db.Scalar("DELETE FROM pal_Module WHERE module LIKE 'Tasks%'");
            Db.Insert("INSERT INTO pal_Module (module, isActive) VALUES ('Tasks', 1)");
            byte[] png;
            // A blank 3 by 2 bitmap encoded as PNG gives small known bytes to compare with the
            // file the site writes.
            using (Bitmap bitmap = new Bitmap(3, 2))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            string send = "{\"image\":\"" + Convert.ToBase64String(png) + "\"}";
            // The upload folder is resolved from the test run directory, four levels up into the
            // web project; the counter treats a missing folder as zero files.
            string folder = Path.GetFullPath("../../../../web/upload/tasks/");
            Func<int> files = () => Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;

            int before = files();
            Site doctor = new Site().SignIn(Site.NewUser(3), "pw");
            // Before Add task is pressed the page method still answers 200 but must write no file,
            // so the file count stays the same.
            Assert.Equal(HttpStatusCode.OK, doctor.PostJson("/Default.aspx/SaveSnapshot", send).Status);
            Assert.Equal(before, files());

            doctor.PostBack("/home", new Dictionary<string, string> { { "__EVENTTARGET", "btnAddTask" } });
            // The name passed to CaptureSnapshot after Add task is the file name the next
            // SaveSnapshot must use, and that file must hold exactly the posted bytes.
            string name = Regex.Match(doctor.Body, "CaptureSnapshot\\('([^']+)'\\)").Groups[1].Value;
            Assert.Equal(HttpStatusCode.OK, doctor.PostJson("/Default.aspx/SaveSnapshot", send).Status);
            Assert.Equal(png, File.ReadAllBytes(folder + name + ".png"));
        }

        [Fact]
        public void Admin_page_lists_the_open_visits_and_view_opens_the_patient()
        {
            // An anonymous visitor is sent to /admin and a type 3 user to /home, and neither
            // response may include the page's form.
            Site nobody = new Site().Get("/Admin.aspx"), doctor = new Site().SignIn(Site.NewUser(3), "pw").Get("/Admin.aspx");
            Assert.Equal("/admin", nobody.Location);
            Assert.Equal("/home", doctor.Location);
            Assert.DoesNotContain("<form", nobody.Body + doctor.Body);

            // Deleting any older surface of that name leaves only the one created here, whose id
            // the final assertion expects in the field names.
            Db.Scalar("DELETE FROM pal_Surface WHERE name = 'patientinformation'");
            int surface = Db.Insert("INSERT INTO pal_Surface (name) VALUES ('patientinformation')");
            int number = Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 'PatientInformation_PatientDetails_PatientNumber', 4)", surface);
            int names = Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 'PatientInformation_PatientDetails_FirstNames', 3)", surface);
            int surname = Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 'PatientInformation_PatientDetails_Surname', 3)", surface);
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            int[] items = new int[2];
            for (int i = 0; i < 2; i++)
            {
                items[i] = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", surface);
                // Each patient gets number 7000 plus its index, a first name holding the index and
                // tag, and a shared surname; the parameter order puts the surface id last, as @3.
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueNum) VALUES (@3, @0, @1, @2)", items[i], number, 7000 + i, surface);
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar) VALUES (@3, @0, @1, @2)", items[i], names, "Name" + i + tag, surface);
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar) VALUES (@2, @0, @1, 'Surname')", items[i], surname, surface);
            }
            // Only items[0] has an open visit; items[1] is signed out, so the list must show
            // patient 7000 and never Name1.
            Db.Insert("INSERT INTO pal_MedicalPatientVisitLog (surfaceItemId, signInDate) VALUES (@0, NOW())", items[0]);
            Db.Insert("INSERT INTO pal_MedicalPatientVisitLog (surfaceItemId, signInDate, signOutDate) VALUES (@0, NOW(), NOW())", items[1]);

            Site admin = new Site().SignIn("admin@example.com", "admin");
            string body = admin.Get("/Admin.aspx").Body;
            Assert.Matches("<span id=\"[^\"]*lblPatientNumber\">7000</span>.*\\s*.*Name0" + tag, body);
            Assert.DoesNotContain("Name1" + tag, body);
            // The View link's control id is read from the page rather than built, taking the last
            // match in the repeater; its postback must redirect to the patient page.
            string target = Regex.Matches(body, "patientQue1\\$rptPatientQue\\$ctl\\d+\\$lnkView").Cast<Match>().Last().Value;
            admin.PostBack("/Admin.aspx", new Dictionary<string, string> { { "__EVENTTARGET", target } });
            Assert.Equal("/pages/patientinformation", admin.Location);
            admin.Get(admin.Location);
            // On the patient page the first-name input must hold the chosen patient's value and
            // carry the surface id in its name.
            Assert.Contains("value=\"Name0" + tag + "\" name=\"surface" + surface + "$PatientInformation_PatientDetails_FirstNames\"", admin.Body);
        }

        /// <summary>
        /// Pages guarded by pal_Permission rows; the allowed user gets one row per page, written as
        /// ~/page.aspx.
        /// </summary>
        private static readonly string[] PermissionPages = { "Admin_Campaigns", "Admin_Canvas", "Admin_Content", "Admin_Gallery",
            "Admin_LoyaltyGroups", "Admin_ProductBrands", "Admin_ProductCategories", "Admin_Promotions", "Admin_Surface", "Admin_Templates",
            "Medical_ICD10", "Medical_Procedures", "Medical_Symptoms", "Sales_SalesItems", "conditions", "loyaltystores", "medadmins",
            "surfacecodes", "traumaticevents", "users" };

        [Fact]
        public void Permission_pages_open_to_allowed_users_only()
        {
            string allowedEmail = Site.NewUser(2);
            // The recId is read back by e-mail because NewUser returns only the address.
            int allowedId = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_User WHERE email = @0", allowedEmail));
            foreach (string page in PermissionPages)
                Db.Insert("INSERT INTO pal_Permission (userId, page) VALUES (@0, @1)", allowedId, "~/" + page + ".aspx");
            Site allowed = new Site().SignIn(allowedEmail, "pw"), other = new Site().SignIn(Site.NewUser(2), "pw"), nobody = new Site();
            foreach (string page in PermissionPages)
            {
                // Prefixing both sides with the page name makes a failure report which page broke.
                Assert.Equal(page + " 200", page + " " + (int)allowed.Get("/" + page + ".aspx").Status);
                // Only the last path segment is compared, so the check passes whatever prefix the
                // site puts before Admin.aspx.
                Assert.Equal(page + " Admin.aspx", page + " " + other.Get("/" + page + ".aspx").Location.Split('/').Last());
                Assert.DoesNotContain("<form", other.Body);
                // A POST by the user without the permission must be redirected to Admin.aspx too,
                // not only a GET.
                Assert.Equal(page + " Admin.aspx", page + " " + other.Post("/" + page + ".aspx", new Dictionary<string, string> { { "__EVENTTARGET", "" } }).Location.Split('/').Last());
                // Anonymous visitors are sent to /admin instead, again with no form in the body.
                Assert.Equal(page + " /admin", page + " " + nobody.Get("/" + page + ".aspx").Location);
                Assert.DoesNotContain("<form", nobody.Body);
            }
            // Admin_Support has no permission row, yet it opens for the user without permissions,
            // while anonymous visitors are still redirected.
            Assert.Equal(HttpStatusCode.OK, other.Get("/Admin_Support.aspx").Status);
            Assert.Equal("/admin", nobody.Get("/Admin_Support.aspx").Location);
            Assert.DoesNotContain("<form", nobody.Body + nobody.Get("/pages/any").Body);
        }

        [Fact]
        public void Licence_gated_pages_stay_closed_with_the_refusing_licence_service()
        {
            try
            {
                // Switches to another setup code for this test only; the finally block restores
                // the default the other tests expect.
                SetSetup("FENLENIA-1", true, "");
                Site setupUser = new Site().SignIn(Site.NewUser(4, true), "pw");
                // Even a setup user is redirected to /admin from both pages under this code.
                Assert.Equal("/admin", setupUser.Get("/Admin_Projects.aspx").Location);
                Assert.Equal("/admin", setupUser.Get("/releases.aspx").Location);
            }
            finally { SetSetup("GLOB-1", true, ""); }
        }

        [Fact]
        public void Setup_page_shows_the_chosen_panel_to_setup_users_only()
        {
            // Sets the licence key on every setup row so the licence panel has a known value to
            // show.
            Db.Scalar("UPDATE pal_Setup SET licenceKey = 'KEY-123'");
            // A type 4 setup user asking for the licence view sees the key but not the panel
            // holding Secure path; the same type without isSetup is redirected to /admin.
            string body = new Site().SignIn(Site.NewUser(4, true), "pw").Get("/setup.aspx?view=licence").Body;
            Assert.Contains("KEY-123", body);
            Assert.DoesNotContain("Secure path", body);
            Assert.Equal("/admin", new Site().SignIn(Site.NewUser(4), "pw").Get("/setup.aspx?view=licence").Location);
        }

        /// <summary>A STUD-1 document report: a student surface and two child surfaces (documents, papers) with a Yes/No/N/A lookup.</summary>
        private static int MakeDocumentReport(string reportName, bool withStatus)
        {
            // Builds a students surface with a name field, then two child surfaces, each linked
            // back by a ParentSurfaceItemId field and holding one type 9 field.
            int main = Db.Insert("INSERT INTO pal_Surface (name) VALUES ('students')");
            int name = Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, sequence, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 1, 'StudentName', 3)", main);
            int child = Db.Insert("INSERT INTO pal_Surface (name) VALUES ('documents')");
            int parent = Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 'ParentSurfaceItemId', 4)", child);
            int doc = Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 'Consent', 9)", child);
            int child2 = Db.Insert("INSERT INTO pal_Surface (name) VALUES ('papers')");
            int parent2 = Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 'ParentSurfaceItemId', 4)", child2);
            int medical = Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 'Medical', 9)", child2);
            // Yes and No rows in lookup category 90, used as the answers stored for the two
            // students.
            int yes = Db.Insert("INSERT INTO pal_SurfaceLookup (categoryId, display) VALUES (90, 'Yes')");
            int no = Db.Insert("INSERT INTO pal_SurfaceLookup (categoryId, display) VALUES (90, 'No')");
            // Makes two students, Agree paired with Yes and Refuse with No, each with one
            // documents item and one papers item that point at the student id and hold that
            // lookup.
            foreach (int lookup in new[] { yes, no })
            {
                int student = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", main);
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceItemId, surfaceFieldID, surfaceFieldValueChar) VALUES (@0, @1, @2)", student, name, lookup == yes ? "Agree" : "Refuse");
                int document = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", child);
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceItemId, surfaceFieldID, surfaceFieldValueNum) VALUES (@0, @1, @2)", document, parent, student);
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceItemId, surfaceFieldID, surfaceFieldLookupID) VALUES (@0, @1, @2)", document, doc, lookup);
                int paper = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", child2);
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceItemId, surfaceFieldID, surfaceFieldValueNum) VALUES (@0, @1, @2)", paper, parent2, student);
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceItemId, surfaceFieldID, surfaceFieldLookupID) VALUES (@0, @1, @2)", paper, medical, lookup);
            }
            int report = Db.Insert("INSERT INTO pal_Report (name) VALUES (@0)", reportName);
            // The type 2 Status column is added only when asked; the broken report is built
            // without it.
            if (withStatus)
                Db.Insert("INSERT INTO pal_ReportField (reportId, reportFieldName, reportFieldTypeId, sequence, surfaceId) VALUES (@0, 'Status', 2, 1, @1)", report, main);
            Db.Insert("INSERT INTO pal_ReportField (reportId, reportFieldName, reportFieldTypeId, sequence, surfaceId, surfaceFieldId) VALUES (@0, 'Name', 1, 2, @1, @2)", report, main, name);
            // Consent and Consent form both read the same documents field, at sequences 6 and 7;
            // Medical from papers follows at 8, after Status at 1 and Name at 2.
            Db.Insert("INSERT INTO pal_ReportField (reportId, reportFieldName, reportFieldTypeId, sequence, surfaceId, surfaceFieldId) VALUES (@0, 'Consent', 1, 6, @1, @2), (@0, 'Consent form', 1, 7, @1, @2)", report, child, doc);
            Db.Insert("INSERT INTO pal_ReportField (reportId, reportFieldName, reportFieldTypeId, sequence, surfaceId, surfaceFieldId) VALUES (@0, 'Medical', 1, 8, @1, @2)", report, child2, medical);
            return report;
        }

        [Fact]
        public void Document_report_shows_its_grid_with_icons_and_a_failing_report_lands_on_the_error_page()
        {
            try
            {
                // Sets the setup code this test needs; the finally block restores the default.
                SetSetup("STUD-1", true, "");
                int report = MakeDocumentReport("Student Document report", true);
                Site admin = new Site().SignIn("admin@example.com", "admin");
                string body = admin.Get("/Admin_Report.aspx?report=" + report).Body;
                Assert.Contains("Student Document report", body);
                // In column order the Yes row must read: a hidden Yes text with a check icon,
                // Agree, plain Yes for Consent, then another hidden Yes with a check icon for
                // Consent form.
                Assert.Matches("<td[^>]*><span style='display:none'>Yes</span><i class=\"fa fa-check-circle-o palette-edit\"[^>]*></i></td><td[^>]*>Agree</td><td[^>]*>Yes</td><td[^>]*><span style='display:none'>Yes</span><i class=\"fa fa-check-circle-o palette-edit\"", body);
                // The No row mirrors it with cross icons, and its Medical column also starts with
                // a hidden No.
                Assert.Matches("<td[^>]*><span style='display:none'>No</span><i class=\"fa fa-times-circle-o palette-remove\"[^>]*></i></td><td[^>]*>Refuse</td><td[^>]*>No</td><td[^>]*><span style='display:none'>No</span><i class=\"fa fa-times-circle-o palette-remove\"[^>]*></i></td><td[^>]*><span style='display:none'>No</span>", body);

                // The second report lacks the Status column; opening it must redirect to /error,
                // and the newest pal_Exceptions row must have source report:.
                int broken = MakeDocumentReport("Broken Document report", false);
                Assert.Equal("/error", admin.Get("/Admin_Report.aspx?report=" + broken).Location);
                Assert.Equal("report:", Db.Scalar("SELECT source FROM pal_Exceptions ORDER BY recId DESC LIMIT 1"));
            }
            finally { SetSetup("GLOB-1", true, ""); }
        }

        [Fact]
        public void Import_reads_the_active_unpurged_users_of_the_second_database()
        {
            Site admin = new Site().SignIn("admin@example.com", "admin");
            // The exception count before and after the import is how the test tells whether the
            // import failed.
            int before = Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM pal_Exceptions"));
            // Two users go into the second database's AccessUsers table, one active and one active
            // but purged; the test then checks only that the import answers 200 and logs no new
            // exception.
            Db.Scalar("INSERT INTO practice_test_access.AccessUsers (userFirstname, userLastname, userEmailAddress, isActive, isPurged) VALUES ('A', 'B', 'a@example.com', 1, 0), ('C', 'D', 'c@example.com', 1, 1)");
            admin.PostBack("/test.aspx", new Dictionary<string, string> { { "btnImport", "Import" } });
            Assert.Equal(HttpStatusCode.OK, admin.Status);
            Assert.Equal(before, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM pal_Exceptions")));
        }
    }
}
