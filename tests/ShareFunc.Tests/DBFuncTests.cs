/*
 * Checks the DBFunc helpers without a database. They convert string-typed DataTables into typed
 * models and back, build literal INSERT, UPDATE and DELETE text from a DataTable's rows, and write
 * SQL logs to the file named by the SQLLogFile app setting. The model tests feed every cell as a
 * string and expect it parsed by the property type, with unparsable or null cells falling back to
 * the type's default. The SQL text tests pass output through Flat before comparing, so only token
 * order and content matter. The log tests share ReadLog, which deletes the log file first so the
 * text read back holds only that call's output.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.IO;
using System.Linq;
using Xunit;

namespace ShareFunc.Tests {
    public class DBFuncTests {
        /// <summary>
        /// Plan has one property of each type the conversion is expected to parse: string,
        /// DateTime, decimal, int, short, double, nullable int, bool, long and Guid.
        /// </summary>
        public class Plan {
            public string Code { get; set; }
            public DateTime Day { get; set; }
            public decimal Amt { get; set; }
            public int Cnt { get; set; }
            public short Lv { get; set; }
            public double Rate { get; set; }
            public int? Opt { get; set; }
            public bool Ok { get; set; }
            public long Big { get; set; }
            public Guid Key { get; set; }
        }

        /// <summary>
        /// Outlay holds a subset of Plan's types, used as the second model of a mixed row.
        /// </summary>
        public class Outlay {
            public string Code { get; set; }
            public int Cnt { get; set; }
            public bool Ok { get; set; }
            public long Big { get; set; }
        }

        /// <summary>
        /// In the mixed-table test, columns prefixed pln_ are expected to fill M_pln and columns
        /// prefixed oul_ to fill M_oul.
        /// </summary>
        public class PlanOutlay {
            public Plan M_pln { get; set; }
            public Outlay M_oul { get; set; }
        }

        [Fact]
        public void DataTableToModelsAndBack() {
            var dt = new DataTable();
            foreach (var c in new[] { "Code", "Day", "Amt", "Cnt", "Lv", "Rate", "Opt", "Ok", "Big", "Key" }) dt.Columns.Add(c);
            var key = Guid.NewGuid();
            // Day is a ROC-calendar string: year 105 plus 1911 gives 2016, which is what the
            // assertion on Day expects.
            dt.Rows.Add("P1", "105/04/27", "12.5", "3", "2", "0.5", "9", "True", "3000000000", key.ToString());
            // The second row has an unparsable Amt and nulls elsewhere; the test expects Amt and
            // Cnt to fall back to 0, while Opt, the nullable int, stays null rather than becoming
            // 0.
            dt.Rows.Add("P2", "104/01/02", "x", null, null, null, null, null, null, null);

            var list = dt.ToIList<Plan>();
            Assert.Equal(2, list.Count);
            var p = list[0];
            // Comparing object arrays checks the boxed type as well as the value, so 12.5m must
            // come back as decimal and 2 as short, not just as equal numbers.
            Assert.Equal(new object[] { "P1", new DateTime(2016, 4, 27), 12.5m, 3, (short)2, 0.5, 9 }, new object[] { p.Code, p.Day, p.Amt, p.Cnt, p.Lv, p.Rate, p.Opt });
            Assert.Equal(new object[] { true, 3000000000L, key }, new object[] { p.Ok, p.Big, p.Key });
            Assert.Equal(new object[] { 0m, 0, null }, new object[] { list[1].Amt, list[1].Cnt, list[1].Opt });

            var mix = new DataTable();
            foreach (var c in new[] { "pln_Code", "pln_Day", "oul_Code", "oul_Cnt", "oul_Ok", "oul_Big" }) mix.Columns.Add(c);
            // 3000000000 exceeds int's maximum of 2147483647, so Big must be parsed as long for
            // this value to survive.
            mix.Rows.Add("P1", "105/04/27", "O1", "7", "True", "3000000000");
            var m = mix.ToMixIList<PlanOutlay>().Single();
            Assert.Equal("P1", m.M_pln.Code);
            Assert.Equal(new DateTime(2016, 4, 27), m.M_pln.Day);
            Assert.Equal("O1", m.M_oul.Code);
            Assert.Equal(7, m.M_oul.Cnt);
            Assert.True(m.M_oul.Ok);
            Assert.Equal(3000000000L, m.M_oul.Big);

            // ModelToDT is expected to type each column from its property, unwrapping int? to int,
            // and to store a null property as DBNull.Value.
            var back = list.ModelToDT();
            Assert.Equal(typeof(int), back.Columns["Opt"].DataType);
            Assert.Equal(2, back.Rows.Count);
            Assert.Equal(new DateTime(2016, 4, 27), back.Rows[0]["Day"]);
            Assert.Equal(DBNull.Value, back.Rows[1]["Opt"]);
        }

        [Fact]
        public void SqlTextFromDataTable() {
            var dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Amt", typeof(decimal));
            dt.Columns.Add("Day", typeof(DateTime));
            dt.Columns.Add("Ok", typeof(bool));
            dt.Columns.Add("Note", typeof(object));
            // The name O'Neil checks quote escaping: the generated literal must double the
            // apostrophe, as 'O''Neil'.
            dt.Rows.Add(1, "O'Neil", 12.5m, new DateTime(2016, 4, 27), true, DBNull.Value);

            var insert = Flat(DBFunc.GetInsertSQL("T1", dt));
            // Expected literal forms: numbers are bare, strings quoted, DateTime written as
            // 'yyyy/MM/dd HH:mm:ss', bool as 1 and DBNull as Null.
            Assert.Equal("INSERT INTO T1 ( [Id],[Name],[Amt],[Day],[Ok],[Note] ) VALUES ( 1 ,'O''Neil' ,12.5 ,'2016/04/27 00:00:00' ,1 ,Null ) ;", insert);

            // Key columns Id and Name move into the WHERE clause after 1= 1 and are left out of
            // the SET list; the expected text ends with two semicolons.
            var update = Flat(DBFunc.GetUpdateSQL("T1", dt, new List<string> { "Id", "Name" }));
            Assert.Equal("Update T1 set [Amt] = 12.5 , [Day] = '2016/04/27 00:00:00' , [Ok] = 1 , [Note] = Null where 1= 1 AND [Id] = 1 AND [Name] = 'O''Neil' ;;", update);

            var delete = Flat(DBFunc.GetDeleteSQL("T1", dt, new List<string> { "Id" }));
            Assert.Equal("Delete T1 where 1= 1 AND [Id] = 1 ;;", delete);

            var nullCells = new DataTable();
            nullCells.Columns.Add("Id", typeof(long));
            nullCells.Columns.Add("Day", typeof(DateTime));
            nullCells.Columns.Add("Amt", typeof(decimal));
            nullCells.Rows.Add(3000000000L, DBNull.Value, DBNull.Value);
            Assert.Equal("INSERT INTO T2 ( [Id],[Day],[Amt] ) VALUES ( 3000000000 ,Null ,Null ) ;", Flat(DBFunc.GetInsertSQL("T2", nullCells)));
            Assert.Equal("Update T2 set [Day] = Null , [Amt] = Null where 1= 1 AND [Id] = 3000000000 ;;", Flat(DBFunc.GetUpdateSQL("T2", nullCells, new List<string> { "Id" })));
            // With Day as the key, Id moves into SET, and the null key value is written literally
            // as = Null in the WHERE clause.
            Assert.Equal("Update T2 set [Id] = 3000000000 , [Amt] = Null where 1= 1 AND [Day] = Null ;;", Flat(DBFunc.GetUpdateSQL("T2", nullCells, new List<string> { "Day" })));
            Assert.Equal("Delete T2 where 1= 1 AND [Id] = 3000000000 AND [Day] = Null AND [Amt] = Null ;;", Flat(DBFunc.GetDeleteSQL("T2", nullCells, new List<string> { "Id", "Day", "Amt" })));
            // Key names are matched case-sensitively: ID does not match the column Id, and both
            // generators are expected to throw ArgumentException.
            Assert.Throws<ArgumentException>(() => DBFunc.GetUpdateSQL("T2", nullCells, new List<string> { "ID" }));
            Assert.Throws<ArgumentException>(() => DBFunc.GetDeleteSQL("T2", nullCells, new List<string> { "ID" }));
        }

        /// <summary>
        /// Flat splits on spaces, carriage returns and line feeds, dropping empties, and rejoins
        /// with single spaces, so "a\r\n  b" becomes "a b" and the generators' layout does not
        /// affect the comparisons.
        /// </summary>
        static string Flat(string sql) => string.Join(" ", sql.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>
        /// ReadLog resolves the SQLLogFile setting to a full path and deletes any old file, which
        /// File.Delete tolerates when absent. It then runs the write and returns the whole file.
        /// </summary>
        static string ReadLog(Action write) {
            var file = Path.GetFullPath(ConfigurationManager.AppSettings["SQLLogFile"]);
            File.Delete(file);
            write();
            return File.ReadAllText(file);
        }

        [Fact]
        public void SqlLogDeclaresParametersAndMasksPassword() {
            // One parameter per kind of literal: Int is written bare, Decimal is declared as
            // MONEY, DateTime carries milliseconds, NVarChar gets an N prefix, and a parameter
            // with no Value is set to NULL.
            var args = new[] {
                new SqlParameter("id", SqlDbType.Int) { Value = 5 },
                new SqlParameter("amt", SqlDbType.Decimal) { Value = 1.5m },
                new SqlParameter("day", SqlDbType.DateTime) { Value = new DateTime(2016, 4, 27) },
                new SqlParameter("name", SqlDbType.NVarChar) { Value = "王" },
                new SqlParameter("none", SqlDbType.NVarChar),
            };
            var log = ReadLog(() => "select * from T1 where id = @id".WriteSqlLog(args, "Data Source=db;User ID=sa;Password=secret"));
            // The log's newlines are normalized to \r\n so the DECLARE line followed by its SET
            // line matches on any platform.
            Assert.Contains("DECLARE @id AS INT\r\nSET @id = 5", log.Replace(Environment.NewLine, "\r\n"));
            Assert.Contains("SET @amt = 1.5", log);
            Assert.Contains("DECLARE @amt AS MONEY", log);
            Assert.Contains("SET @day = '2016/04/27 00:00:00.000'", log);
            Assert.Contains("SET @name = N'王'", log);
            Assert.Contains("SET @none = NULL", log);
            Assert.Contains("select * from T1 where id = @id", log);
            // The password in the connection string must appear masked; lower-casing accepts any
            // casing of the key, and the next check confirms the real value is absent.
            Assert.Contains("password=****", log.ToLower());
            Assert.DoesNotContain("secret", log);
        }

        /// <summary>
        /// Param builds a dynamic object shaped like a query parameter, with only Name,
        /// ParameterType and Value.
        /// </summary>
        static dynamic Param(string name, Type type, object value) {
            dynamic p = new ExpandoObject();
            p.Name = name;
            p.ParameterType = type;
            p.Value = value;
            return p;
        }

        [Fact]
        public void LinqLogDeclaresQueryParameters() {
            // Mono's EF cannot build an ObjectQuery here: an object with just what WriteLinqLog reads stands for it.
            dynamic query = new ExpandoObject();
            query.Context = new ExpandoObject();
            query.Context.DefaultContainerName = "PlanEntities";
            // Nullable int and decimal are expected to map to INT and MONEY; the null decimal is
            // still declared and is then set to NULL.
            query.Parameters = new List<object> {
                Param("@p0", typeof(int?), 3), Param("@p1", typeof(decimal), null),
                Param("@p2", typeof(DateTime), new DateTime(2016, 4, 27)), Param("@p3", typeof(string), "P1"),
            };
            string log = ReadLog(() => DBFunc.WriteLinqLog("SELECT 1 FROM Plan", query));
            // The container name taken from query.Context is expected on a comment line at the top
            // of the log.
            Assert.Contains("-- 連線資料庫：PlanEntities", log);
            Assert.Contains("DECLARE @p0 AS INT", log);
            Assert.Contains("SET @p0 = 3", log);
            Assert.Contains("DECLARE @p1 AS MONEY", log);
            Assert.Contains("SET @p1 = NULL", log);
            Assert.Contains("SET @p2 = '2016/04/27 00:00:00.000'", log);
            Assert.Contains("SET @p3 = N'P1'", log);
            Assert.Contains("SELECT 1 FROM Plan", log);
        }
    }
}
