/*
 * Runs MySQL queries through MySqlConnector using Oracle-style :NAME placeholders, and converts
 * column values, which may be DBNull, into int, double and fen amounts. SelectAll rewrites each
 * :NAME to @NAME and binds the matching property of the parameter object, so the callers' SQL text
 * is shared. The DbType setting affects only GetNvl; queries always go to MySQL.
 */
using System;
using System.Configuration;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace CommonService.Utils.Db
{
    public enum DbType
    {
        Oracle,
        MySql
    }

    public class DbHelper
    {
        /// <summary>
        /// 执行查询，param的每个属性绑定到SQL中的 :NAME
        /// </summary>
        public static DataTable SelectAll(string sql, object param)
        {
            // Each call opens its own connection and disposes it on return; the table is fully
            // loaded before the reader and connection close.
            using (var conn = new MySqlConnection(ConfigurationManager.AppSettings["ConnectionString"]))
            using (var cmd = conn.CreateCommand())
            {
                // Every public property of the parameter object becomes a parameter, and all
                // occurrences are replaced, e.g. both :CXRQ in the packet query. The \b stops :SP
                // from matching inside :SPID.
                foreach (var p in param.GetType().GetProperties())
                {
                    sql = Regex.Replace(sql, ":" + p.Name + @"\b", "@" + p.Name);
                    // Null property values are sent as DBNull.
                    cmd.Parameters.AddWithValue("@" + p.Name, p.GetValue(param) ?? DBNull.Value);
                }
                cmd.CommandText = sql;
                conn.Open();
                var table = new DataTable();
                using (var reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            }
        }
    }

    public class DbUtils
    {
        public static DbType GetCurrentDbType()
        {
            // Any setting other than "Oracle" (case-insensitive), including a missing one, counts
            // as MySql.
            return string.Equals(ConfigurationManager.AppSettings["DbType"], "Oracle", StringComparison.OrdinalIgnoreCase) ? DbType.Oracle : DbType.MySql;
        }

        public static int GetInt(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public static double GetDouble(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToDouble(value);
        }

        /// <summary>
        /// 数据库金额（元）转为分
        /// </summary>
        public static int GetMoney(object value)
        {
            // Yuan to fen through decimal, e.g. 12.345 gives 1234.5, which rounds to 1235. Null
            // and DBNull give 0.
            return value == null || value == DBNull.Value ? 0 : (int)Math.Round(Convert.ToDecimal(value) * 100, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// nvl表达式转为当前数据库的写法
        /// </summary>
        public static string GetNvl(string expression)
        {
            // Only an nvl( at the very start of the expression is replaced; "a+nvl(b,0)" is left
            // as it is.
            return GetCurrentDbType() == DbType.MySql ? Regex.Replace(expression, @"^nvl\(", "IFNULL(", RegexOptions.IgnoreCase) : expression;
        }
    }
}
