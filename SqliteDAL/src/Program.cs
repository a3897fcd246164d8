/*
 * Runs a console demo against an in-memory SQLite database. It initialises the connection with
 * this assembly and echoes every SQL statement to the console. Inside one DbConnection scope it
 * saves, reads, updates and deletes rows and tries a transaction. It then calls demos for paging,
 * parameterised table names, lambda filters, a many-to-many query and nested class fields. Each
 * demo opens its own TableAdapter and disposes it when done, and the program waits for a key
 * before exiting.
 */
using System;
using System.Reflection;
using SqliteDAL.Model;
using System.Linq;
using SqliteORM;

namespace SqliteDAL
{
    class Program
    {
        static void Main(string[] args)
        {
            // Data Source=:memory: keeps the SQLite database in memory rather than in a file.
            DbConnection.Initialise("Data Source=:memory:", Assembly.GetExecutingAssembly());
            {
                //To Debug - handle database statements in raw form
                DbConnection.SqlListeners += DbConnection_SqlListeners;

                // Every demo call below sits inside this DbConnection's using block, which is
                // disposed after EmbeddedClassDemo returns.
                using (new DbConnection())
                {
                    var simple = new SimpleTable { Id = 5, Test = "Hello", When = DateTime.UtcNow };
                    // The second Save below reuses Id 5, so both writes go through CreateUpdate
                    // for the same key.
                    simple.Save();

                    Console.WriteLine("Simple[5]: Test='{0}'", SimpleTable.Read(5).Test);

                    simple.Test = "Updated";
                    simple.Save();
                    Console.WriteLine("Simple[5]: Test='{0}'", SimpleTable.Read(5).Test);

                    SimpleTable.Delete(5);
                    // Prints null or not null depending on whether row 5 remains after the Delete
                    // above.
                    Console.WriteLine("Simple[5]: {0}", SimpleTable.Read(5) == null ? "null" : "not null");

                    //Try with a transaction
                    using (var transaction = DbTransaction.Open())
                    {
                        // No commit call appears before the transaction is disposed; the line
                        // after the block reports whether row 9 was kept.
                        var other = new SimpleTable { Id = 9, Test = "Hello" };
                        other.Save();
                    }
                    Console.WriteLine("Simple[9]: {0}", SimpleTable.Read(9) == null ? "null" : "not null");
                    
                    SimpleEntityDemo();
                    BigListRowSelect();
                    ParameterizedTableNameDemo();

                    ExpressionTreeDemo();

                    RolesPermissionsDemo();

                    EmbeddedClassDemo();
                }
            }

            Console.ReadKey();
        }

        /// <summary>
        /// Saves a row with nested Money, Order and Address objects without setting Id, then reads
        /// it back by t.Id and prints each nested value.
        /// </summary>
        private static void EmbeddedClassDemo()
        {
            var t = new EmbeddedClassTable();
            t.Amount = new Money { CurrencyCode = "aaa", Value = 23 };
            t.Order = new Order { OrderId = 99, Address = new Address { AddressId = 11, Line1 = "Line1" } };
            t.Save();
            var r = EmbeddedClassTable.Read(t.Id);
            Console.WriteLine(string.Format("Id: {0}  Amount: {1} Code: {2} OrderId: {3} AddressId: {4} Line:{5} ", r.Id, r.Amount.Value, r.Amount.CurrencyCode, r.Order.OrderId, r.Order.Address.AddressId, r.Order.Address.Line1));
        }

