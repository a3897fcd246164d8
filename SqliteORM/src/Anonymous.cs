using System.Collections.Generic;

namespace SqliteORM
{
    /// <summary>
    /// Opens an adapter on a table of the database named by string alone
    /// </summary>
    public static class AnonymousAdapter
    {
        public static TableAdapter<AnonmousTable> Open(string tableName)
        {
            var meta = new TableMeta { TableName = tableName, Columns = new List<TableColumn>() };
            using (var command = DbConnection.Command("SELECT name, type, pk FROM pragma_table_info(@table)", new Dictionary<string, object> { { "@table", tableName } }))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    meta.Columns.Add(new TableColumn(reader.GetInt64(2) > 0, "[" + reader.GetString(0) + "]", reader.GetString(1), reader.GetString(1), "@" + reader.GetString(0)));
                }
            return new TableAdapter<AnonmousTable>(meta);
        }
    }

    /// <summary>
    /// A row of a table opened by AnonymousAdapter: its values by column name
    /// </summary>
    public class AnonmousTable
    {
        internal Dictionary<string, object> Values = new Dictionary<string, object>();
    }
}
