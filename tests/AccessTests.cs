/*
 * Checks the Helper and OLEDBHelper jobs against the Access settings on the shared RuntimeEnv.
 * xUnit builds a new instance for each test, so before every test the constructor switches the
 * singleton to Access and recreates acc_items with five rows: IDs 1 to 5, named a1, b2, a3, b4 and
 * a5. The expected values below are traced from those rows. Because the settings live on one
 * shared instance, these tests rely on the assembly-wide attribute in JobTests that turns off
 * parallel runs.
 */
extern alias belsabex;
using System.Data;
using System.Linq;
using BELSABEX.Client;
using BELSABEX.DBHelper;
using logSystem;
using Xunit;
using OleDbParameter = belsabex::System.Data.OleDb.OleDbParameter;

namespace BELSABEX.Tests
{
    // The Access jobs, through the OLE DB stand-in (stubs/OleDb) on PostgreSQL (stubs/start.sh).
    public class AccessTests
    {
        public AccessTests()
        {
            RuntimeEnv.getInstance().dbType = PubEnum.dbType.Access;
            RuntimeEnv.getInstance().connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=belsabex;User ID=belsabex;Password=belsabex";
            Helper.ExecuteCommand("drop table if exists acc_items");
            Helper.ExecuteCommand("create table acc_items (ID int primary key, name varchar(20))");
            Helper.ExecuteCommand("insert into acc_items values (1, 'a1'), (2, 'b2'), (3, 'a3'), (4, 'b4'), (5, 'a5')");
        }

        private static int[] IDs(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (int)r[0]).ToArray();
        }

        [Fact]
        public void ExecuteCommand_GivesRowCounts()
        {
            Assert.Equal(1, Helper.ExecuteCommand("insert into acc_items (ID, name) values (6, 'b6')"));
            // The ? placeholders take the parameters in array order. Names like 'a%' with an ID
            // above 1 are IDs 3 and 5, hence 2. The value 'x?' is read back afterwards, showing
            // that a question mark inside a bound value is not taken as a placeholder.
            Assert.Equal(2, Helper.ExecuteCommand("update acc_items set name = ? where name like ? and ID > ?",
                new OleDbParameter[] { new OleDbParameter("@name", "x?"), new OleDbParameter("@like", "a%"), new OleDbParameter("@ID", 1) }));
            Assert.Equal("x?", Helper.ReturnStringScalar("select name from acc_items where ID = 5"));
        }

        [Fact]
        public void Queries_ReadTheRowsBack()
        {
            Assert.Equal("b2", Helper.ReturnStringScalar("select name from acc_items where ID = 2"));
            Assert.Equal(5, Helper.GetScalar("select count(*) from acc_items"));
            // Names a1, a3 and a5 match 'a%', giving 3.
            Assert.Equal(3, Helper.GetScalar("select count(*) from acc_items where name like ?", new OleDbParameter[] { new OleDbParameter("@like", "a%") }));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, IDs(Helper.GetDataSet("select ID, name from acc_items order by ID").Tables[0]));
            DataTable table = Helper.GetDataSet("select ID, name from acc_items where ID > ? order by ID", new OleDbParameter[] { new OleDbParameter("@ID", 3) }).Tables[0];
            Assert.Equal(new[] { 4, 5 }, IDs(table));
            Assert.Equal("b4", table.Rows[0]["name"]);
            // Runs the same query with the parameter given alone instead of in an array.
            Assert.Equal(new[] { 4, 5 }, IDs(Helper.GetDataSet("select ID, name from acc_items where ID > ? order by ID", new OleDbParameter("@ID", 3)).Tables[0]));
        }

        [Fact]
        public void FailingQueries_GiveEmptyAndZero()
        {
            // A query on a missing table is expected to give an empty string or 0, not to throw.
            Assert.Equal("", Helper.ReturnStringScalar("select name from no_such_table"));
            Assert.Equal(0, Helper.GetScalar("select count(*) from no_such_table"));
            Assert.Equal(0, Helper.GetScalar("select count(*) from no_such_table where ID > ?", new OleDbParameter[] { new OleDbParameter("@ID", 1) }));
        }

        [Fact]
        public void GetPage_ReadsEachPage()
        {
            // Each page holds two rows. Unfiltered, page 2 is 3, 4 ascending or 3, 2 descending.
            // With 'a%' the rows are 1, 3 and 5, so page 1 descending is 5, 3, and page 2 is 5
            // ascending or 1 descending.
            Assert.Equal(new[] { 1, 2 }, IDs(OLEDBHelper.GetPage(2, 1, "ID, name", "acc_items", "ID", true, "")));
            Assert.Equal(new[] { 5, 3 }, IDs(OLEDBHelper.GetPage(2, 1, "ID, name", "acc_items", "ID", false, "name like 'a%'")));
            Assert.Equal(new[] { 3, 4 }, IDs(OLEDBHelper.GetPage(2, 2, "ID, name", "acc_items", "ID", true, "")));
            Assert.Equal(new[] { 3, 2 }, IDs(OLEDBHelper.GetPage(2, 2, "ID, name", "acc_items", "ID", false, "")));
            Assert.Equal(new[] { 5 }, IDs(OLEDBHelper.GetPage(2, 2, "ID, name", "acc_items", "ID", true, "name like 'a%'")));
            Assert.Equal(new[] { 1 }, IDs(OLEDBHelper.GetPage(2, 2, "ID, name", "acc_items", "ID", false, "name like 'a%'")));
        }

        [Fact]
        public void PGetPage_GivesCountsAndThePage()
        {
            // Only rows 1, 3 and 5 match here, and t1 carries that count, 3L, in its second
            // column, as 5L below is the count of all rows. The page rows expected in t2 (ID 1
            // here, and 5, 4 below) follow IDs taken in descending order despite the order by ID.
            DataSet ds = Helper.GetDataSet("PGetPage select ID, name from acc_items where name like 'a%' order by ID,2,2");
            Assert.Equal(3, ds.Tables.Count);
            Assert.Equal(0, ds.Tables[0].Rows.Count);
            Assert.Equal(new object[] { 1L, 3L, 2 }, ds.Tables["t1"].Rows[0].ItemArray);
            Assert.Equal(new[] { 1 }, IDs(ds.Tables["t2"]));

            ds = Helper.GetDataSet("PGetPage select ID, name from acc_items order by ID,1,2");
            Assert.Equal(new object[] { 2L, 5L, 1 }, ds.Tables["t1"].Rows[0].ItemArray);
            Assert.Equal(new[] { 5, 4 }, IDs(ds.Tables["t2"]));
        }
    }
}
