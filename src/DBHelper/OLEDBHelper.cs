/*
 * Runs SQL against an OLE DB source named by RuntimeEnv.connStr. Each method reads Connection
 * once, which builds and opens a new connection and stores it in a per-thread field. The method
 * then closes and disposes that stored connection when it finishes. GetDataSet also accepts a
 * pseudo-command starting with PGetPage and parses paging arguments out of it. From those it
 * builds a three-table result from a count query and GetPage, and both of those re-enter
 * GetDataSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using BELSABEX.Client;
using System.Data.SqlClient;

namespace BELSABEX.DBHelper
{
    //Access 数据库
    public static class OLEDBHelper
    {
        /// <summary>
        /// ThreadStatic gives each thread its own slot, so one thread's cleanup cannot close a
        /// connection another thread is using.
        /// </summary>
        [ThreadStatic]
        private static OleDbConnection connection = null;

        public static OleDbConnection Connection
        {
            get
            {
                string connectionString = RuntimeEnv.getInstance().connStr;

                // Every read builds a new connection from connStr and replaces the stored one;
                // since the connection is new, the Closed branch below opens it. Reading the
                // property twice in one method would leave the first connection open.
                connection = new OleDbConnection(connectionString);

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
            // The finally block closes the stored field, which is the connection Connection just
            // created for this command.
            OleDbCommand cmd = new OleDbCommand(safeSql, Connection);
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
        /// 带参数执行sql语句 ps. OLEDB sql语句使用?代替参数
        /// </summary>
        /// <param name="safeSql">sql语句</param>
        /// <param name="para">参数集合</param>
        /// <returns></returns>
        public static int ExecuteCommand(string safeSql, params OleDbParameter[] para)
        {
            OleDbCommand cmd = new OleDbCommand(safeSql, Connection);
            

            // Values bind in list order to the placeholders, so para must follow their order in
            // the text.
            cmd.Parameters.AddRange(para);
            cmd.CommandType = CommandType.Text;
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
            OleDbCommand cmd = new OleDbCommand(safeSql, Connection);
            string result = "";
            try
            {
                // ExecuteScalar returns null when there is no row, so ToString throws and the
                // empty catch leaves result as an empty string. A DBNull value also becomes an
                // empty string.
                result = cmd.ExecuteScalar().ToString();
            }
            catch
            {
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
            
            return result;
        }




        /// <summary>
        /// 返回第一行第一列Int类型的值
        /// </summary>
        /// <param name="safeSql"> sql语句</param>
        /// <returns></returns>
        public static int GetScalar(string safeSql)
        {
            OleDbCommand cmd = new OleDbCommand(safeSql, Connection);
            int result = 0;
            try
            {
                // Convert.ToInt32 turns a null scalar into 0 and throws for DBNull or non-numeric
                // text, which the catch also maps to 0.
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
        /// <param name="safeSql">sql语句</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        public static int GetScalar(string safeSql, params OleDbParameter[] para)
        {
            OleDbCommand cmd = new OleDbCommand(safeSql, Connection);
            cmd.Parameters.AddRange(para);
            int result = 0;
            try
            {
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
        /// 查询返回DataSet
        /// </summary>
        /// <param name="safeSql">sql语句</param>
        /// <returns></returns>
        public static DataSet GetDataSet(string safeSql)
        {
            DataSet ds = new DataSet();
            //sql语句中带有单个双引号时的处理
            safeSql = safeSql.Replace("''%", "'%");
            safeSql = safeSql.Replace("%''", "%'");
            // The first eight characters after trimming decide the path: PGetPage goes to the
            // paging parser below, and anything else runs as ordinary SQL.
            if (safeSql.Trim().Substring(0, 8) == "PGetPage")
            {
                //调用PGetPage
                //PGetPage 1,10,1,'*','Drugs','Id','DrugName like ''%''';

                int pageIndex = 1;
                // int.TryParse sets its out value to 0 when parsing fails, so an unparsable
                // argument becomes 0 rather than these defaults.
                int pageSize = 10;

                // Page size is the text after the last comma, and page index is the text between
                // the last two commas. Example: a command ending in order by ID,2,20 gives
                // pageSize 20 and pageIndex 2.
                int lastCommaIndex = safeSql.LastIndexOf(',');
                string Temp = safeSql.Substring(safeSql.LastIndexOf(',') + 1);
                int.TryParse(Temp, out pageSize);


                Temp = safeSql.Substring(0, lastCommaIndex);
                Temp = Temp.Substring(Temp.LastIndexOf(',') + 1);

                int.TryParse(Temp, out pageIndex);


                // Keywords are located with case-sensitive IndexOf, so select, from, where and
                // order must be lower case. field is the text between select and from, and
                // tableName is the first word after from.
                int selectIndex = safeSql.IndexOf("select");
                int fromIndex = safeSql.IndexOf("from");
                int WhereIndex = safeSql.IndexOf("where");
                int orderIndex = safeSql.IndexOf("order");
                string field = safeSql.Substring(selectIndex + 6, fromIndex - 6 - selectIndex);
                string tableName = safeSql.Substring(fromIndex + 4).Trim();
                tableName = tableName.Substring(0, tableName.IndexOf(' '));

                // Paging always orders by a column named ID, descending, whatever order by clause
                // the command contains.
                string primaryKey = "ID";

                string condition = "";
                if (WhereIndex > 0)
                {
                    // Skips the six characters of where plus a space and, when an order clause
                    // follows, cuts just before it. Example: where Price>5 order by ID,2,20 yields
                    // the condition Price>5 followed by a space.
                    condition = safeSql.Substring(WhereIndex + 6);
                    if (orderIndex > 0)//存在排序
                        condition = condition.Substring(0, orderIndex - WhereIndex - 6);
                }


                // The count query returns count(*) divided by pageSize, the total row count, and
                // the requested page index, under Chinese column names.
                string safeSqlCount = "select count(*)/" + pageSize + " as 总页数, count(*) as 总行数," + pageIndex + " as 当前页 from " + tableName;
                if (WhereIndex > 0)
                {
                    safeSqlCount += " where " + condition;
                }

                DataTable dt1 = GetDataSet(safeSqlCount).Tables[0];

                DataTable dt2 = GetPage(pageSize, pageIndex, field, tableName, primaryKey, false, condition);
                dt1.TableName = "t1";
                dt2.TableName = "t2";
                // The result holds an empty placeholder table first, then the counts as t1 and the
                // page rows as t2, so callers read Tables[1] and Tables[2]. The tables are copied
                // because each already belongs to another DataSet, and a DataTable can belong to
                // only one.
                ds.Tables.Add(new DataTable());
                ds.Tables.Add(dt1.Copy());                
                ds.Tables.Add(dt2.Copy());
                return ds;
            }
            else
            {


                OleDbCommand cmd = new OleDbCommand(safeSql, Connection);
                OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                try
                {
                    // Fill leaves an already open connection open, so the finally block is what
                    // closes it.
                    adapter.Fill(ds);
                    return ds;
                }
                finally
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        public static DataSet GetDataSet(string safeSql, params OleDbParameter[] para)
        {
            DataSet ds = new DataSet();
            OleDbCommand cmd = new OleDbCommand(safeSql, Connection);
            cmd.Parameters.AddRange(para);
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            try
            {
                adapter.Fill(ds);
                return ds;
            }
            finally
            {
                connection.Close();
                connection.Dispose();
            }
        }




        /// <summary> 
        /// 获取指定页码数据 ACCESS 适用 
        /// </summary> 
        /// <param name="pagesize">每页数量</param> 
        /// <param name="pageindex">页码</param> 
        /// <param name="field">字段名 以逗号为分隔符 无其它限制</param> 
        /// <param name="tablename">数据表(仅限单表)</param> 
        /// <param name="orderfield">排序字段</param> 
        /// <param name="taxis">true 顺序 false 反序</param> 
        /// <param name="condition">查询 条件(查询条中无需包含关键字{where} 传入的示例 rid>10000 and title like '[a]%')</param> 
        /// <returns></returns> 
        public static DataTable GetPage(int pagesize, int pageindex, string field, string tablename, string orderfield, bool taxis, string condition)
        {
            string str_order;
            if (taxis) { str_order = "asc"; } else { str_order = "desc"; }
            string sql;
            // Page 1 is just the first pagesize rows. For later pages pageindex is overwritten
            // with the number of rows to skip; for example, page 3 of size 10 becomes 20.
            if (pageindex == 1)
            {
                if (condition == "") { sql = "select top " + pagesize + " " + field + " from " + tablename + " order by " + orderfield + " " + str_order; }
                else { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + condition + " order by " + orderfield + " " + str_order; }
                return GetDataSet(sql).Tables[0];
            }//判断是否为第一页 
            else { pageindex = (pageindex - 1) * pagesize; }//视图开始位置 
            // Without a condition, the boundary is the max (ascending) or min (descending) of the
            // skipped rows' orderfield, taken from a derived table. With a condition, the all
            // comparison is used as in Helper.GetPage. Example: ascending, size 10, page 3 keeps
            // the top 10 rows whose orderfield exceeds the largest of the first 20.
            if (condition == "")
            {
                if (taxis) { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + orderfield + ">(select top 1 max(" + orderfield + ") from (select top " + pageindex + " " + orderfield + " from " + tablename + " order by " + orderfield + " " + str_order + ")) order by " + orderfield + " " + str_order; }
                else { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + orderfield + "<(select top 1 min(" + orderfield + ") from (select top " + pageindex + " " + orderfield + " from " + tablename + " order by " + orderfield + " " + str_order + ")) order by " + orderfield + " " + str_order; }
                return GetDataSet(sql).Tables[0];
            }
            else
            {
                if (taxis) { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + condition + " and " + orderfield + ">all(select top " + pageindex + " " + orderfield + " from " + tablename + " where " + condition + " order by " + orderfield + " " + str_order + ") order by " + orderfield + " " + str_order; }
                else { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + condition + " and " + orderfield + "<all(select top " + pageindex + " " + orderfield + " from " + tablename + " where " + condition + " order by " + orderfield + " " + str_order + ") order by " + orderfield + " " + str_order; }
                return GetDataSet(sql).Tables[0];
            }
        }

       
    }
}
