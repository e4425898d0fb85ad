/*
 * Sends each query to SQLDBHelper or OLEDBHelper according to RuntimeEnv's dbType. The type is
 * read again on every call, so changing it at run time redirects later calls. MSSqlServer goes to
 * the SQL Server helper and any other value goes to the OLE DB helper. The parameterised overloads
 * take plain objects and cast them to the chosen provider's parameter class. GetPage builds its
 * own top-N paging SQL and then dispatches through GetDataSet.
 */
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using BELSABEX.Client;
using logSystem;

namespace BELSABEX.DBHelper
{
    /// <summary>
    /// YFC自动判断数据库类型
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// 执行Sql语句
        /// </summary>
        /// <param name="safeSql">SQL语句</param>
        /// <returns></returns>
        public static int ExecuteCommand(string safeSql)
        {
            PubEnum.dbType dbType = RuntimeEnv.getInstance().dbType; 

            switch (dbType)
            {
                case PubEnum.dbType.MSSqlServer: return SQLDBHelper.ExecuteCommand(safeSql);
                default: return OLEDBHelper.ExecuteCommand(safeSql);
            }
        }

        /// <summary>
        /// 带参数执行sql语句 ps. OLEDB sql语句使用?代替参数
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="values">参数集合</param>
        /// <returns></returns>
        public static int ExecuteCommand(string sql, params object[] values)
        {
            PubEnum.dbType dbType = RuntimeEnv.getInstance().dbType;
            switch (dbType)
            {
                // Every element of values must be a SqlParameter on this branch, or an
                // OleDbParameter on the other one; Cast throws InvalidCastException for any other
                // object. OLE DB binds parameters by position, so their order must follow the
                // placeholders in the text.
                case PubEnum.dbType.MSSqlServer: return SQLDBHelper.ExecuteCommand(sql, values.Cast<SqlParameter>().ToArray());
                default: return OLEDBHelper.ExecuteCommand(sql, values.Cast<OleDbParameter>().ToArray());
            }
        }

        /// <summary>
        /// 返回String类型的值
        /// </summary>
        /// <param name="safeSql"> sql语句</param>
        /// <returns></returns>
        public static string ReturnStringScalar(string safeSql)
        {
            PubEnum.dbType dbType = RuntimeEnv.getInstance().dbType;

            switch (dbType)
            {
                // Both helpers catch errors here and return an empty string, which is also the
                // result when the query yields no row.
                case PubEnum.dbType.MSSqlServer: return SQLDBHelper.ReturnStringScalar(safeSql);
                default: return OLEDBHelper.ReturnStringScalar(safeSql);
            }
        }

        /// <summary>
        /// 返回第一行第一列Int类型的值
        /// </summary>
        /// <param name="safeSql"> sql语句</param>
        /// <returns></returns>
        public static int GetScalar(string safeSql)
        {

            PubEnum.dbType dbType = RuntimeEnv.getInstance().dbType;

            switch (dbType)
            {
                // Both helpers return 0 on failure or a non-numeric result, so 0 cannot tell an
                // error apart from a real zero.
                case PubEnum.dbType.MSSqlServer: return SQLDBHelper.GetScalar(safeSql);
                default: return OLEDBHelper.GetScalar(safeSql);
            }
        }

        /// <summary>
        /// 带参数查询Scalar
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="values">参数</param>
        /// <returns></returns>
        public static int GetScalar(string sql, params object[] values)
        {
            PubEnum.dbType dbType = RuntimeEnv.getInstance().dbType;

            switch (dbType)
            {
                // Unlike the unparameterised overload, the SQL Server branch lets query errors
                // reach the caller, while the OLE DB branch still returns 0.
                case PubEnum.dbType.MSSqlServer: return SQLDBHelper.GetScalar(sql, values.Cast<SqlParameter>().ToArray());
                default: return OLEDBHelper.GetScalar(sql, values.Cast<OleDbParameter>().ToArray());
            }
        }

        /// <summary>
        /// 查询返回DataSet
        /// </summary>
        /// <param name="safeSql">sql语句</param>
        /// <returns></returns>
        public static DataSet GetDataSet(string safeSql)
        {
            PubEnum.dbType dbType = RuntimeEnv.getInstance().dbType;
            switch (dbType)
            {
                case PubEnum.dbType.MSSqlServer: return SQLDBHelper.GetDataSet(safeSql);
                default: return OLEDBHelper.GetDataSet(safeSql);
            }
        }

        public static DataSet GetDataSet(string sql, params object[] values)
        {
            PubEnum.dbType dbType = RuntimeEnv.getInstance().dbType;
            switch (dbType)
            {
                case PubEnum.dbType.MSSqlServer: return SQLDBHelper.GetDataSet(sql, values.Cast<SqlParameter>().ToArray());
                default: return OLEDBHelper.GetDataSet(sql, values.Cast<OleDbParameter>().ToArray());
            }
        }

        /// <summary>
        /// Skips earlier pages with a subquery instead of an offset. For pages after the first,
        /// pageindex is reused as the number of rows to skip. The outer query then keeps rows whose
        /// orderfield lies beyond all of the skipped values. Example: pagesize 10, page 3,
        /// ascending returns the top 10 rows whose orderfield is greater than all of the first 20.
        /// orderfield should be unique, or pages can overlap or skip rows.
        /// </summary>
        public static DataSet GetPage(int pagesize, int pageindex, string field, string tablename, string orderfield, bool taxis, string condition)
        {
            string str_order;
            // taxis true sorts ascending and compares with >, false sorts descending and compares
            // with <, so the kept rows always lie past the skipped ones.
            if (taxis) { str_order = "asc"; } else { str_order = "desc"; }
            string sql;
            if (pageindex == 1)
            {
                // An empty condition leaves out the where clause. Otherwise condition is inserted
                // as it stands and must be valid SQL without the where keyword.
                if (condition == "") { sql = "select top " + pagesize + " " + field + " from " + tablename + " order by " + orderfield + " " + str_order; }
                else { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + condition + " order by " + orderfield + " " + str_order; }
                return GetDataSet(sql);
            }//判断是否为第一页 
            else { pageindex = (pageindex - 1) * pagesize; }//视图开始位置 
            if (condition == "")
            {
                if (taxis) { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + orderfield + ">all(select top " + pageindex + " " + orderfield + " from " + tablename + " order by " + orderfield + " " + str_order + ") order by " + orderfield + " " + str_order; }
                else { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + orderfield + "<all(select top " + pageindex + " " + orderfield + " from " + tablename + " order by " + orderfield + " " + str_order + ") order by " + orderfield + " " + str_order; }
                return GetDataSet(sql);
            }
            else
            {
                // With a condition, the same filter is applied to the outer rows and to the
                // subquery, so the skip count is taken within the filtered set.
                if (taxis) { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + condition + " and " + orderfield + ">all(select top " + pageindex + " " + orderfield + " from " + tablename + " where " + condition + " order by " + orderfield + " " + str_order + ") order by " + orderfield + " " + str_order; }
                else { sql = "select top " + pagesize + " " + field + " from " + tablename + " where " + condition + " and " + orderfield + "<all(select top " + pageindex + " " + orderfield + " from " + tablename + " where " + condition + " order by " + orderfield + " " + str_order + ") order by " + orderfield + " " + str_order; }
                return GetDataSet(sql);
            }
        }
    }
}
