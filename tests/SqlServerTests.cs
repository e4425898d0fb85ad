/*
 * Runs the Helper and SQLDBHelper calls against a SQL Server database on localhost port 14330.
 * Each test starts from a freshly built sql_items table of five rows, with IDs 1 to 5 named a1,
 * b2, a3, b4 and a5. The tests cover row counts, scalar and DataSet reads, readers, failure
 * results, connection release, per-thread connections and paging. Settings live in the RuntimeEnv
 * singleton, so any connStr a test extends is reset only by the next constructor.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using BELSABEX.Client;
using BELSABEX.DBHelper;
using logSystem;
using Xunit;

namespace BELSABEX.Tests
{
    // The SQL Server jobs, through the SQL Server stand-in (stubs/SqlServer, started by stubs/start.sh).
    public class SqlServerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this resets dbType, connStr and the table
        /// rows before every test, undoing earlier inserts, updates and connStr additions.
        /// </summary>
        public SqlServerTests()
        {
            RuntimeEnv.getInstance().dbType = PubEnum.dbType.MSSqlServer;
            RuntimeEnv.getInstance().connStr = "Data Source=localhost,14330;Initial Catalog=belsabex;User ID=belsabex;Password=belsabex";
            Helper.ExecuteCommand("drop table if exists sql_items");
            Helper.ExecuteCommand("create table sql_items (ID int primary key, name varchar(20))");
            Helper.ExecuteCommand("insert into sql_items values (1, 'a1'), (2, 'b2'), (3, 'a3'), (4, 'b4'), (5, 'a5')");
        }

        /// <summary>
        /// Takes the first column of the first table, in row order; the cast needs that column to
        /// hold ints.
        /// </summary>
        private static int[] IDs(DataSet ds)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r[0]).ToArray();
        }

        [Fact]
        public void ExecuteCommand_GivesRowCounts()
        {
            Assert.Equal(1, Helper.ExecuteCommand("insert into sql_items (ID, name) values (6, 'b6')"));
            // Names like 'a%' with ID > 1 are rows 3 and 5, so two rows change and row 5 then
            // reads "x".
            Assert.Equal(2, Helper.ExecuteCommand("update sql_items set name = @name where name like @like and ID > @ID",
                new SqlParameter[] { new SqlParameter("@name", "x"), new SqlParameter("@like", "a%"), new SqlParameter("@ID", 1) }));
            Assert.Equal("x", Helper.ReturnStringScalar("select name from sql_items where ID = 5"));
            Assert.Equal(1, Helper.ExecuteCommand("delete from sql_items where ID = @ID", new SqlParameter("@ID", 6)));
        }

        [Fact]
        public void Queries_ReadTheRowsBack()
        {
            Assert.Equal("b2", Helper.ReturnStringScalar("select name from sql_items where ID = 2"));
            Assert.Equal(5, Helper.GetScalar("select count(*) from sql_items"));
            // a1, a3 and a5 match, giving 3.
            Assert.Equal(3, Helper.GetScalar("select count(*) from sql_items where name like @like", new SqlParameter[] { new SqlParameter("@like", "a%") }));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, IDs(Helper.GetDataSet("select ID, name from sql_items order by ID")));
            DataSet ds = Helper.GetDataSet("select ID, name from sql_items where ID > @ID order by ID", new SqlParameter[] { new SqlParameter("@ID", 3) });
            Assert.Equal(new[] { 4, 5 }, IDs(ds));
            Assert.Equal("b4", ds.Tables[0].Rows[0]["name"]);
        }

        [Fact]
        public void GetReader_ReadsTheRows()
        {
            List<string> names = new List<string>();
            // ID < 3 yields a1, b2, and ID > 3 yields b4, a5, in that order.
            using (SqlDataReader reader = SQLDBHelper.GetReader("select name from sql_items where ID < 3 order by ID"))
                while (reader.Read()) names.Add(reader.GetString(0));
            using (SqlDataReader reader = SQLDBHelper.GetReader("select name from sql_items where ID > @ID order by ID", new SqlParameter("@ID", 3)))
                while (reader.Read()) names.Add(reader.GetString(0));
            Assert.Equal(new[] { "a1", "b2", "b4", "a5" }, names);
        }

        [Fact]
        public void FailingCommands_RaiseOrGiveEmptyAndZero()
        {
            // ExecuteCommand lets the SqlException through, while the two reads below turn the
            // same kind of error into "" and 0.
            Assert.Throws<SqlException>(() => Helper.ExecuteCommand("insert into no_such_table values (1)"));
            Assert.Equal("", Helper.ReturnStringScalar("select name from no_such_table"));
            Assert.Equal(0, Helper.GetScalar("select count(*) from no_such_table"));
        }

        [Fact]
        public void ReturnStringScalar_NoRowGivesEmptyAndFreesTheConnection()
        {
            // With a pool of one connection and a 3-second timeout, the second call can only
            // succeed if the no-row call released its connection.
            RuntimeEnv.getInstance().connStr += ";Max Pool Size=1;Connect Timeout=3";
            Assert.Equal("", Helper.ReturnStringScalar("select name from sql_items where ID = 9"));
            Assert.Equal("b2", Helper.ReturnStringScalar("select name from sql_items where ID = 2"));
        }

        [Fact]
        public void Queries_OnTwoThreadsKeepTheirOwnConnections()
        {
            // pg_sleep: the stand-in's PostgreSQL keeps the first query running while the second starts
            RuntimeEnv.getInstance().connStr += ";Pooling=false";
            // With pooling off, the first query sleeps 1 second; the second starts 400 ms later,
            // while the first still runs, and must still return 1.
            Thread first = new Thread(() => Helper.GetScalar("select count(*) from pg_sleep(1)"));
            first.Start();
            Thread.Sleep(400);
            Assert.Equal(1, Helper.GetScalar("select count(*) from pg_sleep(2)"));
            first.Join();
        }

        [Fact]
        public void GetPage_ReadsEachPage()
        {
            // The first two arguments act as page size and page number: page 1 ascending gives 1,
            // 2, while descending over the 'a%' rows 5, 3, 1 gives 5, 3.
            Assert.Equal(new[] { 1, 2 }, IDs(Helper.GetPage(2, 1, "ID, name", "sql_items", "ID", true, "")));
            Assert.Equal(new[] { 5, 3 }, IDs(Helper.GetPage(2, 1, "ID, name", "sql_items", "ID", false, "name like 'a%'")));
            // Page 2 covers the third and fourth rows: 3, 4 ascending, or 3, 2 counting down from
            // 5.
            Assert.Equal(new[] { 3, 4 }, IDs(Helper.GetPage(2, 2, "ID, name", "sql_items", "ID", true, "")));
            Assert.Equal(new[] { 3, 2 }, IDs(Helper.GetPage(2, 2, "ID, name", "sql_items", "ID", false, "")));
            // Only three rows match 'a%', so page 2 holds one row: 5 ascending or 1 descending.
            Assert.Equal(new[] { 5 }, IDs(Helper.GetPage(2, 2, "ID, name", "sql_items", "ID", true, "name like 'a%'")));
            Assert.Equal(new[] { 1 }, IDs(Helper.GetPage(2, 2, "ID, name", "sql_items", "ID", false, "name like 'a%'")));
        }
    }
}
