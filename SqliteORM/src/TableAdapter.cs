using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SqliteORM
{
    /// <summary>
    /// Reads and writes the rows of T's table on the shared connection
    /// </summary>
    public class TableAdapter<T> : IDisposable
    {
        internal TableAdapter(TableMeta meta)
        {
            Meta = meta;
        }

        public TableMeta Meta { get; private set; }

        /// <summary>
        /// The args fill the placeholders of the table's name; such a table is created here
        /// </summary>
        public static TableAdapter<T> Open(params object[] args)
        {
            var meta = (Activator.CreateInstance<T>() as TableBase)?.Meta ?? TableBase.MetaOf(typeof(T));
            meta.TableName = string.Format(meta.TableName, args);
            if (meta.TableParamCount > 0)
            {
                DbConnection.Create(meta);
            }
            return new TableAdapter<T>(meta);
        }

        /// <summary>
        /// Inserts or replaces a row, given as one entity or as its values in column order. An
        /// auto key of 0 lets SQLite give the key, which is written back into the entity.
        /// </summary>
        public void CreateUpdate(params object[] values)
        {
            var entity = values.Length == 1 && values[0] is T ? values[0] : null;
            if (entity != null)
            {
                values = Meta.Columns.Select(c => c.GetValue(entity)).ToArray();
            }
            var key = Meta.Columns.FindIndex(c => c.AutoIncrement);
            var isNew = key >= 0 && Convert.ToInt64(values[key]) == 0;
            if (isNew)
            {
                values[key] = null;
            }
            DbConnection.Execute(string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})", Meta.TableName, string.Join(", ", Meta.Columns.Select(c => c.Name)), string.Join(", ", Meta.Columns.Select(c => c.ParameterName))),
                Enumerable.Range(0, values.Length).ToDictionary(i => Meta.Columns[i].ParameterName, i => values[i]));
            if (isNew && entity != null)
            {
                Meta.Columns[key].SetValue(entity, DbConnection.Execute("SELECT last_insert_rowid()"));
            }
        }

        /// <summary>
        /// The row with the primary key given, or null where there is none
        /// </summary>
        public T Read(params object[] keys)
        {
            return Select().Where(Key(keys)).FirstOrDefault();
        }

        public void Delete(params object[] keys)
        {
            var where = Key(keys);
            DbConnection.Execute(string.Format("DELETE FROM {0} WHERE {1}", Meta.TableName, where.Sql), where.Values);
        }

        public void DeleteAll()
        {
            DbConnection.Execute("DELETE FROM " + Meta.TableName);
        }

        public Query<T> Select()
        {
            return new Query<T>(Meta);
        }

        private Where Key(object[] keys)
        {
            return Meta.Columns.Where(c => c.IsPrimaryKey).Select((c, i) => Where.Equal(c.Name, keys[i])).Aggregate(Where.And);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The rows of a Select; each condition, order and page is done in the SQL when it is read
    /// </summary>
    public class Query<T> : IEnumerable<T>
    {
        private readonly TableMeta meta;
        private readonly List<string> filters = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private string order = "", page = "";

        internal Query(TableMeta meta)
        {
            this.meta = meta;
        }

        public Query<T> Where(Where where)
        {
            filters.Add(where.Sql);
            foreach (var value in where.Values)
            {
                values.Add(value.Key, value.Value);
            }
            return this;
        }

        public Query<T> Where(Expression<Func<T, bool>> predicate)
        {
            return Where(SqliteORM.Where.Of(predicate.Body, meta));
        }

        public Query<T> OrderBy<TKey>(Expression<Func<T, TKey>> key)
        {
            order = " ORDER BY " + SqliteORM.Where.Of(key.Body, meta).Sql;
            return this;
        }

        public Query<T> TakePage(int page, int pageSize)
        {
            this.page = " LIMIT @limit OFFSET @offset";
            values["@limit"] = pageSize;
            values["@offset"] = page * pageSize;
            return this;
        }

        public IEnumerator<T> GetEnumerator()
        {
            var sql = string.Format("SELECT {0} FROM {1}{2}{3}{4}", string.Join(", ", meta.Columns.Select(c => c.Name)), meta.TableName, filters.Count == 0 ? "" : " WHERE " + string.Join(" AND ", filters), order, page);
            using (var command = DbConnection.Command(sql, values))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    var row = Activator.CreateInstance<T>();
                    for (var i = 0; i < meta.Columns.Count; i++)
                    {
                        meta.Columns[i].SetValue(row, reader.GetValue(i));
                    }
                    yield return row;
                }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
