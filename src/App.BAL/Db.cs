/*
 * Wraps the PostgreSQL database named by the ShopDb connection string. Every call opens its own
 * connection, binds its values as parameters p0, p1 and so on, runs one statement and disposes
 * everything before returning. No connection or transaction spans two calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace App.BAL
{
    /// <summary>Commands on the shop's PostgreSQL database (connection string "ShopDb").</summary>
    internal static class Db
    {
        private static NpgsqlConnection Open()
        {
            // If ShopDb is absent from configuration, the indexer yields null and reading
            // ConnectionString throws.
            var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ShopDb"].ConnectionString);
            connection.Open();
            return connection;
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>Runs a query whose parameters are named @p0, @p1, ... in the order of values.</summary>
        public static List<T> Query<T>(string sql, Func<IDataRecord, T> read, params object[] values)
        {
            var list = new List<T>();
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                // Each row goes through read while the reader is still open, so read must copy out
                // everything it needs from the record.
                while (reader.Read())
                    list.Add(read(reader));
            }
            return list;
        }

        public static int Execute(string sql, params object[] values)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            {
                // Answers the affected row count, which callers turn into their success results.
                return command.ExecuteNonQuery();
            }
        }
    }
}
