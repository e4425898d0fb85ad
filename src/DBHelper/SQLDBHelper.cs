/*
 * Runs SQL against SQL Server using RuntimeEnv.connStr, in the same way as the OLE DB helper. Each
 * method reads Connection once, which builds, opens and stores a new connection in a per-thread
 * field. The method then closes and disposes that stored connection before it returns. The
 * GetReader methods work differently: they return an open reader and leave the connection open
 * until the caller closes the reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using BELSABEX.Client;

namespace BELSABEX.DBHelper
{
    //SqlServer数据库
    public static class SQLDBHelper
    {
        [ThreadStatic]
        private static SqlConnection connection = null;

        public static SqlConnection Connection
        {
            get
            {
                string connectionString = RuntimeEnv.getInstance().connStr;
                // Every read replaces the stored connection with a new, opened one. Reading it
                // twice in one method would leave the first connection unclosed, because cleanup
                // only reaches the field.
                connection = new SqlConnection(connectionString);

                if (connection == null)
                {
                    connection.Open();
                }
                else if (connection.State == System.Data.ConnectionState.Closed)
                {
                    connection.Open();
                }
                else if (connection.State == System.Data.ConnectionState.Broken)
                {
                    connection.Close();
                    connection.Open();
                }

                return connection;
            }
        }

        /// <summary>
        /// 不带参数执行Sql语句
        /// </summary>
        /// <param name="safeSql">SQL语句</param>
        /// <returns></returns>
        public static int ExecuteCommand(string safeSql)
        {
            // Connection opens before the try begins, so if opening fails the exception escapes
            // with nothing for the finally block to close.
            SqlCommand cmd = new SqlCommand(safeSql, Connection);
            try
            {
                int result = cmd.ExecuteNonQuery();
                cmd.Dispose();
                return result;
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
        }
        /// <summary>
        /// 带参数执行sql语句
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="values">参数集合</param>
        /// <returns></returns>
        public static int ExecuteCommand(string sql, params SqlParameter[] values)
        {
            SqlCommand cmd = new SqlCommand(sql, Connection);
            // SqlClient binds parameters by name, so each parameter name in values must match a
            // named placeholder in sql; their order does not matter.
            cmd.Parameters.AddRange(values);
            try
            {
                int result = cmd.ExecuteNonQuery();
                return result;
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
        }


        /// <summary>
        /// 返回String类型的值
        /// </summary>
        /// <param name="safeSql"> sql语句</param>
        /// <returns></returns>
        public static string ReturnStringScalar(string safeSql)
        {
            SqlCommand cmd = new SqlCommand(safeSql, Connection);
            string result = "";
            try
            {
                // A missing row gives a null scalar, so ToString throws and the catch returns an
                // empty string. DBNull also becomes an empty string.
                result = cmd.ExecuteScalar().ToString();
            }
            catch
            {
                result = "";
            }
            connection.Close();
            connection.Dispose();
            return result;
        }




        /// <summary>
        /// 返回第一行第一列Int类型的值
        /// </summary>
        /// <param name="safeSql"> sql语句</param>
        /// <returns></returns>
        public static int GetScalar(string safeSql)
        {
            SqlCommand cmd = new SqlCommand(safeSql, Connection);
            int result = 0;
            try
            {
                // Errors, DBNull and non-numeric results all return 0, and a missing row gives 0
                // through Convert.ToInt32(null).
                result = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch
            {
                result = 0;
            }
            connection.Close();
            connection.Dispose();
            return result;
        }
        
        /// <summary>
        /// 带参数查询Scalar
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="values">参数</param>
        /// <returns></returns>
        public static int GetScalar(string sql, params SqlParameter[] values)
        {
            SqlCommand cmd = new SqlCommand(sql, Connection);
            cmd.Parameters.AddRange(values);
            // This overload has no catch, so query and conversion errors reach the caller after
            // the finally block releases the connection.
            try
            {
                int result = Convert.ToInt32(cmd.ExecuteScalar());
                return result;
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
        }

        /// <summary>
        /// 默认正向游标
        /// </summary>
        /// <param name="safeSql">sql语句</param>
        /// <returns></returns>
        public static SqlDataReader GetReader(string safeSql)
        {
            SqlCommand cmd = new SqlCommand(safeSql, Connection);
            // CommandBehavior.CloseConnection ties the connection's lifetime to the reader. The
            // caller must close or dispose the reader, and closing it also closes the connection.
            SqlDataReader result = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            return result;
        }

        /// <summary>
        /// 带参数正向游标
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="values">参数</param>
        /// <returns></returns>
        public static SqlDataReader GetReader(string sql, params SqlParameter[] values)
        {
            SqlCommand cmd = new SqlCommand(sql, Connection);
            cmd.Parameters.AddRange(values);
            // As in the overload above, the caller owns the returned reader, and closing it
            // releases the connection.
            SqlDataReader result = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            return result;
        }

        /// <summary>
        /// 查询返回DataSet
        /// </summary>
        /// <param name="safeSql">sql语句</param>
        /// <returns></returns>
        public static DataSet GetDataSet(string safeSql)
        {
            DataSet ds = new DataSet();
            SqlCommand cmd = new SqlCommand(safeSql, Connection);
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            try
            {
                // Fill copies all rows into ds and leaves the open connection open, so the finally
                // block closes it and ds stays usable afterwards.
                adapter.Fill(ds);
                adapter.Dispose();
                return ds;
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
        }
        public static DataSet GetDataSet(string sql, params SqlParameter[] values)
        {
            DataSet ds = new DataSet();
            SqlCommand cmd = new SqlCommand(sql, Connection);
            cmd.Parameters.AddRange(values);
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            try
            {
                adapter.Fill(ds);
                adapter.Dispose();
                return ds;
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
        }
    }
}
