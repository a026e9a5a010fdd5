/*
 * Opens connections to the database named by the "ExchInput" connection string and builds
 * parameterized MySQL commands. Query maps each result column onto the public property of T with
 * the same name, which is how ExchInputDAO and TableDAO turn rows into objects. The caller owns
 * each returned connection and disposes it.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

namespace ShareTable.DAO
{
    /// <summary>
    /// 主資料庫的連線與指令（連線在 TransactionScope 內開啟時自動加入交易）
    /// </summary>
    internal static class DB
    {
        public static MySqlConnection Open()
        {
            var conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["ExchInput"].ConnectionString);
            // The connection is returned already open.
            conn.Open();
            return conn;
        }

        public static MySqlCommand Command(MySqlConnection conn, string sql, IDictionary<string, object> parameters)
        {
            var cmd = new MySqlCommand(sql, conn);
            // Null values are sent as DBNull.Value, so MySQL receives NULL. Parameter names must
            // carry their "@" prefix to match the SQL.
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return cmd;
        }

        /// <summary>每一列依欄名填入 T 的同名屬性</summary>
        public static List<T> Query<T>(MySqlConnection conn, string sql, IDictionary<string, object> parameters) where T : new()
        {
            var rows = new List<T>();
            using (var reader = Command(conn, sql, parameters).ExecuteReader())
            {
                var props = new PropertyInfo[reader.FieldCount];
                // Properties are looked up once per column by exact, case-sensitive name. Columns
                // with no matching property, such as ExchStatus in the ExchInputDAO view, are
                // skipped.
                for (int i = 0; i < props.Length; i++)
                    props[i] = typeof(T).GetProperty(reader.GetName(i));
                while (reader.Read())
                {
                    var row = new T();
                    // A NULL cell leaves the property at its default. For a nullable property such
                    // as DateTime?, the value is converted to the underlying DateTime before it is
                    // assigned.
                    for (int i = 0; i < props.Length; i++)
                        if (props[i] != null && !reader.IsDBNull(i))
                            props[i].SetValue(row, Convert.ChangeType(reader.GetValue(i),
                                Nullable.GetUnderlyingType(props[i].PropertyType) ?? props[i].PropertyType));
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
