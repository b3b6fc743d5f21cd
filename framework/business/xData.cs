/*
 * Wraps SQLHelper for the connection string named framework. Typed reads return rows either as
 * DataTables or, through utils.ConvertDataTableToList, as ArrayLists of the given model type.
 * Saves choose UPDATE or INSERT by the object's key value. Surface data comes from the stored
 * procedure sp_GetSurfaceData, whose nine arguments are passed together by one private method, and
 * subjectives come from sp_GetSubjectives. key matters only to the save methods, and trace reaches
 * SQLHelper only in the three Select-based reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using framework_library;

namespace framework_business
{
    /// <summary>Typed data access to the site's database (connection "framework").</summary>
    public static class xData
    {
        private const string connection = "framework";

        public static DataTable GetTypedByCriteriaSpecificTable(string key, Type type, string fields, string values, string orderBy, string prefix = "pal_", bool trace = false)
        {
            // Runs the same query as GetTypedByCriteriaSpecific but returns the DataTable itself,
            // so columns keep their database names and types.
            return SQLHelper.Select(connection, type, fields, values, orderBy, prefix, false, trace);
        }

        public static ArrayList GetTypedByCriteriaSpecific(string key, Type type, string fields, string values, string orderBy = "", string prefix = "pal_", bool trace = false)
        {
            // fields and values are parallel comma lists, for example fields "userId,page" with
            // values "7,home". A value such as "~>=5" compares with >= instead of =.
            return utils.ConvertDataTableToList(SQLHelper.Select(connection, type, fields, values, orderBy, prefix, false, trace), type);
        }

        public static ArrayList GetTypedByCriteriaBegins(string key, Type type, string fields, string values, string orderBy, string prefix, bool trace)
        {
            // With begins set, each field matches rows whose column starts with its value (LIKE
            // value%). A ~operator prefix is removed from the value, and the rest is used as text
            // without conversion.
            return utils.ConvertDataTableToList(SQLHelper.Select(connection, type, fields, values, orderBy, prefix, true, trace), type);
        }

        public static int SaveTyped(string key, Type type, object obj, string prefix, bool trace)
        {
            // Reads the key property by name, ignoring case. A missing property or a key of 0 or
            // less leads to an insert.
            int id = SQLHelper.KeyValue(key, type, obj);
            if (id > 0)
            {
                // Every other read-write property is written, not only the changed ones. If no row
                // has that key, nothing changes and id is still returned.
                SQLHelper.Update(connection, key, id, type, obj, prefix);
                return id;
            }
            // Returns LAST_INSERT_ID() from the insert. The object's key is not set here;
            // SaveTypedCollection sets it from this result.
            return SQLHelper.Insert(connection, key, type, obj, prefix);
        }

        public static void UpdateTyped(string key, string keyValue, Type type, object obj, string prefix, bool trace)
        {
            // Rewrites the row named by keyValue rather than by the object's own key, which works
            // even when the key property is 0 or absent. The key property is still left out of
            // SET.
            SQLHelper.Update(connection, key, keyValue, type, obj, prefix);
        }

        /// <summary>Saves each object: updated when it has a key, else inserted and given its new key.</summary>
        public static void SaveTypedCollection(string key, Type type, ArrayList items, string prefix, bool trace)
        {
            foreach (object obj in items)
                SQLHelper.SetKeyValue(key, type, obj, SaveTyped(key, type, obj, prefix, trace));
        }

        public static DataTable GetTypedTableByProc(string key, Type type, string procName, List<oDynamicParam> parameters, string prefix, bool trace)
        {
            // Arguments go by name. SQLHelper.Procedure sends them in the procedure's declared
            // order, sends NULL for any parameter not given here and ignores names the procedure
            // lacks.
            return SQLHelper.Procedure(connection, procName, parameters.Select(p => new KeyValuePair<string, object>(p.paramDisplayName, p.paramObject)));
        }

        #region surface data: one row per item, column itemID and one column per field

        public static DataTable GetSurfaceData(int surfaceId)
        {
            return GetSurfaceDataAll(surfaceId, true);
        }

        public static DataTable GetSurfaceDataAll(int surfaceId, bool activeOnly)
        {
            return SurfaceData(surfaceId, activeOnly, 0, "", "", 0, 0, false, "");
        }

        public static int GetSurfaceDataCount(int surfaceId, int userLink, string filter, bool trace)
        {
            // With CountOnly true, the first column of the first row is read as the count. A
            // result with no rows throws at Rows[0].
            return Convert.ToInt32(SurfaceData(surfaceId, true, userLink, filter, "", 0, 0, true, "").Rows[0][0]);
        }

        /// <summary>
        /// A page of the surface's active items, newest first unless orderBy is given: rows matching the
        /// filter text (SQL over the pivot's columns) and containing the search text in any column.
        /// </summary>
        public static DataTable GetSurfaceDataPaged(int surfaceId, int startIndex, int maxRecords, string orderBy, string search, int userId, int userLink, string filter, bool trace)
        {
            return SurfaceData(surfaceId, true, userLink, filter, search, startIndex, maxRecords, false, orderBy);
        }

        private static DataTable SurfaceData(int surfaceId, bool activeOnly, int userLink, string filter, string search, int startIndex, int maxRecords, bool countOnly, string orderBy)
        {
            // These names must match the procedure's parameters, ignoring case, because Procedure
            // looks each one up by name. A misspelt name is dropped, and its parameter is sent as
            // NULL.
            return SQLHelper.Procedure(connection, "sp_GetSurfaceData", new Dictionary<string, object> {
                { "SurfaceID", surfaceId }, { "ActiveOnly", activeOnly }, { "UserLink", userLink }, { "Filter", filter },
                { "Search", search }, { "StartIndex", startIndex }, { "MaxRecords", maxRecords }, { "CountOnly", countOnly }, { "OrderBy", orderBy } });
        }

        #endregion

        /// <summary>The item's subjectives: column Date, then one numeric column per measure, oldest first.</summary>
        public static DataTable GetSubjectivesBySurfaceItemId(int surfaceItemId)
        {
            // WithNotes false leaves out the Notes column; the two subjectives methods differ only
            // in this flag.
            return SQLHelper.Procedure(connection, "sp_GetSubjectives", new Dictionary<string, object> { { "SurfaceItemId", surfaceItemId }, { "WithNotes", false } });
        }

        /// <summary>As GetSubjectivesBySurfaceItemId, with the day's notes in a last column Notes.</summary>
        public static DataTable GetSubjectivesAndNotesBySurfaceItemId(int surfaceItemId)
        {
            return SQLHelper.Procedure(connection, "sp_GetSubjectives", new Dictionary<string, object> { { "SurfaceItemId", surfaceItemId }, { "WithNotes", true } });
        }
    }
}
