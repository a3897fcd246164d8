using System;

namespace SqliteORM
{
    /// <summary>
    /// The name may hold "{0}" placeholders, filled by TableAdapter&lt;T&gt;.Open(args)
    /// </summary>
    public class TableAttribute : Attribute
    {
        public TableAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class FieldAttribute : Attribute
    {
        public string Name { get; set; }
        public bool PrimaryKey { get; set; }
        public bool IsNullable { get; set; } = true;
        public int Size { get; set; }
    }

    /// <summary>
    /// With autoIncrement, SQLite gives the key when a row is inserted with a key of 0
    /// </summary>
    public class PrimaryKeyAttribute : FieldAttribute
    {
        public PrimaryKeyAttribute(bool autoIncrement = false)
        {
            PrimaryKey = true;
            AutoIncrement = autoIncrement;
        }

        public bool AutoIncrement { get; private set; }
    }

    /// <summary>
    /// A column that holds the primary key of the table class given
    /// </summary>
    public class ForeignKeyAttribute : FieldAttribute
    {
        public ForeignKeyAttribute(Type table)
        {
            Table = table;
        }

        public Type Table { get; private set; }
    }
}
