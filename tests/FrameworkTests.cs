/*
 * Exercises xData and exception.HandleException against a live test database. Each test seeds rows
 * with raw SQL through Db.Insert, calls the data layer, and asserts on the typed objects or
 * DataTables that come back. Seeded names carry a random suffix from Unique, so tests don't trip
 * over rows that earlier runs leave in the shared tables. MakeSurface and AddItem build a surface
 * of three fields whose values are stored one row per field per item. The stored-procedure and
 * paged-query tests expect these back as one row per item, with the field names as columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using framework_business;
using framework_library;
using Xunit;

namespace tests
{
    /// <summary>The data layer through the real MariaDB test database.</summary>
    public class FrameworkTests
    {
        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, so Unique("Tasks") is 13 characters long
        /// and differs on every run.
        /// </summary>
        private static string Unique(string name) { return name + Guid.NewGuid().ToString("N").Substring(0, 8); }

        [Fact]
        public void Criteria_take_operators_and_begins_matches_the_start()
        {
            string caption = Unique("promo");
            string today = DateTime.Now.ToShortDateString();
            Db.Insert("INSERT INTO pal_Promotion (caption, startDate, endDate) VALUES (@0, NOW() - INTERVAL 1 DAY, NOW() + INTERVAL 1 DAY)", caption);
            Db.Insert("INSERT INTO pal_Promotion (caption, startDate, endDate) VALUES (@0, NOW() - INTERVAL 9 DAY, NOW() - INTERVAL 2 DAY)", caption + "old");
            // The values line up with the comma-separated fields: isActive 1, startDate at most
            // today and endDate at least today, with the "~" prefix carrying the comparison. The
            // first row (yesterday to tomorrow) should match, and the "old" row, which ended two
            // days ago, should not.
            ArrayList current = xData.GetTypedByCriteriaSpecific("recId", typeof(oPromotion), "isActive,startDate,endDate", "1,~<=" + today + ",~>=" + today, "endDate", "pal_", false);
            Assert.Contains(current.Cast<oPromotion>(), p => p.caption == caption);
            Assert.DoesNotContain(current.Cast<oPromotion>(), p => p.caption == caption + "old");

            string module = Unique("Tasks");
            Db.Insert("INSERT INTO pal_Module (module, isActive) VALUES (@0, 1)", module);
            // The first nine characters are "Tasks" plus the first four GUID digits, so the begins
            // match must find the module from its start alone.
            ArrayList found = xData.GetTypedByCriteriaBegins("recId", typeof(oModule), "module", module.Substring(0, 9), "", "pal_", false);
            Assert.Equal(module, ((oModule)Assert.Single(found)).module);
        }

        [Fact]
        public void SaveTyped_inserts_then_updates_by_key()
        {
            oContent content = new oContent { title = Unique("c"), contentHTML = "<p>a</p>", isActive = true };
            // With no key set, SaveTyped is expected to insert and return the new key, which is
            // stored so later saves update this row.
            content.recId = xData.SaveTyped("recId", typeof(oContent), content, "pal_", false);
            Assert.True(content.recId > 0);
            content.contentHTML = "<p>b</p>";
            // With the key set, the same call should update the row and give back the same key.
            Assert.Equal(content.recId, xData.SaveTyped("recId", typeof(oContent), content, "pal_", false));
            content.sequence = 7;
            // UpdateTyped takes the key value as text. Sequence 7 should land on the row alongside
            // the earlier HTML change.
            xData.UpdateTyped("recId", content.recId.ToString(), typeof(oContent), content, "pal_", false);
            oContent read = (oContent)Assert.Single(xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "title", content.title));
            // Compared as one array so that a failure shows all three values at once.
            Assert.Equal(new object[] { content.recId, "<p>b</p>", 7 }, new object[] { read.recId, read.contentHTML, read.sequence });
        }

        [Fact]
        public void SaveTypedCollection_inserts_new_rows_and_updates_kept_ones()
        {
            // A bare item row whose id only ties the field rows below together.
            int item = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (0)");
            oSurfaceFieldData kept = new oSurfaceFieldData { surfaceItemId = item, surfaceFieldID = 1, surfaceFieldValueChar = "old" };
            kept.recId = xData.SaveTyped("recId", typeof(oSurfaceFieldData), kept, "pal_", false);
            kept.surfaceFieldValueChar = "new";
            ArrayList list = new ArrayList { kept, new oSurfaceFieldData { surfaceItemId = item, surfaceFieldID = 2, surfaceFieldValueChar = "added" } };
            // One object already has a key and one has none. The collection save should update the
            // first, insert the second and write the new key back into that object.
            xData.SaveTypedCollection("recId", typeof(oSurfaceFieldData), list, "pal_", false);
            Assert.True(((oSurfaceFieldData)list[1]).recId > 0);
            DataTable rows = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceItemId", item.ToString(), "recId");
            // Ordered by recId, the kept row comes first with its changed value, then the added
            // one.
            Assert.Equal(new[] { "new", "added" }, rows.AsEnumerable().Select(r => r.Field<string>("surfaceFieldValueChar")).ToArray());
        }

        /// <summary>A surface with a text field Name, a number field Age and a number field ParentSurfaceItemId.</summary>
        private static int[] MakeSurface(out int surfaceId)
        {
            // Field ids come back in sequence order, and AddItem relies on it: fields[0] is Name,
            // fields[1] is Age, fields[2] is ParentSurfaceItemId.
            surfaceId = Db.Insert("INSERT INTO pal_Surface (name) VALUES (@0)", Unique("s"));
            return new[] {
                Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, sequence, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 1, 'Name', 3)", surfaceId),
                Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, sequence, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 2, 'Age', 4)", surfaceId),
                Db.Insert("INSERT INTO pal_SurfaceField (surfaceId, sequence, surfaceFieldName, surfaceFieldTypeId) VALUES (@0, 3, 'ParentSurfaceItemId', 4)", surfaceId) };
        }

        private static int AddItem(int surfaceId, int[] fields, string name, int age, int parent)
        {
            // Each field value is its own row: the name goes in the text column, and age and
            // parent go in the number column.
            int item = Db.Insert("INSERT INTO pal_SurfaceItem (surfaceId) VALUES (@0)", surfaceId);
            Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar) VALUES (@0, @1, @2, @3)", surfaceId, item, fields[0], name);
            Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueNum) VALUES (@0, @1, @2, @3)", surfaceId, item, fields[1], age);
            Db.Insert("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueNum) VALUES (@0, @1, @2, @3)", surfaceId, item, fields[2], parent);
            return item;
        }

        [Fact]
        public void Child_data_takes_two_or_three_parameters_and_a_row_limit()
        {
            int surfaceId;
            int[] fields = MakeSurface(out surfaceId);
            // Two children of parent 500 and one of parent 501, which the parent filter must leave
            // out.
            int first = AddItem(surfaceId, fields, "a", 1, 500), second = AddItem(surfaceId, fields, "b", 2, 500);
            AddItem(surfaceId, fields, "other", 3, 501);
            List<oDynamicParam> prms = new List<oDynamicParam> {
                new oDynamicParam { paramDisplayName = "SurfaceID", paramObject = surfaceId },
                new oDynamicParam { paramDisplayName = "ParentSurfaceItemId", paramObject = 500 } };
            DataTable all = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", prms, "pal_", false);
            // Expected newest first, so the later item, second, leads; the Name field comes back
            // as a column of that name.
            Assert.Equal(new[] { second, first }, all.AsEnumerable().Select(r => Convert.ToInt32(r["itemID"])).ToArray());
            Assert.Equal("b", all.Rows[0]["Name"]);

            // A third parameter, RowLimit 1, should keep only the newest child.
            prms.Add(new oDynamicParam { paramDisplayName = "RowLimit", paramObject = 1 });
            DataTable newest = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", prms, "pal_", false);
            Assert.Equal(second, Convert.ToInt32(Assert.Single(newest.Rows.Cast<DataRow>())["itemID"]));
        }

        [Fact]
        public void Paged_surface_data_applies_the_filter_text_and_the_search_and_counts()
        {
            int surfaceId;
            int[] fields = MakeSurface(out surfaceId);
            AddItem(surfaceId, fields, "Anna", 30, 0);
            int bob = AddItem(surfaceId, fields, "Bobby", 40, 0);
            AddItem(surfaceId, fields, "Carl", 50, 0);
            // The filter names fields as if they were columns. Its line break and trailing space
            // must not stop it from matching, leaving Anna and Bobby.
            string filter = "Name IN ('Anna', 'Bobby') \r\n AND Age IN (30, 40) ";
            Assert.Equal(2, xData.GetSurfaceDataCount(surfaceId, 0, filter, false));
            Assert.Equal(3, xData.GetSurfaceDataCount(surfaceId, 0, "", false));
            // The search text "bob" applied within the filtered pair should leave Bobby alone,
            // matching regardless of case, with Age read back as the text "40".
            DataTable page = xData.GetSurfaceDataPaged(surfaceId, 0, 50, "", "bob", 1, 0, filter, false);
            DataRow row = Assert.Single(page.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { bob, "Bobby", "40" }, new object[] { Convert.ToInt32(row["itemID"]), row["Name"], row["Age"] });
            // With no filter or search, the call with 1 and 1 should give one row, Bobby, the
            // second of the three items.
            DataTable second = xData.GetSurfaceDataPaged(surfaceId, 1, 1, "", "", 1, 0, "", false);
            Assert.Equal(bob, Convert.ToInt32(Assert.Single(second.Rows.Cast<DataRow>())["itemID"]));
        }

        [Fact]
        public void HandleException_records_source_method_message_and_user()
        {
            string message = Unique("boom");
            exception.HandleException("page:", "Page_Load", message, new oUser { name = "Ann", surname = "Lee", email = "ann@example.com" }, true);
            // Empty fields and values with recId DESC put the newest row first, so [0] should be
            // the row just written.
            oExceptions row = (oExceptions)xData.GetTypedByCriteriaSpecific("recId", typeof(oExceptions), "", "", "recId DESC", "pal_", false)[0];
            Assert.Equal(new[] { "page:", "Page_Load", message, "Ann Lee <ann@example.com>" }, new[] { row.source, row.method, row.Exception, row.userName });
        }
    }
}
