using System;
using System.Configuration;
using MySqlConnector;

namespace tests
{
    /// <summary>Raw SQL on the test database, to make the data a test needs.</summary>
    public static class Db
    {
        public static object Scalar(string sql, params object[] values)
        {
            using (MySqlConnection con = new MySqlConnection(ConfigurationManager.ConnectionStrings["framework"].ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                con.Open();
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Runs an INSERT and returns the new key.</summary>
        public static int Insert(string sql, params object[] values)
        {
            return Convert.ToInt32(Scalar(sql + "; SELECT LAST_INSERT_ID();", values));
        }
    }
}
