using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SqliteORM
{
    /// <summary>
    /// A row of three tables joined many-to-many: T2's foreign keys point at the primary keys of
    /// T1 and T3. In the SQL the tables carry the aliases t1, t2 and t3.
    /// </summary>
    public class Mash<T1, T2, T3> : TableBase
    {
        public T1 Table1;
        public T2 Table2;
        public T3 Table3;

        internal override TableMeta Meta
        {
            get
            {
                var types = new[] { typeof(T1), typeof(T2), typeof(T3) };
                var metas = types.Select(MetaOf).ToArray();
                var meta = new TableMeta { Columns = new List<TableColumn>() };
                for (var i = 0; i < types.Length; i++)
                {
                    var alias = "t" + (i + 1);
                    var table = GetType().GetField("Table" + (i + 1));
                    meta.Columns.AddRange(metas[i].Columns.Select(c => new TableColumn(c.IsPrimaryKey, alias + "." + c.Name, c.DbType, c.FieldDefinition, c.ParameterName, new[] { table }.Concat(c.Path).ToArray())));
                }
                meta.TableName = string.Format("{0} t1 JOIN {1} t2 ON {2} JOIN {3} t3 ON {4}", metas[0].TableName, metas[1].TableName, Join(metas, types, 0), metas[2].TableName, Join(metas, types, 2));
                return meta;
            }
        }

        private static string Join(TableMeta[] metas, Type[] types, int i)
        {
            var foreignKey = metas[1].Columns.First(c => c.Path.Last().GetCustomAttribute<ForeignKeyAttribute>()?.Table == types[i]);
            return string.Format("t2.{0} = t{1}.{2}", foreignKey.Name, i + 1, metas[i].Columns.First(c => c.IsPrimaryKey).Name);
        }
    }
}
