/*
 * Declares a table named by the pattern Param_{0}, filled when opened.
 */
using SqliteORM;

namespace SqliteDAL.Model
{
    [Table("Param_{0}")]
    public class ParamTable
    {
        [PrimaryKey]
        public long Id { get; set; }
    }
}
