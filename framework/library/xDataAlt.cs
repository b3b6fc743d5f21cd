using System;
using System.Collections;
using System.Data;

namespace framework_library
{
    /// <summary>The typed rows of a query.</summary>
    public class recordSet : ArrayList
    {
        public recordSet(ICollection items) : base(items) { }
    }

    /// <summary>Typed reads from the second database (connection "frameworkAlt", tables without prefix).</summary>
    public static class xDataAlt
    {
        private const string connection = "frameworkAlt";

        public static recordSet GetTypedByCriteriaSpecific(string key, Type type, string fields, string values, string orderBy, string prefix, bool trace)
        {
            DataTable table = SQLHelper.Select(connection, type, fields, values, orderBy, prefix, false, trace);
            return new recordSet(utils.ConvertDataTableToList(table, type));
        }
    }
}
