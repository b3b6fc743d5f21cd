/*
 * Builds and runs SQL for typed models through MySqlConnector. Select, Insert and Update take
 * table and column names from the model type by reflection and pass every value as a command
 * parameter. They hand the statement to Query or Scalar, each of which opens its own connection
 * for one command and disposes it. Procedure first reads a stored procedure's parameter names from
 * information_schema, then CALLs it with them in declared order. ConvertValue turns Select's text
 * criteria into each property's type so comparisons are typed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MySqlConnector;

namespace framework_library
{
    /// <summary>
    /// Typed data access over MariaDB: a model type oXxx maps to table prefix+Xxx, its properties to columns.
    /// </summary>
    public static class SQLHelper
    {
        /// <summary>
        /// The codes 4 and 5 equal pNums.FieldType Number and Decimal.
        /// </summary>
        public enum SQLDataTypeEnum { SQLInt = 4, SQLDecimal = 5, SQLChildFormData = 11 }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it; Query and Scalar do so
        /// with using. An unknown connection name makes the ConnectionStrings indexer return null,
        /// so the next line throws.
        /// </summary>
        public static MySqlConnection Open(string connectionName)
        {
            MySqlConnection con = new MySqlConnection(ConfigurationManager.ConnectionStrings[connectionName].ConnectionString);
            con.Open();
            return con;
        }

        public static DataTable Query(string connectionName, string sql, Dictionary<string, object> parameters, bool trace = false)
        {
            // Only the SQL text is traced, not the parameter values.
            if (trace)
                System.Diagnostics.Trace.WriteLine(sql);
            using (MySqlConnection con = Open(connectionName))
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                foreach (KeyValuePair<string, object> p in parameters)
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                DataTable dt = new DataTable();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                    dt.Load(reader);
                return dt;
            }
        }

        public static object Scalar(string connectionName, string sql, Dictionary<string, object> parameters)
        {
            using (MySqlConnection con = Open(connectionName))
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                foreach (KeyValuePair<string, object> p in parameters)
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                // Returns the first column of the first row of the first result set. After an
                // INSERT that is the SELECT LAST_INSERT_ID(), since the INSERT itself yields no
                // rows.
                return cmd.ExecuteScalar();
            }
        }

        public static string TableName(Type type, string prefix)
        {
            // Drops the first character of the type name: oBanner with prefix pal_ gives
            // pal_Banner.
            return prefix + type.Name.Substring(1);
        }

        /// <summary>
        /// Rows of the type's table where each field equals its value ("~op" values carry their operator,
        /// begins matches the start of the value); an empty field list selects every row.
        /// </summary>
        public static DataTable Select(string connectionName, Type type, string fields, string values, string orderBy, string prefix, bool begins, bool trace = false)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Table and column names go into the SQL text inside backticks, while values go as
            // parameters @p0, @p1 and so on.
            string sql = "SELECT * FROM `" + TableName(type, prefix) + "`";
            if (!string.IsNullOrEmpty(fields))
            {
                string[] names = fields.Split(',');
                // Values pair with fields by position. A missing value becomes empty text, and
                // surplus values are ignored.
                string[] vals = (values ?? "").Split(',');
                List<string> where = new List<string>();
                for (int i = 0; i < names.Length; i++)
                {
                    string name = names[i].Trim();
                    string value = i < vals.Length ? vals[i] : "";
                    string op = "=";
                    // given collects the operator characters after the first character. "~>=5"
                    // gives ">=" and leaves value "5", while "~5" gives nothing and is compared
                    // whole, as "~5", with =.
                    string given = new string(value.Skip(1).TakeWhile(c => "<>=!".IndexOf(c) >= 0).ToArray());
                    if (value.StartsWith("~") && given != "")
                    {
                        op = given;
                        value = value.Substring(1 + op.Length);
                    }
                    // The lookup ignores case, so a field userid still finds property userId and
                    // converts by its type. An unknown name falls back to string.
                    PropertyInfo prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (begins)
                    {
                        where.Add("`" + name + "` LIKE CONCAT(@p" + i + ", '%')");
                        // This branch keeps the text unconverted and appends % in SQL, so "ab"
                        // matches "abc". A % or _ inside the value still acts as a LIKE wildcard.
                        parameters.Add("@p" + i, value);
                    }
                    else
                    {
                        where.Add("`" + name + "` " + op + " @p" + i);
                        // For example, isActive with "1" becomes true and recId with "12" becomes
                        // 12. Text that does not parse stays a string.
                        parameters.Add("@p" + i, ConvertValue(value, prop == null ? typeof(string) : prop.PropertyType));
                    }
                }
                sql += " WHERE " + string.Join(" AND ", where);
            }
            // orderBy is appended as SQL text, so it may list several columns and directions, such
            // as "sequence, recId DESC".
            if (!string.IsNullOrEmpty(orderBy))
                sql += " ORDER BY " + orderBy;
            return Query(connectionName, sql, parameters, trace);
        }

        public static object ConvertValue(string value, Type type)
        {
            // Only "1" and "true", in any case, give true; any other text, including empty, gives
            // false.
            if (type == typeof(bool))
                return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(int))
            {
                int i;
                // A failed parse returns the original string, and the database then compares that
                // text.
                return int.TryParse(value, out i) ? (object)i : value;
            }
            if (type == typeof(decimal))
            {
                decimal d;
                // Parses with the invariant culture, so "1.5" becomes 1.5 whatever the server
                // culture is.
                return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? (object)d : value;
            }
            if (type == typeof(DateTime))
            {
                DateTime d;
                // The two exact ISO forms are tried first, then a parse in the current culture. If
                // both fail, the string is passed on unchanged.
                if (DateTime.TryParseExact(value, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                    || DateTime.TryParse(value, out d))
                    return d;
            }
            return value;
        }

        /// <summary>Inserts the object (its key left out) and returns the new key.</summary>
        public static int Insert(string connectionName, string key, Type type, object obj, string prefix)
        {
            // Each read-write public property except the key becomes a column named after the
            // property, with @ plus the name as its parameter.
            Dictionary<string, object> parameters = Columns(type, obj, key);
            // k.Substring(1) strips the @ from the parameter name to give the column name.
            string sql = "INSERT INTO `" + TableName(type, prefix) + "` (" + string.Join(", ", parameters.Keys.Select(k => "`" + k.Substring(1) + "`"))
                + ") VALUES (" + string.Join(", ", parameters.Keys) + "); SELECT LAST_INSERT_ID();";
            // Convert.ToInt32 accepts whatever numeric type the driver returns for
            // LAST_INSERT_ID().
            return Convert.ToInt32(Scalar(connectionName, sql, parameters));
        }

        /// <summary>Writes every column of the object to the row whose key holds keyValue.</summary>
        public static void Update(string connectionName, string key, object keyValue, Type type, object obj, string prefix)
        {
            Dictionary<string, object> parameters = Columns(type, obj, key);
            string sql = "UPDATE `" + TableName(type, prefix) + "` SET " + string.Join(", ", parameters.Keys.Select(k => "`" + k.Substring(1) + "` = " + k))
                + " WHERE `" + key + "` = @key__";
            // The key parameter is named @key__ so that it cannot collide with a property's
            // parameter unless a property is itself called key__.
            parameters.Add("@key__", keyValue);
            // Scalar is used here only to execute; its result is discarded, so an UPDATE that
            // matches no row raises nothing.
            Scalar(connectionName, sql, parameters);
        }

        private static Dictionary<string, object> Columns(Type type, object obj, string key)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            // Properties missing a getter or a setter are skipped, so read-only computed
            // properties never become columns.
            foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (!prop.Name.Equals(key, StringComparison.OrdinalIgnoreCase) && prop.CanRead && prop.CanWrite)
                    columns.Add("@" + prop.Name, prop.GetValue(obj));
            return columns;
        }

        public static int KeyValue(string key, Type type, object obj)
        {
            PropertyInfo prop = type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // A missing key property reads as 0, and a null key value also converts to 0 under
            // Convert.ToInt32.
            return prop == null ? 0 : Convert.ToInt32(prop.GetValue(obj));
        }

        public static void SetKeyValue(string key, Type type, object obj, int value)
        {
            PropertyInfo prop = type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // Does nothing when the type has no such property.
            if (prop != null) prop.SetValue(obj, value);
        }

        /// <summary>Calls a procedure, passing as NULL each of its parameters the caller leaves out.</summary>
        public static DataTable Procedure(string connectionName, string procName, IEnumerable<KeyValuePair<string, object>> given)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<string> names = new List<string>();
            Dictionary<string, object> lookup = new Dictionary<string, object>();
            lookup.Add("@name", procName);
            // ORDINAL_POSITION > 0 leaves out a function's return-value row, so only real
            // parameters are listed, in declared order.
            foreach (DataRow row in Query(connectionName, "SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", lookup).Rows)
            {
                string name = row[0].ToString();
                names.Add("@" + name);
                // When nothing matches, FirstOrDefault yields a default pair with a null Key,
                // which is how a missing argument becomes NULL. If two given entries share a name,
                // the first wins.
                KeyValuePair<string, object> match = given.FirstOrDefault(g => g.Key.Equals(name, StringComparison.OrdinalIgnoreCase));
                parameters.Add("@" + name, match.Key == null ? null : match.Value);
            }
            // Every declared parameter is passed as @name in declared order, and the procedure's
            // first result set becomes the returned table.
            return Query(connectionName, "CALL `" + procName + "`(" + string.Join(", ", names) + ")", parameters);
        }
    }
}
