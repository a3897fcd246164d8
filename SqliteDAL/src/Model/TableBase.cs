/*
 * Gives a table class instance and static helpers that each open a TableAdapter for T, run one
 * operation and dispose the adapter when the using block ends. Callers therefore never hold an
 * adapter between calls.
 */
using System;
using SqliteORM;

namespace SqliteDAL.Model
{
    [Serializable]
    public abstract class TableBase<T>
    {
        /// <summary>
        /// Writes this instance through CreateUpdate on a fresh adapter for T.
        /// </summary>
        public virtual void Save()
        {
            using (var table = TableAdapter<T>.Open())
                table.CreateUpdate(this);
        }

        public static void Do(Action<TableAdapter<T>> action)
        {
            using (var table = TableAdapter<T>.Open())
                action(table);
        }

        public static void Delete(params object[] args)
        {
            using (var table = TableAdapter<T>.Open())
                table.Delete(args);
        }

        /// <summary>
        /// Read an instance of the table based on its primary key
        /// </summary>
        /// <param name="args">The primary key</param>
        /// <returns>An instance of the class</returns>
        public static T Read(params object[] args)
        {
            using (var table = TableAdapter<T>.Open())
                return table.Read(args);
        }
        /// <summary>
        /// Returns whatever the action builds, computed while the adapter is still open.
        /// </summary>
        public static TReturn Get<TReturn>(Func<TableAdapter<T>, TReturn> action) where TReturn : class 
        {
            using (var table = TableAdapter<T>.Open())
                return action(table);
        }
    }
}
