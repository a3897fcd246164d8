/*
 * Describes a table as the SQL sees it and moves values between database rows and objects. Each
 * TableColumn carries its SQL name, its field definition and its parameter name, plus the member
 * path from a row object to its value. GetValue walks that path to read a value, and SetValue
 * walks it to write one, creating the nested objects it needs on the way. A column with an empty
 * path reads and writes the AnonmousTable dictionary under its bracketed name instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SqliteORM
{
    public class TableMeta
    {
        public string TableName;
        /// <summary>
        /// When this is above zero, TableAdapter&lt;T&gt;.Open creates the table once it has
        /// formatted the name, and the DbConnection constructor skips it.
        /// </summary>
        public int TableParamCount;
        public List<TableColumn> Columns;
        public List<MemberInfo> Properties;
    }

    public class TableColumn
    {
        public readonly bool IsPrimaryKey;
        public readonly string Name;
        public readonly string DbType;
        public readonly string FieldDefinition;
        public readonly string ParameterName;

        /// <summary>
        /// The members that lead from the row to the value; none for an AnonmousTable row
        /// </summary>
        internal readonly MemberInfo[] Path;

        internal TableColumn(bool isPrimaryKey, string name, string dbType, string fieldDefinition, string parameterName, params MemberInfo[] path)
        {
            IsPrimaryKey = isPrimaryKey;
            Name = name;
            DbType = dbType;
            FieldDefinition = fieldDefinition;
            ParameterName = parameterName;
            Path = path;
        }

        internal bool AutoIncrement
        {
            // True only when the path's last member carries [PrimaryKey(true)]. An empty path, as
            // on an anonymous row, gives false, so CreateUpdate finds no auto key there.
            get { return Path.LastOrDefault()?.GetCustomAttribute<PrimaryKeyAttribute>()?.AutoIncrement == true; }
        }

        internal static Type TypeOf(MemberInfo member)
        {
            return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
        }

        private static object ValueOf(MemberInfo member, object target)
        {
            return member is FieldInfo ? ((FieldInfo)member).GetValue(target) : ((PropertyInfo)member).GetValue(target);
        }

        public object GetValue(object row)
        {
            if (Path.Length == 0)
            {
                // Name keeps the brackets AnonymousAdapter put on it, so the key is "[Id]", not
                // "Id".
                return ((AnonmousTable)row).Values[Name];
            }
            foreach (var member in Path)
            {
                // A null object anywhere along the path makes the result null instead of throwing.
                // For example, a null embedded object reads as null for each of its columns.
                row = row == null ? null : ValueOf(member, row);
            }
            return row;
        }

        /// <summary>
        /// Builds the classes on the path where they are missing, and converts the database value
        /// to the member's type
        /// </summary>
        internal void SetValue(object row, object value)
        {
            if (Path.Length == 0)
            {
                ((AnonmousTable)row).Values[Name] = value;
                return;
            }
            foreach (var member in Path)
            {
                var type = TypeOf(member);
                // Each member before the last yields the nested object, created with its
                // parameterless constructor when it is null. The last member gets the database
                // value: DBNull becomes null, and anything else is converted with the invariant
                // culture, so a long 5 from SQLite becomes an int 5 for an int member.
                var next = member != Path.Last() ? ValueOf(member, row) ?? Activator.CreateInstance(type)
                    : value is DBNull ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                if (member is FieldInfo)
                {
                    ((FieldInfo)member).SetValue(row, next);
                }
                else
                {
                    ((PropertyInfo)member).SetValue(row, next);
                }
                // Step into the object just set, so that the next member on the path is applied to
                // it.
                row = next;
            }
        }
    }
}
