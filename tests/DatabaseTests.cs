/*
 * ExecuteReaderReturnsTheRowsOfASelectThroughLibsqlite calls SQLiteHelper in this process; the
 * other two tests drive the built program and read its callback lines. Rows come back as JSON text
 * in which, as asserted, an integer is a string and null is an empty string.
 */
using System.Data.SQLite;
using System.IO;
using System.Linq;
using lanrilin.Controls;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// The first argument of the n-th matching line is a JSON string of rows, so it is parsed a
        /// second time.
        /// </summary>
        private static JArray Rows(string output, string prefix, int n) => JArray.Parse((string)PageConsole.Json(output, prefix, n)[0]);

        [Fact]
        public void ExecuteReaderReturnsTheRowsOfASelectThroughLibsqlite()
        {
            // Starting from no database file lets "create table t" succeed on every run.
            File.Delete(SQLiteHelper.FullPath);
            SQLiteHelper.ExecuteNonQuery("create table t(a text, b integer); insert into t values ('x', 1), ('y', null);");
            var rows = JArray.Parse(SQLiteHelper.ExecuteReader("select a, b from t order by a"));
            Assert.Equal("[{\"a\":\"x\",\"b\":\"1\"},{\"a\":\"y\",\"b\":\"\"}]", rows.ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void ThePagesSqlCallsReadAndWriteTheUserDatabaseAndABadBatchRollsBack()
        {
            var output = new PageConsole().Run(
                "sqlitePlugin.OpenDatabase(\"data\")",
                "sqlitePlugin.ExecuteSql(\"insert into clerks(uid,name,phone) values (7,'张三','13800000001'),(8,'李四','13800000002')\")",
                "sqlitePlugin.ExecuteQuery(\"select uid,name from clerks order by uid\")",
                "sqlitePlugin.ExecuteSqlBatch_sqls(\"insert into types(name) values ('饮料');insert into nosuch values (1);\")",
                "sqlitePlugin.ExecuteSqlBatchSynchronous_sqls(\"insert into units(name) values ('个');insert into units(name) values ('箱');\")",
                "sqlitePlugin.ExecuteSqlBatch_sqls(\"  \")",
                "sqlitePlugin.ExecuteQuery(\"select (select count(*) from types) types, (select count(*) from units) units\")",
                "sqlitePlugin.ExecuteQuery(\"selec 1\")",
                "sqlitePlugin.ExecuteSql(\"selec 1\")");
            // n counts matching lines from zero across the whole run, so 1 selects the second
            // successback line printed.
            Assert.Equal("[{\"uid\":\"7\",\"name\":\"张三\"},{\"uid\":\"8\",\"name\":\"李四\"}]", Rows(output, "successback: ", 1).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Contains("no such table: nosuch", (string)PageConsole.Json(output, "errorBack: ")[0]);
            Assert.Equal("[[1]]", PageConsole.Json(output, "successback: ", 3).ToString(Newtonsoft.Json.Formatting.None));
            var counts = Rows(output, "successback: ", 4)[0];
            // The types count of 0 shows the failing batch rolled back its first insert, which on
            // its own succeeded; units holds both rows of the synchronous batch.
            Assert.Equal(("0", "2"), ((string)counts["types"], (string)counts["units"]));
            // an error message with quotes still reaches the page as JSON
            foreach (var n in new[] { 1, 2 })
                Assert.Contains("near \"selec\": syntax error", (string)JObject.Parse((string)PageConsole.Json(output, "errorBack: ", n)[0])["message"]);
        }

        [Fact]
        public void AnOlderUserDatabaseRunsAndRecordsTheTemplatesNewerUpgradeSteps()
        {
            var program = new PageConsole();
            program.Run("sqlitePlugin.ExecuteQuery(\"select 1\")");
            // The second Run reuses the same Folder, so it starts on the database altered here:
            // upgrade record 2 removed, its index dropped, and the version set back.
            using (var db = new SQLiteConnection("Data source=" + Path.Combine(program.Folder, "data.db")))
            {
                db.Open();
                new SQLiteCommand("delete from upgradelist where id = 2; drop index idx$accounts$fingerprint; update settings set value = '1.0.0.0' where key = 'version';", db).ExecuteNonQuery();
            }
            var output = program.Run("sqlitePlugin.ExecuteQuery(\"select (select count(*) from sqlite_master where name = 'idx$accounts$fingerprint') idx, (select count(*) from upgradelist) steps, (select value from settings where key = 'version') version\")");
            // The restart restores the index, records the step again (two steps), and raises the
            // version to 2.0.0.0.
            Assert.Equal("[{\"idx\":\"1\",\"steps\":\"2\",\"version\":\"2.0.0.0\"}]", Rows(output, "successback: ", 1).ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
