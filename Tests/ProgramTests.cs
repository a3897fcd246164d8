/*
 * Drives the SqliteDAL program's demo methods through reflection against an in-memory database and
 * checks what they print. The tests also check the ORM's own behaviour: save, read and delete,
 * rollback on dispose, paging, parameterised table names, expression translation, many-to-many
 * joins, embedded classes, anonymous tables and auto keys. Run sets up the shared connection
 * around each action and captures the console output. After then picks out the lines that follow a
 * heading.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SqliteDAL.Model;
using SqliteORM;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Guid is not among the Dialect types, so opening an adapter on this class is expected to
    /// throw.
    /// </summary>
    [Table]
    public class UnsupportedTable
    {
        [Field]
        public Guid Id { get; set; }
    }

    /// <summary>
    /// Each Money member expands into its own columns, named from the outer and inner member names,
    /// such as [Price_Value].
    /// </summary>
    [Table]
    public class PaymentTable
    {
        [Field]
        public Money Price;
        [Field]
        public Money Paid;
    }

    public class ProgramTests
    {
        /// <summary>
        /// The program class is found by name in SimpleTable's assembly, and its demo methods are
        /// private static ones reached through reflection.
        /// </summary>
        private static readonly Type program = typeof(SimpleTable).Assembly.GetType("SqliteDAL.Program");

        /// <summary>
        /// Runs the action inside Main's set-up and gives back the lines that it printed
        /// </summary>
        private static string[] Run(Action action)
        {
            // Each run gets a new in-memory database. It lives only as long as the connection
            // opened below, so the tables and rows of one test are gone before the next test
            // starts.
            DbConnection.Initialise("Data Source=:memory:", program.Assembly);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                using (new DbConnection())
                    action();
            }
            finally
            {
                // The console is restored in the finally block, so a failing assertion doesn't
                // leave later output going to the captured writer.
                Console.SetOut(console);
            }
            // A trailing newline leaves an empty last element, and several tests expect "" at the
            // end of a printed block.
            return output.ToString().Split(Environment.NewLine);
        }

        private static void Invoke(string name)
        {
            program.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        private static string[] Demo(string name)
        {
            return Run(() => Invoke(name));
        }

        private static string[] After(string[] lines, string line, int count)
        {
            // Returns up to count lines after the first line equal to the heading, or nothing if
            // the heading is absent. For example, After(["a", "H", "x", "y"], "H", 1) gives ["x"].
            return lines.SkipWhile(l => l != line).Skip(1).Take(count).ToArray();
        }

        [Fact]
        public void MainSavesReadsAndDeletesThroughTableBaseAndShowsItsSql()
        {
            // The program's own listener is hooked so that the SQL it prints with the "SQL: "
            // prefix can be asserted. SqlListeners is static, so the listener is removed
            // afterwards and later tests don't print SQL.
            var listener = (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), program.GetMethod("DbConnection_SqlListeners", BindingFlags.NonPublic | BindingFlags.Static));
            DbConnection.SqlListeners += listener;
            var lines = Run(() =>
            {
                var simple = new SimpleTable { Id = 5, Test = "Hello", When = DateTime.UtcNow };
                simple.Save();
                Assert.Equal("Hello", SimpleTable.Read(5).Test);
                simple.Test = "Updated";
                simple.Save();
                Assert.Equal("Updated", SimpleTable.Read(5).Test);
                SimpleTable.Delete(5);
                Assert.Null(SimpleTable.Read(5));
            });
            DbConnection.SqlListeners -= listener;
            // The CREATE statement runs in the DbConnection constructor inside Run, after the
            // listener was added, so it is captured too.
            Assert.Contains("SQL: CREATE TABLE IF NOT EXISTS SimpleTable ([Id] INTEGER PRIMARY KEY, [Test] TEXT, [When] DATETIME)", lines);
            // The parameter number depends on the shared counter in Where, so only the prefix up
            // to @w is fixed.
            Assert.Contains(lines, l => l.StartsWith("SQL: DELETE FROM SimpleTable WHERE ([Id] = @w"));
        }

        [Fact]
        public void TransactionDisposedWithoutCommitLeavesNothing()
        {
            Run(() =>
            {
                // Disposing the transaction issues ROLLBACK and nothing commits, so the save is
                // undone before the Read.
                using (DbTransaction.Open())
                    new SimpleTable { Id = 9, Test = "Hello" }.Save();
                Assert.Null(SimpleTable.Read(9));
            });
        }

        [Fact]
        public void SimpleEntityDemoSelectsRow23Only()
        {
            var lines = After(Demo("SimpleEntityDemo"), "Simple table", 2);
            Assert.StartsWith("23 updated ", lines[0]);
            Assert.Equal("", lines[1]);
        }

        [Fact]
        public void BigListRowSelectPrintsSortedPages()
        {
            // The 21 lines are 20 pages of ten sorted numbers each, followed by the empty last
            // line.
            var lines = After(Demo("BigListRowSelect"), "Writing 200 rows", 21);
            Assert.Equal("03: 030 031 032 033 034 035 036 037 038 039 ", lines[3]);
            Assert.Equal("19: 190 191 192 193 194 195 196 197 198 199 ", lines[19]);
            Assert.Equal("", lines[20]);
        }

        [Fact]
        public void ParameterizedTableNameDemoReadsParam2()
        {
            var lines = Run(() =>
            {
                Invoke("ParameterizedTableNameDemo");
                // Open(2) fills the name placeholder with 2, reaching the same table the demo
                // wrote to.
                Assert.Equal(4, TableAdapter<ParamTable>.Open(2).Select().Count());
            });
            Assert.Equal(new[] { "99", "100", "" }, After(lines, "ParamTable 2", 3));
        }

        [Fact]
        public void ExpressionTreeDemoFiltersAndOrders()
        {
            var lines = Demo("ExpressionTreeDemo");
            var numbers = After(lines, "Select from RandomNumbers table, where between 10 and 30 then Order", 100).TakeWhile(l => l != "").Select(int.Parse).ToArray();
            // The bounds 11 and 29 mean the demo's filter between 10 and 30 excludes both ends.
            Assert.All(numbers, n => Assert.InRange(n, 11, 29));
            Assert.Equal(numbers.OrderBy(n => n), numbers);
            lines = After(lines, "Select from SimpleTable where Id >= (some expression)", 4);
            Assert.StartsWith("22 my lovely test ", lines[0]);
            Assert.StartsWith("23 this is a test ", lines[1]);
            Assert.StartsWith("24  ", lines[2]);
            Assert.Equal("", lines[3]);
        }

        [Fact]
        public void RolesPermissionsDemoJoinsManyToMany()
        {
            var lines = Demo("RolesPermissionsDemo");
            Assert.Equal(new[] { "Admin\tFire", "Admin\tCook", "Admin\tLick", "Group\tCook", "Group\tLick", "" }, After(lines, "Role \tPermission (many-to-many)", 6));
            Assert.Equal(new[] { "Admin\tCook", "Group\tCook", "" }, After(lines, "Roles with 'Cook' permission", 3));
        }

        [Fact]
        public void EmbeddedClassDemoSavesAndReadsBackEmbeddedClasses()
        {
            Assert.Contains("Id: 1  Amount: 23 Code: aaa OrderId: 99 AddressId: 11 Line:Line1 ", Demo("EmbeddedClassDemo"));
        }

        [Fact]
        public void AnonymousTableDemoReadsTableByName()
        {
            var lines = Run(() =>
            {
                // Rows 22 and 24 are written before the demo so it has rows to print. Row 24's
                // unset members come back as empty text and as DateTime's default.
                new SimpleTable { Id = 22, Test = "my lovely test", When = new DateTime(2026, 12, 14) }.Save();
                new SimpleTable { Id = 24 }.Save();
                Invoke("AnonymousTableDemo");
            });
            Assert.Equal(new[] { "[Id] ='22' [Test] ='my lovely test' [When] ='2026-12-14 00:00:00' ", "[Id] ='24' [Test] ='' [When] ='0001-01-01 00:00:00' ", "" }, After(lines, "Anonymous table. Read from 'SimpleTable'", 3));
        }

        [Fact]
        public void EmbeddedColumnsTakeTheirMemberNamesAndUnsupportedTypesAreRefused()
        {
            Assert.Equal(new[] { "[Price_Value]", "[Price_CurrencyCode]", "[Paid_Value]", "[Paid_CurrencyCode]" }, TableAdapter<PaymentTable>.Open().Meta.Columns.Select(c => c.Name));
            Assert.Equal("Type System.Guid is not supported", Assert.Throws<Exception>(() => TableAdapter<UnsupportedTable>.Open()).Message);
        }

        [Fact]
        public void AutoKeyIsWrittenBackOnlyWhenZero()
        {
            Run(() =>
            {
                var table = TableAdapter<NumberTable>.Open();
                var added = new NumberTable { Random = 1 };
                var given = new NumberTable { Id = 7, Random = 2 };
                table.CreateUpdate(added);
                table.CreateUpdate(given);
                // added has Id 0, so SQLite gives it key 1 in the empty table and the key is
                // written back. given keeps 7, because only a zero key is cleared.
                Assert.Equal(new long[] { 1, 7 }, new[] { added.Id, given.Id });
                Assert.Equal(2, table.Read(7).Random);
            });
        }

        [Fact]
        public void LambdaTranslatesOrEqualityAndCapturedValues()
        {
            var wanted = 3;
            Run(() =>
            {
                var table = TableAdapter<NumberTable>.Open();
                for (var i = 0; i < 5; i++)
                    table.CreateUpdate(new NumberTable { Random = i });
                // The rows get ids 1 to 5 with Random 0 to 4. The filter keeps Random 1 (id 2) and
                // Random 3 (id 4), ordering by id keeps them in that order, and the in-memory LINQ
                // Select maps them to 3 and 1.
                Assert.Equal(new[] { 3, 1 }, table.Select().Where(t => t.Random == 1 || t.Random == wanted).OrderBy(t => t.Id).Select(t => 4 - t.Random));
            });
        }
    }
}