        /// <summary>
        /// Writes 200 NumberTable rows with Random 0 to 199, then prints them in 20 pages of 10,
        /// ordered by Random.
        /// </summary>
        private static void BigListRowSelect()
        {
            using (TableAdapter<NumberTable> table = TableAdapter<NumberTable>.Open())
            {
                Console.WriteLine("Writing 200 rows");
                for (int i = 0; i < 200; i++)
                    table.CreateUpdate(new NumberTable { Random = i });
                for (int p = 0; p < 20; p++)
                {
                    Console.Write(string.Format("{0:00}: ", p));
                    // p runs 0 to 19 with page size 10, covering the 200 rows; {0:000} pads each
                    // value to three digits, so 7 prints as 007.
                    foreach (var item in table.Select().OrderBy(t => t.Random).TakePage(p, 10))
                        Console.Write(string.Format("{0:000} ", item.Random));
                    Console.WriteLine();
                }
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Attached to DbConnection.SqlListeners in Main; prints each SQL string it receives, then
        /// a blank line.
        /// </summary>
        private static void DbConnection_SqlListeners(string sql)
        {
            Console.WriteLine("SQL: " + sql);
            Console.WriteLine("");
        }

        /// <summary>
        /// Clears NumberTable and fills it with 100 values from r.Next(200), each from 0 to 199,
        /// then selects with lambda filters. It then writes three SimpleTable rows and lists every
        /// row with Id &gt;= 0.
        /// </summary>
        private static void ExpressionTreeDemo()
        {
            Console.WriteLine("Lambda to Sql (expression tree) demo.");
            Random r = new Random();
            using (var table = TableAdapter<NumberTable>.Open())
            {
                //Clear the table
                table.DeleteAll();

                //Write 100 rows, note this is a bad way to do it in real life (without using a 'transaction')
                Console.WriteLine("Writing 100 rows... (wait)");
                for (int i = 0; i < 100; i++)
                    table.CreateUpdate(new NumberTable { Random = r.Next(200) });

                Console.WriteLine("Select from RandomNumbers table, where between 10 and 30 then Order");
                // Both bounds are strict, so only values 11 through 29 pass the filter.
                foreach (var nt in table.Select().Where(t => t.Random > 10 && t.Random < 30).OrderBy(t => t.Random))
                    Console.WriteLine(nt.Random);
            }

            Console.WriteLine();

            using (var table = TableAdapter<SimpleTable>.Open())
            {
                // This overload passes column values by position, here Id 23, Test and When,
                // instead of an entity; row 24 below gets a null Test.
                table.CreateUpdate(23, "this is a test", DateTime.Now);
                var st = new SimpleTable { Id = 22, Test = "my lovely test", When = DateTime.Now.AddDays(1) };
                table.CreateUpdate(st);
                table.CreateUpdate(24, null, DateTime.Now);

                Console.WriteLine("Select from SimpleTable where Id >= (some expression)");
                foreach (var p in table.Select().Where(t => t.Id >= 0))
                {
                    Console.WriteLine("{0} {1} {2}", p.Id, p.Test, p.When);
                }
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Opens SimpleTable by its name rather than by a type and prints each row by walking
        /// table.Meta.Columns, reading each value with GetValue.
        /// </summary>
        private static void AnonymousTableDemo()
        {
            //Select by a string only, so easy to write generic table methods
            using (var table = AnonymousAdapter.Open("SimpleTable"))
            {
                Console.WriteLine("Anonymous table. Read from 'SimpleTable'");
                foreach (var row in table.Select())
                {
                    foreach (var f in table.Meta.Columns)
                        Console.Write(f.Name + " ='" + f.GetValue(row) + "' ");
                    Console.WriteLine("");
                }
                Console.WriteLine("");
            }
        }

        /// <summary>
        /// Open(2) supplies the argument for ParamTable's Param_{0} name pattern; each single-value
        /// CreateUpdate sets only Id.
        /// </summary>
        private static void ParameterizedTableNameDemo()
        {
            using (var table = TableAdapter<ParamTable>.Open(2))
            {
                table.CreateUpdate(23);
                table.CreateUpdate(17);
                table.CreateUpdate(99);
                table.CreateUpdate(100);

                Console.WriteLine("ParamTable 2");
                // Of ids 23, 17, 99 and 100, only 99 and 100 satisfy Id >= 99.
                foreach (var t in table.Select().Where(Where.GreaterOrEqual("Id", 99)))
                {
                    Console.WriteLine("{0}", t.Id);
                }
            }
        }

        /// <summary>
        /// Writes rows 23 and 22, reads and updates row 23, deletes by key 2 and lists the rows
        /// that match a combined condition.
        /// </summary>
        private static void SimpleEntityDemo()
        {
            using (var table = TableAdapter<SimpleTable>.Open())
            {
                table.CreateUpdate(23, "this is a test", DateTime.Now);
                var st = new SimpleTable { Id = 22, Test = "my lovely test", When = DateTime.Now.AddDays(1) };
                table.CreateUpdate(st);

                //Update by reading the row first
                var entity = table.Read(23);
                // Writes the read entity back under the same key 23, so CreateUpdate replaces the
                // earlier Test value.
                entity.Test = "updated";
                table.CreateUpdate(entity);

                //Delete by Key value
                table.Delete(2);

                // The filter keeps rows whose When is at most one hour from now and whose Id is at
                // most 23, so row 22, dated a day ahead, is left out. When is bracketed because
                // WHEN is an SQL keyword.
                Console.WriteLine("Simple table");
                //Select
                foreach (var t in table.Select().Where(Where.And(Where.LessOrEqual("[When]", DateTime.Now.AddHours(1)), Where.LessOrEqual("Id", 23))))
                {
                    Console.WriteLine("{0} {1} {2}", t.Id, t.Test, t.When);
                }
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Clears and refills Role, Permission and RolePermissions, then reads them through
        /// Mash&lt;Role, RolePermissions, Permission&gt;, printing Table1.Name and Table3.Name for
        /// each row.
        /// </summary>
        private static void RolesPermissionsDemo()
        {
            Role role1 = new Role { Name = "Admin" }, role2 = new Role { Name = "Group" };
            Permission permission1 = new Permission { Name = "Fire" }, permission2 = new Permission { Name = "Cook" }, permission3 = new Permission { Name = "Lick" };

            //Write the Roles
            using (var table = TableAdapter<Role>.Open())
            {
                table.DeleteAll();
                table.CreateUpdate(role1);
                table.CreateUpdate(role2);
            }
            //Write the permissions
            using (var table = TableAdapter<Permission>.Open())
            {
                table.DeleteAll();
                table.CreateUpdate(permission1);
                table.CreateUpdate(permission2);
                table.CreateUpdate(permission3);
            }
            //Write RolePermissions
            using (var table = TableAdapter<RolePermissions>.Open())
            {
                table.DeleteAll();
                // The ids are read from the objects after the saves above. Admin links to Fire,
                // Cook and Lick, and Group to Cook and Lick.
                table.CreateUpdate(role1.Id, permission1.Id);
                table.CreateUpdate(role1.Id, permission2.Id);
                table.CreateUpdate(role1.Id, permission3.Id);

                table.CreateUpdate(role2.Id, permission2.Id);
                table.CreateUpdate(role2.Id, permission3.Id);
            }

            using (var table = TableAdapter<Mash<Role, RolePermissions, Permission>>.Open())
            {
                Console.WriteLine("Role \tPermission (many-to-many)");
                foreach (var row in table.Select())
                {
                    Console.WriteLine("{0}\t{1}", row.Table1.Name, row.Table3.Name);
                }

                Console.WriteLine();
                Console.WriteLine("Roles with 'Cook' permission");
                // The filter names the column t3.Name, matching Table3. By the links written
                // above, both Admin and Group hold Cook.
                foreach (var row in table.Select().Where(Where.Equal("t3.Name", "Cook")))
                {
                    Console.WriteLine("{0}\t{1}", row.Table1.Name, row.Table3.Name);
                }
            }
        }
    }
}
