using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqliteORM
{
    /// <summary>
    /// Opens the connection that every adapter shares until it is disposed, and creates the tables
    /// of the [Table] classes in the assembly handed to Initialise that are not there yet
    /// </summary>
    public class DbConnection : IDisposable
    {
        private static string connectionString;
        private static Assembly assembly;
        private static SqliteConnection connection;

        /// <summary>
        /// Handed every SQL statement that runs
        /// </summary>
        public static event Action<string> SqlListeners;

        public static void Initialise(string connectionString, Assembly assembly)
        {
            DbConnection.connectionString = connectionString;
            DbConnection.assembly = assembly;
        }

        public DbConnection()
        {
            connection = new SqliteConnection(connectionString);
            connection.Open();
            foreach (var type in assembly.GetTypes().Where(t => t.IsDefined(typeof(TableAttribute), true)))
            {
                var meta = TableBase.MetaOf(type);
                // A name that takes arguments is created by TableAdapter<T>.Open(args)
                if (meta.TableParamCount == 0)
                {
                    Create(meta);
                }
            }
        }

        internal static void Create(TableMeta meta)
        {
            Execute(string.Format("CREATE TABLE IF NOT EXISTS {0} ({1})", meta.TableName, string.Join(", ", meta.Columns.Select(c => c.Name + " " + c.FieldDefinition))));
        }

        internal static SqliteCommand Command(string sql, Dictionary<string, object> values = null)
        {
            if (SqlListeners != null)
            {
                SqlListeners(sql);
            }
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var value in values ?? new Dictionary<string, object>())
            {
                command.Parameters.AddWithValue(value.Key, value.Value ?? DBNull.Value);
            }
            return command;
        }

        internal static object Execute(string sql, Dictionary<string, object> values = null)
        {
            using (var command = Command(sql, values))
                return command.ExecuteScalar();
        }

        public void Dispose()
        {
            connection.Dispose();
            connection = null;
        }
    }

    /// <summary>
    /// A transaction on the shared connection; it rolls back when it is disposed
    /// </summary>
    public class DbTransaction : IDisposable
    {
        public static DbTransaction Open()
        {
            DbConnection.Execute("BEGIN");
            return new DbTransaction();
        }

        public void Dispose()
        {
            DbConnection.Execute("ROLLBACK");
        }
    }
}
