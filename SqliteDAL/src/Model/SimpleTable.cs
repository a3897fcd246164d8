/*
 * Declares a table with an id, text and timestamp, saved through the TableBase helpers.
 */
using System;
using SqliteORM;

namespace SqliteDAL.Model
{
    [Table]
    public class SimpleTable : TableBase<SimpleTable>
    {
        [PrimaryKey]
        public long Id { get; set; }

        [Field]
        public string Test { get; set; }

        [Field]
        public DateTime When { get; set; }
    }
}
