/*
 * Runs DBManager and DBFunc against a TdsServer started in-process, a new one for each test
 * because xUnit builds a fresh class instance per test. The constructor points
 * DBManager.ConnectionString at the server's port. Dispose clears the SqlClient connection pools
 * before stopping the server, so no pooled connection outlives it. Each test creates its own
 * tables, writes through SqlExecute, DataTableToDB or BulkCopy, and reads back through SqlQuery to
 * compare rows and types.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SqlServerStandIn;
using Xunit;

namespace ShareFunc.Tests {
    /// <summary>The database functions of DBManager and DBFunc, on the SQL Server stand-in started in-process.</summary>
    public class DatabaseTests : IDisposable {
        /// <summary>
        /// Port 0 lets the server take a free port, which is read back through server.Port.
        /// </summary>
        readonly TdsServer server = new TdsServer(0, ":memory:");

        public DatabaseTests() {
            DBManager.ConnectionString = "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=ShareFunc;User ID=sa;Password=secret";
        }

        public void Dispose() {
            SqlConnection.ClearAllPools();
            server.Dispose();
        }

        [Fact]
        public void QueriesAndCommands() {
            // The batch holds three statements; the expected count of 2 is the rows added by the
            // two INSERTs, with CREATE TABLE counting none.
            Assert.Equal(2, DBManager.SqlExecute("CREATE TABLE Plan1 (Code nvarchar(10), Name nvarchar(20), Lv int, Amt decimal(10,2), Day datetime, Rate float);"
                + " INSERT INTO Plan1 VALUES ('P1', '計畫', 1, 12.5, '2016/04/27 00:00:00', 0.5); INSERT INTO Plan1 (Code, Lv) VALUES ('P2', 2)"));
            var rows = DBManager.SqlQuery("SELECT * FROM Plan1 ORDER BY Code").Rows;
            // Read-back types matter: int, decimal and float columns must come back as int,
            // decimal and double, and P2's unset columns as DBNull.Value.
            Assert.Equal(new object[] { "P1", "計畫", 1, 12.5m, new DateTime(2016, 4, 27), 0.5 }, rows[0].ItemArray);
            Assert.Equal(new object[] { "P2", DBNull.Value, 2, DBNull.Value, DBNull.Value, DBNull.Value }, rows[1].ItemArray);

            // @name carries null and is expected back as DBNull; the Int16 value 3 is expected
            // back as int 3 because the column is int.
            var args = new List<Parameter> {
                new Parameter("@code", DbType.String, "P3"), new Parameter("@lv", DbType.Int16, (short)3),
                new Parameter("@amt", DbType.Decimal, 7.25m), new Parameter("@day", DbType.DateTime, new DateTime(2016, 5, 1, 8, 30, 0)),
                new Parameter("@rate", DbType.Double, 1.5), new Parameter("@name", DbType.String, null),
            };
            Assert.Equal(1, DBManager.SqlExecute("INSERT INTO Plan1 (Code, Name, Lv, Amt, Day, Rate) VALUES (@code, @name, @lv, @amt, @day, @rate)", args));
            // The same list is reused although the SQL names only @code and @lv, so unused
            // parameters must be accepted.
            var found = DBManager.SqlQuery("SELECT * FROM Plan1 WHERE Code = @code AND Lv = @lv", args);
            Assert.Equal(new object[] { "P3", DBNull.Value, 3, 7.25m, new DateTime(2016, 5, 1, 8, 30, 0), 1.5 }, found.Rows.Cast<DataRow>().Single().ItemArray);

            var more = new List<Parameter> { new Parameter("@big", DbType.Int64, 5000000000L), new Parameter("@flag", DbType.Boolean, true), new Parameter("@n", DbType.Int32, 7) };
            // Expressions come back as long: 5000000000 + 1 gives 5000000001, true gives 1 and 7 +
            // 1 gives 8.
            Assert.Equal(new object[] { 5000000001L, 1L, 8L }, DBManager.SqlQuery("SELECT @big + 1, @flag, @n + 1", more).Rows[0].ItemArray);

            // Setting ConnectionString to null makes the getter fall back to the SqlDbConnStr
            // entry of the app config, as the next assertion expects.
            DBManager.ConnectionString = null;
            Assert.Equal(ConfigurationManager.ConnectionStrings["SqlDbConnStr"].ConnectionString, DBManager.ConnectionString);
            // After a second reset, DBIP, DBName, DBUser and DBPassword are set instead, and the
            // count of 3 (P1, P2, P3) shows they build a working connection to the same server.
            DBManager.ConnectionString = null;
            DBManager.DBIP = "127.0.0.1," + server.Port;
            DBManager.DBName = "ShareFunc";
            DBManager.DBUser = "sa";
            DBManager.DBPassword = "secret";
            Assert.Equal(3L, DBManager.SqlQuery("SELECT count(*) FROM Plan1").Rows[0][0]);

            var error = Assert.Throws<SqlException>(() => DBManager.SqlQuery("SELECT * FROM NoSuchTable"));
            Assert.Contains("no such table: NoSuchTable", error.Message);
            // @code appears in the SQL but no parameter is passed, so the server rejects the
            // command; the count staying at 3 shows nothing was inserted.
            Assert.Throws<SqlException>(() => DBManager.SqlExecute("INSERT INTO Plan1 (Code) VALUES (@code)", new List<Parameter>()));
            Assert.Equal(3, DBManager.SqlQuery("SELECT * FROM Plan1").Rows.Count);
        }
    
        /// <summary>
        /// PlanSet builds a DataSet with a single table, PlanItem, matching the table the tests
        /// create, and adds one row per given array in column order.
        /// </summary>
        static DataSet PlanSet(params object[][] rows) {
            var set = new DataSet();
            var plan = set.Tables.Add("PlanItem");
            plan.Columns.Add("plnPlanCode", typeof(string));
            plan.Columns.Add("plnPlanName", typeof(string));
            plan.Columns.Add("plnLevel", typeof(int));
            foreach (var row in rows)
                plan.Rows.Add(row);
            return set;
        }

        /// <summary>
        /// Plans renders all PlanItem rows in code order, with values joined by commas and rows by
        /// semicolons; DBNull prints as empty, giving for example P1,總計畫,1;P2,,2.
        /// </summary>
        static string Plans() => string.Join(";", DBManager.SqlQuery("SELECT * FROM PlanItem ORDER BY plnPlanCode").Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));

        [Fact]
        public void DataTableToDBInsertsUpdatesDeletes() {
            DBManager.SqlExecute("CREATE TABLE PlanItem (plnPlanCode nvarchar(10), plnPlanName nvarchar(20), plnLevel int)");
            // The second argument selects the operation: 1 inserts, 2 updates by the key columns
            // and 3 deletes by them, as the three read-backs show.
            DBFunc.DataTableToDB(PlanSet(new object[] { "P1", "總計畫", 1 }, new object[] { "P2", "O'Neil", 2 }), 1);
            Assert.Equal("P1,總計畫,1;P2,O'Neil,2", Plans());

            var keys = new List<string> { "plnPlanCode" };
            DBFunc.DataTableToDB(PlanSet(new object[] { "P2", "子計畫", 3 }), 2, keys);
            Assert.Equal("P1,總計畫,1;P2,子計畫,3", Plans());

            // Only the key plnPlanCode decides which row is deleted; the blank name and level 0 in
            // the row do not keep P1 from being removed.
            DBFunc.DataTableToDB(PlanSet(new object[] { "P1", "", 0 }), 3, keys);
            Assert.Equal("P2,子計畫,3", Plans());
        }

        [Fact]
        public void BulkCopyWritesAllTablesInOneTransaction() {
            DBManager.SqlExecute("CREATE TABLE PlanItem (plnPlanCode nvarchar(10), plnPlanName nvarchar(20), plnLevel int);"
                + " CREATE TABLE Outlay (Code nvarchar(10), Amt decimal(10,2), Day datetime, Rate float)");
            var set = PlanSet(new object[] { "P1", "總計畫", 1 }, new object[] { "P2", null, 2 });
            var outlay = set.Tables.Add("Outlay");
            outlay.Columns.Add("Code", typeof(string));
            outlay.Columns.Add("Amt", typeof(decimal));
            outlay.Columns.Add("Day", typeof(DateTime));
            outlay.Columns.Add("Rate", typeof(double));
            outlay.Rows.Add("O1", 12.5m, new DateTime(2016, 4, 27), 0.5);
            // BulkCopy is expected to write each table of the set to the database table of the
            // same name and return true.
            Assert.True(DBFunc.BulkCopy(DBManager.ConnectionString, set));
            Assert.Equal("P1,總計畫,1;P2,,2", Plans());
            Assert.Equal(new object[] { "O1", 12.5m, new DateTime(2016, 4, 27), 0.5 }, DBManager.SqlQuery("SELECT * FROM Outlay").Rows[0].ItemArray);

            var bad = PlanSet(new object[] { "P3", "新計畫", 1 });
            var missing = bad.Tables.Add("NoSuchTable");
            missing.Columns.Add("Code");
            missing.Rows.Add("X1");
            // The second table names a table the database lacks, so BulkCopy throws an Exception
            // whose message starts with DB error !! ( and names the table. The unchanged Plans
            // output shows P3 from the first table was not kept either.
            var error = Assert.Throws<Exception>(() => DBFunc.BulkCopy(DBManager.ConnectionString, bad));
            Assert.StartsWith("DB error !! (", error.Message);
            Assert.Contains("NoSuchTable", error.Message);
            Assert.Equal("P1,總計畫,1;P2,,2", Plans());
        }
    }
}
