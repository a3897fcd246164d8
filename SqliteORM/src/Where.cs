/*
 * Builds parameterised SQL conditions as text plus named values. Each value becomes a parameter
 * named @wN from a shared counter, and Combine wraps both sides in parentheses and merges their
 * value dictionaries. Of turns a lambda body into the same form, recursing through its binary
 * nodes. Query<T> uses the result for its WHERE and ORDER BY text, and TableAdapter<T> uses it for
 * key lookups and deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SqliteORM
{
    /// <summary>
    /// A condition in SQL text; its values go in as parameters
    /// </summary>
    public class Where
    {
        /// <summary>
        /// The counter is shared by every Where that is built, so the dictionaries merged by
        /// Combine and by Query.Where get distinct parameter names.
        /// </summary>
        private static int count;
        private static readonly Dictionary<ExpressionType, string> operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.AndAlso, " AND " },
            { ExpressionType.OrElse, " OR " },
            { ExpressionType.Equal, " = " },
            { ExpressionType.NotEqual, " <> " },
            { ExpressionType.LessThan, " < " },
            { ExpressionType.LessThanOrEqual, " <= " },
            { ExpressionType.GreaterThan, " > " },
            { ExpressionType.GreaterThanOrEqual, " >= " }
        };

        internal string Sql;
        internal Dictionary<string, object> Values = new Dictionary<string, object>();

        public static Where And(Where left, Where right)
        {
            return Combine(left, " AND ", right);
        }

        public static Where LessOrEqual(string column, object value)
        {
            return Combine(new Where { Sql = column }, " <= ", Value(value));
        }

        public static Where GreaterOrEqual(string column, object value)
        {
            return Combine(new Where { Sql = column }, " >= ", Value(value));
        }

        public static Where Equal(string column, object value)
        {
            return Combine(new Where { Sql = column }, " = ", Value(value));
        }

        /// <summary>
        /// Translates the comparisons, && and || of a lambda's body; a member of its parameter is
        /// the member's column, anything else is evaluated into a parameter
        /// </summary>
        internal static Where Of(Expression expression, TableMeta meta)
        {
            var binary = expression as BinaryExpression;
            if (binary != null)
            {
                // A binary operator missing from the table, such as +, makes this lookup throw
                // KeyNotFoundException. For example, t => t.Random == 1 || t.Random == wanted
                // gives "(([Random] = @wN) OR ([Random] = @wN+1))".
                return Combine(Of(binary.Left, meta), operators[binary.NodeType], Of(binary.Right, meta));
            }
            var member = expression as MemberExpression;
            if (member != null && member.Expression is ParameterExpression)
            {
                // Only columns whose path is a single member can match, so nested columns can't be
                // named this way. First throws InvalidOperationException when no column has the
                // member's name.
                return new Where { Sql = meta.Columns.First(c => c.Path.Length == 1 && c.Path[0].Name == member.Member.Name).Name };
            }
            // Anything else, such as a captured local or a method call, is compiled and run now,
            // so its value is fixed when the query is built.
            return Value(Expression.Lambda(expression).Compile().DynamicInvoke());
        }

        private static Where Value(object value)
        {
            // Because the counter is incremented before use, the first name handed out is @w1.
            var name = "@w" + ++count;
            return new Where { Sql = name, Values = { { name, value } } };
        }

        private static Where Combine(Where left, string op, Where right)
        {
            return new Where { Sql = "(" + left.Sql + op + right.Sql + ")", Values = left.Values.Concat(right.Values).ToDictionary(v => v.Key, v => v.Value) };
        }
    }
}
