/*
 * Calls each library job once and prints its result: capital amounts, serial codes, a password
 * digest, logging, loading a type from an assembly file and hardware details. It then sets the
 * shared RuntimeEnv singleton to SQL Server, and later to Access, and runs the same table job
 * through Database after each switch. Every Helper call therefore works on whichever dbType and
 * connStr were set last.
 */
extern alias belsabex;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using BELSABEX.Client;
using BELSABEX.DBHelper;
using logSystem;
using OleDbParameter = belsabex::System.Data.OleDb.OleDbParameter;

namespace BELSABEX.Example
{
    /// <summary>
    /// 示例：像客户端一样调用每项功能一次
    /// </summary>
    class Program
    {
        static void Main()
        {
            Console.WriteLine("金额大写 1234.56: " + text.ConvertToCn(1234.56m));
            string code = text.getRoleCode("PPyyMMdd0000", null);
            // The code from the line before is passed in as the last code, so the second code
            // counts on from it instead of starting again.
            Console.WriteLine("流水号 PPyyMMdd0000: " + code + ", " + text.getRoleCode("PPyyMMdd0000", code));
            Console.WriteLine("密码摘要 secret: " + Security.convertCode("secret"));
            CommFun.writeLog("示例启动", "Example", 0);
            Console.WriteLine("日志: " + Path.Combine(RuntimeEnv.getInstance().appPath, "log", DateTime.Now.ToString("yyyyMMdd") + ".log"));
            Console.WriteLine("插件类型: " + CommFun.InvokeRemoteClass(typeof(text).Assembly.Location, "RuntimeEnv"));
            // The constructor is called only for its effect: the hardware values are read from
            // static fields afterwards, so this line has to come before them.
            new LocationInfor();
            Console.WriteLine("硬件: mac " + LocationInfor.mac + ", ip " + LocationInfor.ip + ", cpu " + LocationInfor.cpuId + ", disk " + LocationInfor.diskId
                + ", computer " + LocationInfor.computerName + ", memory " + LocationInfor.totalPhysicalMemory + ", " + LocationInfor.systemType);

            RuntimeEnv env = RuntimeEnv.getInstance();
            env.dbType = PubEnum.dbType.MSSqlServer;
            env.connStr = "Data Source=localhost,14330;Initial Catalog=belsabex;User ID=belsabex;Password=belsabex";
            Database("SQL Server", "example_sql", "insert into example_sql values (@ID, @name)",
                i => new SqlParameter[] { new SqlParameter("@ID", i), new SqlParameter("@name", "item" + i) },
                () => Helper.GetPage(2, 2, "ID, name", "example_sql", "ID", true, "").Tables[0]);

            env.dbType = PubEnum.dbType.Access;
            env.connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=belsabex;User ID=belsabex;Password=belsabex";
            Database("Access", "example_access", "insert into example_access values (?, ?)",
                i => new OleDbParameter[] { new OleDbParameter("@ID", i), new OleDbParameter("@name", "item" + i) },
                () => OLEDBHelper.GetPage(2, 2, "ID, name", "example_access", "ID", true, ""));
        }

        /// <summary>
        /// Drops and recreates table, then inserts rows 1 to 5 with the parameters that parameters
        /// builds for each ID. It then prints the row count and the second page of two rows; for
        /// Access, AccessTests expects that page to hold IDs 3 and 4.
        /// </summary>
        static void Database(string name, string table, string insert, Func<int, object[]> parameters, Func<DataTable> page)
        {
            Helper.ExecuteCommand("drop table if exists " + table);
            Helper.ExecuteCommand("create table " + table + " (ID int primary key, name varchar(20))");
            for (int i = 1; i <= 5; i++) Helper.ExecuteCommand(insert, parameters(i));
            Console.WriteLine(name + " " + table + ": " + Helper.GetScalar("select count(*) from " + table) + " 行");
            foreach (DataRow row in page().Rows) Console.WriteLine(name + " 第2页: " + row[0] + " " + row[1]);
        }
    }
}
