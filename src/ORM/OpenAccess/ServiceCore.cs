/*
 * Maps an entity class to a MySQL table through reflection and hand-built SQL. Reads run SELECT *
 * on the whole table, fill one object per row by column name, and then filter, count or sort the
 * objects in memory. Writes issue one INSERT, UPDATE or DELETE statement per entity. A static weak
 * table for each entity type records the objects read or inserted, which turns a later Add of them
 * into Update. OrderBy sorts rows by named properties, and Extend with ExpressionExtensions.And
 * builds filters that GetList compiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using BrateRex.Qx.Extensions;
using MySqlConnector;

namespace BrateRex.Qx.ORM.OpenAccess
{
    /// <summary>
    /// Data access for one entity: the entity class is the table of the same name, its properties
    /// are the columns of the same name, and the properties marked [Key] identify a row. Reads load
    /// the rows and filter them with the compiled expression; every Add, Update and Delete writes
    /// at once, so the save flag the callers pass changes nothing.
    /// </summary>
    public class ServiceCore<T> where T : class, new()
    {
        /// <summary>
        /// These are the public writable properties, inherited ones included. INSERT builds both
        /// its column names and its parameters from this one array, so their order always matches.
        /// </summary>
        private static readonly PropertyInfo[] Columns = typeof(T).GetProperties().Where(p => p.CanWrite).ToArray();
        private static readonly PropertyInfo[] Keys = Columns.Where(p => p.IsDefined(typeof(KeyAttribute), true)).ToArray();
        // Rows read from the database: adding one of them again saves its changes instead.
        private static readonly ConditionalWeakTable<T, object> Loaded = new ConditionalWeakTable<T, object>();

        /// <summary>All rows this service reads from; a service may narrow them.</summary>
        protected virtual IList<T> LoadAll()
        {
            // The table name is the class name, so T_FAVORITY_HIS_Service runs SELECT * FROM
            // T_FAVORITY_HIS. Every GetList, GetOne and GetCount call loads the whole table here.
            return GetListBySQL<T>("SELECT * FROM " + typeof(T).Name);
        }

        public IList<T> GetList()
        {
            return GetList(null);
        }

        public IList<T> GetList(Expression<Func<T, bool>> where)
        {
            IEnumerable<T> rows = LoadAll();
            // The filter runs as compiled C#, not as SQL. String == is ordinal and case-sensitive,
            // and o.DELETEFLAG == 0 is false when DELETEFLAG is null.
            if (where != null) rows = rows.Where(where.Compile());
            return rows.ToList();
        }

        /// <summary>Every matching row; the fetch plan arguments do not limit the rows.</summary>
        public IList<T> GetList(Expression<Func<T, bool>> where, string[] fetchPaths, int maxFetchDepth, OrderBy orderBy)
        {
            IList<T> rows = GetList(where);
            return orderBy == null ? rows : orderBy.Sort(rows);
        }

        public T GetOne(Expression<Func<T, bool>> where)
        {
            // Returns null when nothing matches. With several matches, the first row the query
            // returned wins, because SELECT * carries no ORDER BY.
            return GetList(where).FirstOrDefault();
        }

        public int GetCount(Expression<Func<T, bool>> where)
        {
            return GetList(where).Count;
        }

        public void Add(T entity, bool isSave = true)
        {
            object mark;
            // An object that GetListBySQL<T> read, or that an earlier Add inserted, turns this Add
            // into an Update, so adding the same object twice does not insert it twice.
            if (Loaded.TryGetValue(entity, out mark))
            {
                Update(entity);
                return;
            }
            Execute("INSERT INTO " + typeof(T).Name + " (" + string.Join(",", Columns.Select(p => p.Name)) + ") VALUES ("
                + string.Join(",", Columns.Select(p => "@" + p.Name)) + ")", entity, Columns);
            // The object is marked only after the INSERT succeeds, so Add can be called again
            // after a failed insert.
            Loaded.Add(entity, null);
        }

        public void Add(IList<T> entities, bool isSave = true)
        {
            // Each entity is its own statement, so an exception stops the loop with the earlier
            // entities already written.
            foreach (T entity in entities) Add(entity);
        }

        public void Update(T entity, bool isSave = true)
        {
            // SETs every non-key column and matches on the keys, binding all Columns as
            // parameters. WhereKeys is built before Execute, so a type without [Key] throws before
            // any SQL runs.
            Execute("UPDATE " + typeof(T).Name + " SET " + string.Join(",", Columns.Except(Keys).Select(p => p.Name + "=@" + p.Name))
                + WhereKeys(), entity, Columns);
        }

        public void Update(IList<T> entities, bool isSave = true)
        {
            foreach (T entity in entities) Update(entity);
        }

        public void Delete(T entity, bool isSave = true)
        {
            Execute("DELETE FROM " + typeof(T).Name + WhereKeys(), entity, Keys);
        }

        public void Delete(IList<T> entities, bool isSave = true)
        {
            foreach (T entity in entities) Delete(entity);
        }

        public void Delete(Expression<Func<T, bool>> where, bool isSave = true)
        {
            // Loads and filters in memory, then deletes each match by its keys. When nothing
            // matches, no statement runs, even for a type without keys.
            Delete(GetList(where));
        }

        /// <summary>Runs the query and fills one TRow per row, columns to properties by name in any case.</summary>
        public IList<TRow> GetListBySQL<TRow>(string strSql, params DbParameter[] parameters) where TRow : new()
        {
            var rows = new List<TRow>();
            foreach (DataRow dr in ExecuteSqlToDataTable(strSql, parameters).Rows)
            {
                TRow row = new TRow();
                foreach (DataColumn dc in dr.Table.Columns)
                {
                    // The property is looked up for each column of each row. IgnoreCase lets a
                    // column named company_id fill the property COMPANY_ID.
                    PropertyInfo p = typeof(TRow).GetProperty(dc.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    // NULL columns, and columns with no writable property, are skipped. The
                    // property then keeps its default: null for int?, 0 for int.
                    if (p != null && p.CanWrite && dr[dc] != DBNull.Value) p.SetValue(row, ChangeType(dr[dc], p.PropertyType), null);
                }
                // Only rows of exactly type T are marked, so a later Add of one of them updates
                // instead of inserting.
                if (typeof(TRow) == typeof(T)) Loaded.Add(row as T, null);
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>The first column of the first row, as TCount; object returns the value as read.</summary>
        public TCount GetCountBySQL<TCount>(string strSql, params DbParameter[] parameters)
        {
            DataTable dt = ExecuteSqlToDataTable(strSql, parameters);
            // An empty result reads as null. For any TCount but object, null and DBNull become 0
            // before conversion: GetCountBySQL<int> gives 0 for no rows, and a long 5 from
            // COUNT(*) becomes int 5.
            object value = dt.Rows.Count == 0 ? null : dt.Rows[0][0];
            if (typeof(TCount) == typeof(object)) return (TCount)value;
            return (TCount)ChangeType(value == DBNull.Value ? 0 : value ?? 0, typeof(TCount));
        }

        public DataTable ExecuteSqlToDataTable(string strSql, params DbParameter[] parameters)
        {
            using (DbConnection con = DBHelper.Connection)
            using (DbCommand cmd = DBHelper.CreateCommand(strSql, con, null))
            {
                foreach (DbParameter parameter in parameters) cmd.Parameters.Add(parameter);
                DataTable dt = new DataTable();
                // The cast throws InvalidCastException unless DBHelper.CreateCommand returns a
                // MySqlCommand. Fill runs the query and loads every row into dt.
                new MySqlDataAdapter((MySqlCommand)cmd).Fill(dt);
                cmd.Parameters.Clear();
                return dt;
            }
        }

        protected static DbParameter Parameter(string strName, object value)
        {
            return DBHelper.CreateParameter(strName, value);
        }

        private static string WhereKeys()
        {
            if (Keys.Length == 0) throw new InvalidOperationException(typeof(T).Name + " has no key");
            // Without keys, no WHERE could single out a row, so the code throws above. For T_WO_BM
            // this builds WHERE WO_MA_EN=@WO_MA_EN AND WO_MA_ST=@WO_MA_ST AND WO_MA_CN=@WO_MA_CN
            // AND COMPANYID=@COMPANYID, in Columns order.
            return " WHERE " + string.Join(" AND ", Keys.Select(p => p.Name + "=@" + p.Name));
        }

        private static void Execute(string strSql, T entity, IEnumerable<PropertyInfo> properties)
        {
            using (DbConnection con = DBHelper.Connection)
            using (DbCommand cmd = DBHelper.CreateCommand(strSql, con, null))
            {
                foreach (PropertyInfo p in properties) cmd.Parameters.Add(Parameter(p.Name, p.GetValue(entity, null)));
                cmd.ExecuteNonQuery();
            }
        }

        private static object ChangeType(object value, Type type)
        {
            // A nullable target converts to its underlying type, so a long 5 bound for an int?
            // property becomes int 5.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A sort order such as "IC_IS_OR" or "IS_PO_NO_P ASC, SY_IS DESC", applied to the rows read.</summary>
    public class OrderBy
    {
        private readonly List<KeyValuePair<string, bool>> fields = new List<KeyValuePair<string, bool>>();

        public static OrderBy FromString(string strOrderBy)
        {
            var orderBy = new OrderBy();
            foreach (string item in strOrderBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = item.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Anything after the name other than DESC, ASC or nothing included, sorts
                // ascending. "IS_PO_NO_P ASC, SY_IS DESC" gives IS_PO_NO_P ascending, then SY_IS
                // descending.
                orderBy.fields.Add(new KeyValuePair<string, bool>(parts[0], parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)));
            }
            return orderBy;
        }

        public IList<T> Sort<T>(IEnumerable<T> rows)
        {
            IOrderedEnumerable<T> sorted = null;
            foreach (var field in fields)
            {
                // p is declared inside the loop, so each key lambda captures its own property
                // rather than the last one.
                PropertyInfo p = typeof(T).GetProperty(field.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                Func<T, object> key = row => p.GetValue(row, null);
                sorted = sorted == null
                    ? (field.Value ? rows.OrderByDescending(key) : rows.OrderBy(key))
                    : (field.Value ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
            }
            return (sorted ?? rows).ToList();
        }
    }

    /// <summary>Builds a filter one condition at a time.</summary>
    public static class Extend<T>
    {
        public static Expression<Func<T, bool>> TrueExpr
        {
            get { return o => true; }
        }
    }

    public static class ExpressionExtensions
    {
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            // Invoking right with left's parameter lets two separately written lambdas share one
            // parameter, and right is tested only when left holds. TrueExpr.And(o => o.COMPANYID
            // == c) gives o => true && (o.COMPANYID == c).
            var body = Expression.AndAlso(left.Body, Expression.Invoke(right, left.Parameters));
            return Expression.Lambda<Func<T, bool>>(body, left.Parameters);
        }
    }
}
