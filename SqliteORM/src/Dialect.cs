/*
 * Maps the CLR types a column may have to SQLite type names, and builds the text that follows a
 * column's name in CREATE TABLE.
 */
using System;
using System.Collections.Generic;

namespace SqliteORM
{
    internal static class Dialect
    {
        internal static class Column
        {
            /// <summary>
            /// Only these five types are known, and int and long both become INTEGER.
            /// </summary>
            private static readonly Dictionary<Type, string> types = new Dictionary<Type, string>
            {
                { typeof(long), "INTEGER" },
                { typeof(int), "INTEGER" },
                { typeof(string), "TEXT" },
                { typeof(DateTime), "DATETIME" },
                { typeof(decimal), "NUMERIC" }
            };

            internal static bool IsSupported(Type type)
            {
                return types.ContainsKey(type);
            }

            internal static string ToDbType(Type type)
            {
                return types[type];
            }

            internal static string CreateFieldDefinition(Type type, bool primaryKey, bool isNullable, int size)
            {
                // For example, a non-nullable string of size 50 that is not a key gives "TEXT(50)
                // NOT NULL", and a nullable long key of size 0 gives "INTEGER PRIMARY KEY".
                return string.Format("{0}{1}{2}{3}", ToDbType(type), size > 0 ? "(" + size + ")" : "", primaryKey ? " PRIMARY KEY" : "", isNullable ? "" : " NOT NULL");
            }
        }
    }
}
