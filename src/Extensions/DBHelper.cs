/*
 * Wraps MySqlConnector behind the provider-neutral DbConnection, DbCommand and DbParameter types,
 * so callers see only System.Data.Common. The query overloads all lead to the five-argument
 * QueryToDataSet, which fills a DataSet through a data adapter. The one-argument QueryToDataSet
 * turns its error string into an exception. QueryData and the one-argument UpdataToDatabase read
 * the open Connection property and dispose that connection when they finish.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace BrateRex.Qx.Extensions
{
    /// <summary>
    /// Raw SQL against the application's database. The connection string is the config's
    /// connection string "DBConnection". Methods that return a string return "" on success and
    /// the error message otherwise.
    /// </summary>
    public static class DBHelper
    {
        public static string ConnectString
        {
            // If the config has no "DBConnection" entry, the indexer returns null and this line
            // throws NullReferenceException.
            get { return ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString; }
        }

        /// <summary>A new connection, already open; the caller closes it.</summary>
        public static DbConnection Connection
        {
            get
            {
                // Every read of this property makes and opens a separate connection, so each
                // caller must dispose its own, as the using blocks below do.
                DbConnection con = CreateConnection(ConnectString);
                con.Open();
                return con;
            }
        }

        public static DbConnection CreateConnection(string strConnectString)
        {
            return new MySqlConnection(strConnectString);
        }

        public static DbCommand CreateCommand(string strSql, DbConnection con, DbTransaction tran)
        {
            // Null con and tran pass through these casts unchanged, which lets the overload below
            // fill them in later. A connection or transaction from another provider throws
            // InvalidCastException here.
            return new MySqlCommand(strSql, (MySqlConnection)con, (MySqlTransaction)tran);
        }

        public static DbParameter CreateParameter(string strName, object value)
        {
            // A null value becomes DBNull.Value, so the parameter sends SQL NULL.
            return new MySqlParameter(strName, value ?? DBNull.Value);
        }

        public static DataSet QueryToDataSet(string strSql)
        {
            DataSet ds = new DataSet();
            string strInfo = QueryToDataSet(ConnectString, strSql, ds);
            if (strInfo != "") throw new InvalidOperationException(strInfo);
            return ds;
        }

        public static string QueryToDataSet(string strConnectString, string strSql, DataSet ds)
        {
            // "Table" is also the name DataAdapter.Fill gives a table when none is named.
            return QueryToDataSet(strConnectString, strSql, ds, "Table");
        }

        public static string QueryToDataSet(string strConnectString, string strSql, DataSet ds, string strTableName, params DbParameter[] parameters)
        {
            try
            {
                using (DbConnection con = CreateConnection(strConnectString))
                using (DbDataAdapter da = new MySqlDataAdapter(strSql, (MySqlConnection)con))
                {
                    // Parameters go on the adapter's SelectCommand before Fill, so named
                    // placeholders in strSql can resolve.
                    foreach (DbParameter parameter in parameters) da.SelectCommand.Parameters.Add(parameter);
                    // The connection is still closed here, so Fill opens it for the query and
                    // closes it again afterwards.
                    da.Fill(ds, strTableName);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>The first column of the first row.</summary>
        public static object QueryData(string strSql)
        {
            using (DbConnection con = Connection)
            using (DbCommand cmd = CreateCommand(strSql, con, null))
            {
                // ExecuteScalar returns null when there are no rows and DBNull.Value when the
                // first value is NULL. Unlike the string-returning methods, this one lets
                // exceptions propagate.
                return cmd.ExecuteScalar();
            }
        }

        public static string UpdataToDatabase(string strSql)
        {
            try
            {
                using (DbConnection con = Connection)
                {
                    // The command starts with no SQL or connection; the overload sets both before
                    // running it.
                    return UpdataToDatabase(con, CreateCommand(null, null, null), strSql);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static string UpdataToDatabase(DbConnection con, DbCommand cmd, string strSql)
        {
            try
            {
                cmd.Connection = con;
                cmd.CommandText = strSql;
                // The affected-row count is discarded, so "" also comes back when no row changed.
                cmd.ExecuteNonQuery();
                return "";
            }
            catch (Exception ex)
            {
                // con and cmd stay with the caller; this method neither closes nor disposes them.
                return ex.Message;
            }
        }
    }
}
