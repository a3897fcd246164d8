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
        /// <summary>
        /// Assigned nowhere in this class; Meta builds fresh metadata on every read rather than
        /// filling this field.
        /// </summary>
        internal TableMeta TableMeta;

        /// <summary>
        /// Builds the metadata for this table
        /// </summary>
        internal TableMeta Meta
        {
            // Each read repeats the reflection, so callers that need the metadata more than once
            // should keep the result.
            get
            {
                var meta = new TableMeta();
                GetTableName(meta);
                CreateColumnList(meta);
                return meta;
            }
        }
        private void GetTableName(TableMeta meta)
        {
            var attrs = this.GetType().GetCustomAttributes(typeof(TableAttribute), true);
            // attrs[0] assumes the type or a base carries a TableAttribute; without one this
            // throws. An empty Name falls back to the class name.
            meta.TableName = string.IsNullOrEmpty(((TableAttribute)attrs[0]).Name) ? this.GetType().Name : ((TableAttribute)attrs[0]).Name;
            // Counts '{' only, so a name like "Log_{0}_{1}" gives 2 placeholders.
            meta.TableParamCount = meta.TableName.Count(c => c == '{');
        }
        private void CreateColumnList(TableMeta meta)
        {
            meta.Columns = new List<TableColumn>();
            meta.Properties = new List<PropertyInfo>();

            foreach (var prop in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attrs = prop.GetCustomAttributes(typeof(FieldAttribute), true);
                // A property marked more than once is skipped, as is one with no FieldAttribute.
                if (attrs.Length == 1)
                {
                    var attr = attrs[0] as FieldAttribute;
                    meta.Properties.Add(prop);
                    if (!Dialect.Column.IsSupported(prop.PropertyType))
                    {
                        throw new Exception(string.Concat("Type ", prop.PropertyType, " is not supported"));
                    }
                    if (string.IsNullOrEmpty(attr.Name))
                    {
                        // Writes back to the attribute instance, so later reads of attr.Name see
                        // the property name.
                        attr.Name = prop.Name;
                    }
                    var dbType = Dialect.Column.ToDbType(prop.PropertyType);
                    var fieldDef = Dialect.Column.CreateFieldDefinition(prop.PropertyType, attr.PrimaryKey, attr.IsNullable, attr.Size);
                    meta.Columns.Add(new TableColumn(attr.PrimaryKey, "[" + attr.Name + "]", dbType, fieldDef, "@" + attr.Name));
                }
            }
        }
    }
}
