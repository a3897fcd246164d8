/*
 * Declares a table keyed by a string, with one private decimal field.
 */
using SqliteORM;

namespace SqliteDAL.Model
{
    [Table]
    public class DecimalTable
    {
        [PrimaryKey]
        public string Key { get; set; }

        [Field]
        private decimal DecimalField { get; set; }
    }
}
