/*
 * Builds a table's metadata by reflecting over a row type: the table name comes from its Table
 * attribute, and the columns come from public members marked with Field. MetaOf starts empty
 * lists, fills the name, then walks members recursively, flattening nested classes into prefixed
 * columns. Each column keeps its bracketed name, its SQL type and definition from Dialect.Column,
 * an @ parameter name, and the member path from the row to its value.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace SqliteORM
{
    /// <summary>
    /// Represents a table in a SQLite database
    /// </summary>
    public abstract class TableBase
    {
        internal TableMeta TableMeta;

        /// <summary>
        /// Builds the metadata for this table
        /// </summary>
        internal virtual TableMeta Meta
        {
            get
            {
                // Rebuilds the metadata by reflection on every access.
                return MetaOf(GetType());
            }
        }
        internal static TableMeta MetaOf(Type type)
        {
            var meta = new TableMeta();
            meta.Columns = new List<TableColumn>();
            meta.Properties = new List<MemberInfo>();
            GetTableName(type, meta);
            CreateColumnList(type, meta, "");
            return meta;
        }
        private static void GetTableName(Type type, TableMeta meta)
        {
            var attrs = type.GetCustomAttributes(typeof(TableAttribute), true);
            // The type must carry a Table attribute, since attrs[0] is read unchecked.
            meta.TableName = string.IsNullOrEmpty(((TableAttribute)attrs[0]).Name) ? type.Name : ((TableAttribute)attrs[0]).Name;
            // Counts the '{' characters in the name, e.g. "Log_{0}" gives 1.
            meta.TableParamCount = meta.TableName.Count(c => c == '{');
        }
        /// <summary>
        /// Public fields and properties marked [Field]. A member whose class has [Field] members of
        /// its own adds their columns, prefixed with its name; path leads to it from the row.
        /// </summary>
        private static void CreateColumnList(Type type, TableMeta meta, string prefix, params MemberInfo[] path)
        {
            foreach (var prop in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                var attrs = prop.GetCustomAttributes(typeof(FieldAttribute), true);
                // Only members with exactly one Field attribute count.
                if (attrs.Length == 1)
                {
                    var attr = attrs[0] as FieldAttribute;
                    var propertyType = TableColumn.TypeOf(prop);
                    var members = path.Concat(new[] { prop }).ToArray();
                    // Container members are added too, not only the members that become columns.
                    meta.Properties.Add(prop);
                    if (string.IsNullOrEmpty(attr.Name))
                    {
                        attr.Name = prop.Name;
                    }
                    if (!Dialect.Column.IsSupported(propertyType))
                    {
                        if (!propertyType.GetMembers(BindingFlags.Public | BindingFlags.Instance).Any(m => m.IsDefined(typeof(FieldAttribute), true)))
                        {
                            throw new Exception(string.Concat("Type ", propertyType, " is not supported"));
                        }
                        // For example, Address holding City yields [Address_City], @Address_City
                        // and the path Address, City.
                        CreateColumnList(propertyType, meta, prefix + attr.Name + "_", members);
                        continue;
                    }
                    var dbType = Dialect.Column.ToDbType(propertyType);
                    var fieldDef = Dialect.Column.CreateFieldDefinition(propertyType, attr.PrimaryKey, attr.IsNullable, attr.Size);
                    meta.Columns.Add(new TableColumn(attr.PrimaryKey, "[" + prefix + attr.Name + "]", dbType, fieldDef, "@" + prefix + attr.Name, members));
                }
            }
        }
    }
}
