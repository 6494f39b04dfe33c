/*
 * Each test starts the program once with a single sequence of calls. It then checks the callback
 * lines, the "load" lines and, in the first test, the files left in the program's folder.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    public class LocalDataTests
    {
        /// <summary>
        /// Clerks reads the clerk count as n, which is 0 on a freshly made database.
        /// </summary>
        private const string Clerks = "sqlitePlugin.ExecuteQuery(\"select count(*) n from clerks\")";

        [Fact]
        public void BackupSwitchUserAndLocalClearMoveTheUserDatabaseAsideAndANewOneIsMade()
        {
            var program = new PageConsole();
            var output = program.Run(
                "sqlitePlugin.ExecuteSql(\"insert into clerks(uid,name,phone) values (7,'张三','13800000001'),(8,'李四','13800000002')\")",
                "external.init_logininfo({\"Sysuid\":\"13800000002\",\"Syssid\":\"9\",\"token\":\"abc\"})",
                "external.CopyData()",
                "external.switchUser()",
                "wait 500",
                Clerks,
                "sqlitePlugin.ExecuteSql(\"insert into clerks(uid,name,phone) values (9,'王五','13800000003')\")",
                "external.clearData({\"islocalonly\":\"1\"})",
                "external.reloadForm()",
                "wait 500",
                Clerks);
            // Substring(11) strips "onsuccess: ", leaving the JSON argument list of each line with
            // a string argument.
            Assert.Equal(new[] { "[\"ok\"]", "[\"success\"]", "[\"success\"]" }, output.Split('\n').Where(l => l.StartsWith("onsuccess: [\"")).Select(l => l.Substring(11)));
            Assert.Equal(3, output.Split('\n').Count(l => l.StartsWith("load https://www.lanrilin.example/index.html")));
            // Substring(13) strips "successback: "; both clerk counts, read after switchUser and
            // after clearData with reloadForm, are 0, so each time a new database replaced the one
            // holding the inserted clerks.
            Assert.Equal(new[] { "0", "0" }, output.Split('\n').Where(l => l.StartsWith("successback: [\"[")).Select(l => (string)JArray.Parse((string)JArray.Parse(l.Substring(13))[0])[0]["n"]));
            var files = Directory.GetFiles(program.Folder).Select(Path.GetFileName).ToList();
            Assert.Single(files, f => f.StartsWith("data.db.2"));
            // One of the two .bk files is named after the logged-in phone number.
            Assert.Single(files, f => f.EndsWith("13800000002.bk"));
            Assert.Equal(2, files.Count(f => f.EndsWith(".bk")));
        }

        [Fact]
        public void DataClearingKeepsUnsyncedAndRecentSalesAndTheStorageDurationIsStored()
        {
            var output = new PageConsole().Run(
                "sqlitePlugin.ExecuteSql(\"insert into sales(opt_date,createtime,is_synced,fingerprint) values ('2020-01-01','2020-01-01',1,'a'),('2020-01-01','2020-01-01',0,'b'),('2026-01-01','2026-01-01',1,'c'); insert into sale_items(sale_fingerprint) values ('a'),('b'),('c')\")",
                "external.DataStorageDuration",
                "external.SetDataStorageDuration(30)",
                "external.DataStorageDuration",
                "external.CheckDBHealth()",
                "external.DataClear(\"2025-06-01\")",
                "external.DataClear(\"not a date\")",
                "sqlitePlugin.ExecuteQuery(\"select group_concat(fingerprint) s, (select group_concat(sale_fingerprint) from sale_items) i from sales\")");
            // The duration reads 180 before SetDataStorageDuration and 30 after it.
            Assert.Contains("= 180", output);
            Assert.Contains("= 30", output);
            Assert.Contains("successback: [\"true\"]", output);
            Assert.Single(output.Split('\n'), l => l.StartsWith("errorBack: "));
            var left = JArray.Parse((string)PageConsole.Json(output, "successback: ", 4)[0])[0];
            // Sale a (2020, synced) is removed together with its item, b (2020, unsynced) and c
            // (2026) stay, so both columns read "b,c". The "not a date" call is the run's only
            // errorBack.
            Assert.Equal(("b,c", "b,c"), ((string)left["s"], (string)left["i"]));
        }
    }
}
