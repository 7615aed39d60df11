// Stand-in for the maker's libraries: the one place where the stand-in classes talk to SQL Server.
using System;
using System.Data.SqlClient;

namespace Foundation
{
    internal static class Sql
    {
        /// <summary>Runs a query and hands each row to the callback; parameters come as name, value pairs.</summary>
        internal static void Query(string connectionString, string sql, Action<SqlDataReader> row, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = Command(connection, sql, parameters))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    row(reader);
                }
            }
        }

        /// <summary>Runs a statement and returns the number of rows it changed.</summary>
        internal static int Execute(string connectionString, string sql, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = Command(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static SqlCommand Command(SqlConnection connection, string sql, object[] parameters)
        {
            connection.Open();
            SqlCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            }
            return command;
        }
    }
}
