/*
 * Declares a numbered table whose Random property carries the field name SomeRandom.
 */
using SqliteORM;

namespace SqliteDAL.Model
{
    [Table]
    public class NumberTable
    {
        [PrimaryKey(true)]
        public long Id { get; set; }

        [Field(Name = "SomeRandom")]
        public int Random { get; set; }
    }
}
