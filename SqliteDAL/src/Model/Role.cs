/*
 * Declares Role and Permission tables and the RolePermissions link table, whose two foreign keys
 * pair one role with one permission, giving the many-to-many relation Program reads back.
 */
using SqliteORM;

namespace SqliteDAL.Model
{
    [Table]
    public class Role
    {
        [PrimaryKey(true)]
        public long Id { get; set; }

        [Field]
        public string Name { get; set; }
    }

    [Table]
    public class RolePermissions
    {
        [ForeignKey(typeof(Role))]
        public long RoleId { get; set; }

        [ForeignKey(typeof(Permission))]
        public long PermissionId { get; set; }
    }

    [Table]
    public class Permission
    {
        [PrimaryKey(true)]
        public long Id { get; set; }

        [Field]
        public string Name { get; set; }
    }
}
