/*
 * Tests surface pages of the running site through TestSurface, which gives a surface's id, page
 * path, control prefix and a Site visitor. Each test adds fields by type id with option pairs,
 * seeds items and field data straight into the database, then posts to the surface page and
 * asserts on the HTML, the redirect or the stored rows. The helpers build shared shapes: Values
 * turns alternating names and values into a post dictionary, Family builds a parent surface whose
 * grid lists a child surface, Item inserts a child linked to a parent, and Action reuses or
 * creates a named action. Most tests read the page, press btnNew or a row command, then post field
 * values with a button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using framework_library;
using Xunit;

namespace tests
{
    /// <summary>Child surfaces, calculated fields, show/hide, modules, uploads, wizard, attachments, notes, mail and field tools.</summary>
    [Collection("site")]
    public class SurfaceFeatureTests
    {
        /// <summary>
        /// An empty field set shared by the tests, for posts that only press a button.
        /// </summary>
        private static readonly Dictionary<string, string> None = new Dictionary<string, string>();

        /// <summary>
        /// Reads the arguments as name, value pairs: Values("A", "1", "B", "2") gives {A: 1, B: 2};
        /// a repeated name keeps its last value, and an odd count throws once pairs[i + 1] runs
        /// past the end.
        /// </summary>
        private static Dictionary<string, string> Values(params string[] pairs)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                values[pairs[i]] = pairs[i + 1];
            return values;
        }

        /// <summary>A parent surface whose group holds a child grid of a child surface (ParentSurfaceItemId, KidName).</summary>
        private static TestSurface Family(out TestSurface child, params object[] gridColumns)
        {
            // The child holds the ParentSurfaceItemId link field (type 4) and a KidName text field
            // (type 3).
            child = new TestSurface();
            child.Field("ParentSurfaceItemId", 4);
            child.Field("KidName", 3);
            TestSurface parent = new TestSurface();
            parent.Field("PName", 3);
            int group = parent.Field("Grp", 2);
            // The type 11 grid field sits under the group field and names the child surface; any
            // gridColumns pairs go after those options, e.g. "defaultToCurrent", 1.
            parent.Field("Kids", 11, new object[] { "parentId", group, "relationalSurface", child.Name }.Concat(gridColumns).ToArray());
            return parent;
        }

        private static int Item(TestSurface s, int parent, string kidName)
        {
            // Inserts the item, then one data row per field through INSERT ... SELECT, which finds
            // the field's recId by name so callers need no field ids; the column name from f[1] is
            // joined into the SQL text, while the values go as parameters.
            int item = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", s.Id);
            // The template test passes parent 0, so its child is linked to no parent item.
            foreach (string[] f in new[] { new[] { "ParentSurfaceItemId", "surfaceFieldValueNum", parent.ToString() }, new[] { "KidName", "surfaceFieldValueChar", kidName } })
                Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, " + f[1] + ") SELECT @0, @1, recId, @2 FROM pal_SurfaceField WHERE surfaceId = @0 AND surfaceFieldName = @3", s.Id, item, f[2], f[0]);
            return item;
        }

        /// <summary>
        /// The prefix the tests put before the child form's control names when posting from the
        /// dialog.
        /// </summary>
        private static string ChildName(TestSurface child) { return child.Name + "0$"; }

        [Fact]
        public void A_child_added_in_the_dialog_is_stored_under_its_parent_and_shown_in_its_grid_and_one_saved_first_makes_a_placeholder_parent()
        {
            TestSurface child;
            TestSurface parent = Family(out child);
            // The parent item is saved first, so the child added next has a real parent id to be
            // stored under.
            parent.Site.Get(parent.Path);
            parent.Post(None, "btnNew");
            parent.Post(Values("PName", "Smith"), "btnSave");
            // Only this one item exists on the fresh surface, so the query returns the saved
            // parent's id.
            int parentId = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_SurfaceItem WHERE surfaceId = @0", parent.Id));
            parent.Post(None, "btnNewKids");
            Assert.Contains("name=\"" + ChildName(child) + "KidName\"", parent.Site.Body);
            // The child's save button travels as a field value, with no button passed to Post.
            parent.Post(Values(ChildName(child) + "KidName", "Junior", ChildName(child) + "btnSave", "Save"), "");
            // The child's stored ParentSurfaceItemId must equal the parent's id, and the parent's
            // grid must list the child.
            Assert.Equal(parentId.ToString(), Db.Scalar("SELECT d.surfaceFieldValueNum FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId = d.surfaceFieldID WHERE f.surfaceId = @0 AND f.surfaceFieldName = 'ParentSurfaceItemId'", child.Id).ToString());
            Assert.Matches("pnlSurfaceGrid_" + parent.Id + "_Kids\">\\s*<table[^>]*>.*<tbody><tr><td>Junior</td>", parent.Site.Body);

            // Second case: a child saved before its new parent was ever saved must still get a
            // parent item, one marked inactive.
            TestSurface early = Family(out child);
            early.Site.Get(early.Path);
            early.Post(None, "btnNew");
            early.Post(None, "btnNewKids");
            early.Post(Values(ChildName(child) + "KidName", "Early", ChildName(child) + "btnSave", "Save"), "");
            // The joins follow the child's stored parent id back to an item of the early surface
            // and require its isActive to be false.
            Assert.False(Convert.ToBoolean(Db.Scalar("SELECT p.isActive FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId = d.surfaceFieldID JOIN pal_SurfaceItem p ON p.recId = d.surfaceFieldValueNum WHERE f.surfaceId = @0 AND f.surfaceFieldName = 'ParentSurfaceItemId' AND p.surfaceId = @1", child.Id, early.Id)));
        }

        [Fact]
        public void Template_children_are_copied_into_a_new_parent_and_a_single_child_shows_inline()
        {
            TestSurface child;
            // With defaultToCurrent set, the child stored under parent 0 acts as a template for
            // new parents.
            TestSurface parent = Family(out child, "defaultToCurrent", 1);
            Item(child, 0, "Template A");
            parent.Site.Get(parent.Path);
            parent.Post(None, "btnNew");
            // Pressing btnNew alone creates the parent item, and MAX(recId) picks it.
            int parentId = Convert.ToInt32(Db.Scalar("SELECT MAX(recId) FROM pal_SurfaceItem WHERE surfaceId = @0", parent.Id));
            // Exactly one child must point at the new parent, the copy of the template, and the
            // grid must show it.
            Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId = d.surfaceFieldID WHERE f.surfaceId = @0 AND f.surfaceFieldName = 'ParentSurfaceItemId' AND d.surfaceFieldValueNum = @1", child.Id, parentId)));
            Assert.Contains("<tr><td>Template A</td>", parent.Site.Body);

            // With relationalValues 1 and one child under the owner, editing the owner must show
            // the child inline in the form panel.
            TestSurface single = Family(out child, "relationalValues", "1");
            int owner = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", single.Id);
            Item(child, owner, "Only kid");
            single.Site.Get(single.Path);
            single.Post(None, single.RowCommand("Edit", 0));
            string body = single.Site.Body;
            // Searching only from the Kids form panel onward proves the value sits inside that
            // panel.
            Assert.Contains("lblKidNameValue\">Only kid<", body.Substring(body.IndexOf("pnlSurfaceForm_" + single.Id + "_Kids\"")));
        }

        [Fact]
        public void An_auto_edit_grid_opens_its_first_child_and_a_comparable_grid_shows_the_compare_lists()
        {
            TestSurface child;
            TestSurface parent = Family(out child);
            // The child's grid options allow editing with edit type 3; opening the owner must show
            // the child's input already filled.
            Db.Scalar("UPDATE pal_SurfaceGridOptions SET allowEdit = 1, surfaceGridEditTypeId = 3 WHERE surfaceId = @0", child.Id);
            int owner = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", parent.Id);
            Item(child, owner, "Auto kid");
            parent.Site.Get(parent.Path);
            parent.Post(None, parent.RowCommand("Edit", 0));
            Assert.Contains("value=\"Auto kid\" name=\"" + child.Name, parent.Site.Body);

            // An isComparable grid with two children must show the compare dropdowns instead of
            // the grid, listing Two, inserted later, before One.
            TestSurface compare = Family(out child, "isComparable", 1);
            owner = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", compare.Id);
            Item(child, owner, "One");
            Item(child, owner, "Two");
            compare.Site.Get(compare.Path);
            compare.Post(None, compare.RowCommand("Edit", 0));
            Assert.Matches("ddlCompareAKids\">\\s*<option value=\"\\d+\">Two</option>\\s*<option value=\"\\d+\">One</option>", compare.Site.Body);
            Assert.DoesNotContain("pnlSurfaceGrid_" + compare.Id + "_Kids\"", compare.Site.Body);
        }

        private static int Action(string name, int type)
        {
            // Reuses the action row by name so repeated runs add no duplicates; actionType is
            // applied only when the row is created.
            object id = Db.Scalar("SELECT recId FROM pal_SurfaceAction WHERE action = @0", name);
            return id == null ? Db.Insert("INSERT INTO pal_SurfaceAction (action, actionType) VALUES (@0, @1)", name, type) : Convert.ToInt32(id);
        }

        [Fact]
        public void Divide_lookup_and_age_fields_show_their_results()
        {
            TestSurface s = new TestSurface();
            int weight = s.Field("Weight", 5);
            int divisor = s.Field("Divisor", 4);
            // Ratio divides the weight by the field whose id is in actionValue, e.g. 150 / 3 = 50.
            s.Field("Ratio", 14, "actionType", 1, "action", Action("Divide", 1), "actionSource", weight, "actionValue", divisor.ToString());
            // Band maps the weight through threshold:label pairs: 150 is at least 100, so High; 60
            // is at least 50 but under 100, so Mid.
            int band = s.Field("Band", 14, "actionType", 1, "action", Action("Lookup", 1), "actionSource", weight, "actionValue", "0:Low;50:Mid;100:High");
            // BandShow and AgeShow are type 10 fields pointing at fields of the same surface;
            // their labels must carry the computed results.
            s.Field("BandShow", 10, "relationalSurface", s.Id.ToString(), "relationalFields", band);
            int born = s.Field("Born", 7);
            int age = s.Field("AgeCalc", 14, "actionType", 1, "action", Action("Age", 1), "actionSource", born);
            s.Field("AgeShow", 10, "relationalSurface", s.Id.ToString(), "relationalFields", age);
            s.Site.Get(s.Path);
            s.Post(None, "btnNew");
            // Born one day short of thirty years ago, so the age is 29 until tomorrow's birthday.
            DateTime birthday = DateTime.Today.AddYears(-30).AddDays(1);
            s.Post(Values("Weight", "150", "Divisor", "3", "Born", birthday.ToString("dd/MM/yyyy")), "btnSave");
            Assert.Equal(new[] { "50", "High" }, new[] { s.Value("Ratio"), s.Value("Band") });
            Assert.Contains("lblAgeShowValue\">29<", s.Site.Body);
            Assert.Contains("lblBandShowValue\">High<", s.Site.Body);
            // A zero divisor leaves Ratio empty, while Band still recomputes from the new weight.
            s.Post(Values("Weight", "60", "Divisor", "0", "Born", birthday.ToString("dd/MM/yyyy")), "btnSave");
            Assert.Equal(new[] { "", "Mid" }, new[] { s.Value("Ratio"), s.Value("Band") });
        }

        [Fact]
        public void A_show_hide_field_shows_only_for_its_source_values_in_the_form_and_the_filters()
        {
            TestSurface s = new TestSurface(allowFilter: true);
            // Lookup category s.Id * 10 is unique to this surface, so its Private and Public rows
            // do not mix with other tests' rows.
            int kind = s.Field("Kind", 6, "lookupCategory", s.Id * 10, "isFilter", 1);
            string priv = Db.Insert("INSERT INTO pal_SurfaceLookup (categoryId, display) VALUES (@0, 'Private')", s.Id * 10).ToString();
            string pub = Db.Insert("INSERT INTO pal_SurfaceLookup (categoryId, display) VALUES (@0, 'Public')", s.Id * 10).ToString();
            // PrivateNo carries a Visible action sourced from Kind with value Private, and is a
            // filter itself.
            s.Field("PrivateNo", 3, "actionType", 2, "action", Action("Visible", 2), "actionSource", kind, "actionValue", "Private", "isFilter", 1);
            s.Site.Get(s.Path);
            // On the list page its filter box is drawn but hidden until a Kind is chosen.
            Assert.Contains("divFilter_PrivateNo\" class=\"surface-filter\" style=\"display: none\"", s.Site.Body);
            s.Post(None, "btnNew");
            Assert.DoesNotContain("PrivateNo\"", s.Site.Body);
            // Posting a Kind value with the Kind control as target redraws the form; Private adds
            // the PrivateNo input and Public takes it away.
            s.Post(Values("Kind", priv), s.Prefix + "Kind");
            Assert.Contains("name=\"" + s.Prefix + "PrivateNo\"", s.Site.Body);
            s.Post(Values("Kind", pub), s.Prefix + "Kind");
            Assert.DoesNotContain("name=\"" + s.Prefix + "PrivateNo\"", s.Site.Body);
        }

        [Fact]
        public void A_subjectives_module_shows_the_open_items_chart_and_grid_and_a_body_map_registers_its_save_script()
        {
            TestSurface s = new TestSurface();
            // Two module rows whose ids become the controlledValue of two type 28 fields, one per
            // module.
            int subjectives = Db.Insert("INSERT INTO pal_Module (module, objectName) VALUES ('medicalSubjectives', 'mod')");
            int bodyMap = Db.Insert("INSERT INTO pal_Module (module, objectName) VALUES ('BodyMap', 'map')");
            s.Field("Name", 3);
            s.Field("Subjectives", 28, "controlledValue", subjectives.ToString());
            s.Field("Body", 28, "controlledValue", bodyMap.ToString());
            int item = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", s.Id);
            // Three readings belong to the item and one to item + 1000, which must not show: the
            // chart must hold a two-point polyline and two circles, and Mobility must appear as a
            // measure.
            Db.Insert("INSERT INTO pal_MedicalSubjective (surfaceItemId, subjectiveDate, measure, value, notes) VALUES (@0, '2026-01-01', 'Pain', 5, 'start'), (@0, '2026-01-01', 'Mobility', 0, ''), (@0, '2026-02-01', 'Pain', 3, 'better'), (@1, '2026-02-01', 'Pain', 9, '')", item, item + 1000);
            s.Site.Get(s.Path);
            s.Post(None, s.RowCommand("Edit", 0));
            Assert.Matches("<polyline[^>]*points=\"[\\d.]+,[\\d.]+ [\\d.]+,[\\d.]+\"/>", s.Site.Body);
            Assert.Equal(2, Regex.Matches(s.Site.Body, "<circle ").Count);
            Assert.Contains("Mobility</span>", s.Site.Body);
            // Grid rows run newest first: the later Pain reading, with value 3.0000 and note
            // better, sits above the earlier one.
            Assert.Matches("<td>02/01/2026[^<]*</td><td>[^<]*</td><td>3.0000</td><td>better</td>\\s*</tr><tr>\\s*<td>01/01/2026", s.Site.Body);
            s.Post(Values("Name", "x"), "btnSave");
            // After saving, the page must register the form save script with the item id.
            Assert.Contains("formSaveClick(" + item + ",", s.Site.Body);
        }

        private static byte[] Png(int width, int height)
        {
            // A blank bitmap of the given size encoded as PNG, for the upload test.
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void An_uploaded_picture_is_stored_resized_under_its_item_once_the_item_has_an_id()
        {
            TestSurface s = new TestSurface();
            int photo = s.Field("Photo", 17);
            s.Site.Get(s.Path);
            s.Post(None, "btnNew");
            // The picture goes with the save as a multipart file part named after the field.
            s.Post(None, "btnSave", Tuple.Create("Photo", "pic.png", Png(1000, 500)));
            string value = (string)Db.Scalar("SELECT surfaceFieldValueChar FROM pal_SurfaceFieldData WHERE surfaceFieldID = @0", photo);
            int item = Convert.ToInt32(Db.Scalar("SELECT recId FROM pal_SurfaceItem WHERE surfaceId = @0", s.Id));
            // The stored value is the item id, a slash, then a GUID with .png, so each item's
            // files share a folder.
            Assert.Matches("^" + item + "/[0-9a-f-]{36}\\.png$", value);
            // A 1000 by 500 upload is stored at 800 by 400, keeping the 2 to 1 ratio.
            using (var image = System.Drawing.Image.FromFile(Path.GetFullPath("../../../../web/upload/surface/" + value)))
                Assert.Equal(new[] { 800, 400 }, new[] { image.Width, image.Height });
            Assert.Contains("background-image:url(/upload/surface/" + value + ")", s.Site.Body);
        }

        [Fact]
        public void A_wizard_moves_tab_by_tab_saving_and_shows_the_form_buttons_once_completed()
        {
            TestSurface s = new TestSurface();
            // Turns the surface into a wizard before any fields are added.
            Db.Scalar("UPDATE pal_Surface SET isWizzard = 1 WHERE recId = @0", s.Id);
            // Two type 1 tab fields, each holding one text field.
            int one = s.Field("TabOne", 1), two = s.Field("TabTwo", 1);
            s.Field("F1", 3, "parentId", one);
            s.Field("F2", 3, "parentId", two);
            s.Site.Get(s.Path);
            s.Post(None, "btnNew");
            // Lists the tab ids from the tab bar with the active one starred, e.g.
            // "TabOne,TabTwo*" when the second tab is active.
            Func<string> tabs = () => string.Join(",", Regex.Matches(s.Site.Body, "<li id=\"surface\\d+_li_f(\\w+)\"( class=\"active\")?").Cast<Match>().Select(m => m.Groups[1].Value + (m.Groups[2].Success ? "*" : "")));
            Assert.Equal("TabOne*", tabs());
            s.Post(Values("F1", "a"), "btnWizardNext");
            Assert.Equal("TabOne,TabTwo*", tabs());
            // On the last tab the next button reads Finish.
            Assert.Contains("value=\"Finish\"", s.Site.Body);
            s.Post(Values("F1", "a", "F2", "b"), "btnWizardNext");
            Assert.DoesNotContain("btnWizardNext", s.Site.Body);
            Assert.Contains("btnSaveAndNew", s.Site.Body);
            // After finishing, the wizard button is gone, the normal form buttons show, and the
            // item row records both columns as 1.
            Assert.Equal("1 1", Db.Scalar("SELECT CONCAT(lastTabCompleted, ' ', isWizardCompleted) FROM pal_SurfaceItem WHERE surfaceId = @0", s.Id));
        }

        [Fact]
        public void Attachments_and_notes_of_the_item_are_listed_in_the_form_and_the_view()
        {
            TestSurface s = new TestSurface();
            s.Field("Name", 3);
            int item = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", s.Id);
            // Each insert adds a row for the item and one for item + 1000, so the form must list
            // only the item's own attachment and note.
            Db.Insert("INSERT INTO pal_SurfaceItemAttachment (surfaceItemId, fileName, title) VALUES (@0, 'ref.pdf', 'Referral'), (@1, 'other.pdf', 'Other')", item, item + 1000);
            Db.Insert("INSERT INTO pal_SurfaceItemNote (surfaceItemId, note, dateCreated) VALUES (@0, 'Called', NOW()), (@1, 'Not this', NOW())", item, item + 1000);
            s.Site.Get(s.Path);
            // The same checks run for the edit form and the read-only view, posting lnkBack each
            // time to return to the grid for the next row command.
            foreach (string command in new[] { "Edit", "View" })
            {
                s.Post(None, s.RowCommand(command, 0));
                Assert.Contains("<a href=\"/upload/attachments/ref.pdf\">Referral</a>", s.Site.Body);
                Assert.Contains(": Called</li>", s.Site.Body);
                Assert.DoesNotContain("Other", s.Site.Body);
                Assert.DoesNotContain("Not this", s.Site.Body);
                s.Post(None, s.Prefix + "lnkBack");
            }
        }

        [Fact]
        public void A_respondent_saving_a_patient_mails_the_registration_once_and_sees_no_field_tools()
        {
            // Mail is read back from files in this folder.
            const string mail = "/tmp/practice-mail";
            TestSurface s = new TestSurface();
            string pre = "PatientInformation_PatientDetails_";
            s.Field(pre + "FirstNames", 3);
            s.Field(pre + "Surname", 3);
            // The patient number is a controlled field whose counter starts at 76.
            int number = s.Field(pre + "PatientNumber", 4, "isControlled", 1, "controlledValue", "76");
            s.Field(pre + "MobileNumber", 3);
            s.Field(pre + "RegistrationDate", 7);
            s.Field(pre + "EmailSent", 8);
            s.Site.Get(s.Path);
            s.Post(None, "btnNew");
            Assert.Contains("surface-field-tools", s.Site.Body);
            Assert.Matches("<option value=\"25\">\\w+ \\(25\\)</option>", s.Site.Body);

            // A new type 1 user takes over the same surface; unlike the first visitor, they must
            // not see the field tools.
            s.Site = new Site().SignIn(Site.NewUser(1), "pw");
            s.Site.Get(s.Path);
            s.Post(None, "btnNew");
            Assert.DoesNotContain("surface-field-tools", s.Site.Body);
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var values = Values(pre + "FirstNames", "Mary" + tag, pre + "Surname", "Jones", pre + "MobileNumber", "0831234567", pre + "RegistrationDate", "14/12/2026");
            // another registration takes the counter on while this form is open
            Db.Scalar("UPDATE pal_SurfaceField SET controlledValue = '79' WHERE recId = @0", number);
            // The counter moved to 79 after the form opened, and the mail below must say 80, so
            // the number is taken from the counter at save time.
            s.Post(values, "btnSave");
            // The first save ticks EmailSent; the second posts it as on, and exactly one tagged
            // mail may exist, so the second save sends nothing more.
            Assert.Contains("name=\"" + s.Prefix + pre + "EmailSent\" checked=\"checked\"", s.Site.Body);
            values[pre + "EmailSent"] = "on";
            s.Post(values, "btnSave");
            // Filtering by the tagged first name ignores mails from other tests or runs in the
            // shared folder.
            string[] sent = Directory.GetFiles(mail).Select(File.ReadAllText).Where(m => m.Contains("Mary" + tag)).ToArray();
            string only = Assert.Single(sent);
            foreach (string part in new[] { "Surname: Jones", "Patient number: 80", "Mobile: 0831234567", "Registration date: 14/12/2026" })
                Assert.Contains(part, only);
        }

        [Fact]
        public void Opening_a_patient_fills_the_age_and_the_patient_type_and_leaves_an_unknown_injury_on_duty_answer_unselected()
        {
            TestSurface s = new TestSurface();
            int born = s.Field("PatientInformation_PatientDetails_DateofBirth", 7);
            s.Field("PatientInformation_PatientDetails_Age", 4);
            s.Field("PatientType_PatientType_PatientType", 6, "lookupCategory", s.Id * 10);
            // Categories derive from s.Id to stay unique: * 10 for patient types, * 10 + 1 for
            // injury answers, and * 10 + 2 for a Yes row outside the injury field's category.
            Db.Insert("INSERT INTO pal_SurfaceLookup (categoryId, display) VALUES (@0, 'Child'), (@0, 'Adult')", s.Id * 10);
            s.Field("PatientInformation_EmployerDetailsInjuryonDuty", 2);
            int injury = s.Field("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty", 9, "lookupCategory", s.Id * 10 + 1);
            Db.Insert("INSERT INTO pal_SurfaceLookup (categoryId, display) VALUES (@0, 'Yes'), (@0, 'No')", s.Id * 10 + 1);
            int removed = Db.Insert("INSERT INTO pal_SurfaceLookup (categoryId, display) VALUES (@0, 'Yes')", s.Id * 10 + 2);
            int item = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", s.Id);
            Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueDate) VALUES (@0, @1, @2, @3)", s.Id, item, born, DateTime.Today.AddYears(-40));
            // The injury field stores that outside Yes id, which is not among its options, so no
            // answer may be checked.
            Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldLookupID) VALUES (@0, @1, @2, @3)", s.Id, item, injury, removed);
            s.Site.Get(s.Path);
            s.Post(None, s.RowCommand("Edit", 0));
            // An empty Location means the edit opened in place, without a redirect.
            Assert.Equal("", s.Site.Location);
            // Born exactly forty years ago today, the age field fills with 40 and Adult is
            // selected.
            Assert.Equal("40", s.Value("PatientInformation_PatientDetails_Age"));
            Assert.Matches("<option selected=\"selected\" value=\"\\d+\">Adult</option>", s.Site.Body);
            Assert.DoesNotMatch("InjuryOnDuty\"[^>]*checked", s.Site.Body);
        }

        [Fact]
        public void Age_counts_whole_years_across_a_birthday()
        {
            // One day before the thirtieth birthday counts 29 whole years; on the birthday itself
            // it counts 30.
            Assert.Equal(29, utils.FormatAge(new DateTime(1990, 6, 15), new DateTime(2020, 6, 14)).years);
            Assert.Equal(30, utils.FormatAge(new DateTime(1990, 6, 15), new DateTime(2020, 6, 15)).years);
        }
    }
}
