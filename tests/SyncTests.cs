using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    public class SyncTests
    {
        private readonly string token = Guid.NewGuid().ToString("N");
        private string Login => "external.init_logininfo({\"Sysuid\":\"13800000001\",\"Syssid\":\"1\",\"token\":\"" + token + "\",\"uid\":1,\"name\":\"x\"})";
        /// <summary>
        /// s joins each fingerprint with is_deleted, so s1, not deleted, shows as s10.
        /// </summary>
        private const string Query = "sqlitePlugin.ExecuteQuery(\"select (select group_concat(fingerprint || is_deleted) from sales) s, (select count(*) from sale_items) i, (select cur_amt from accounts where id = 1) c\")";

        /// <summary>The account's sales in the server stand-in's store.</summary>
        private void Store(params object[] sales)
        {
            var dir = Path.Combine(Environment.GetEnvironmentVariable("SERVER_STORE") ?? "/tmp/lanrilin-server", "accounts", token, "pos");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "sales.json"), JsonConvert.SerializeObject(sales));
        }

        /// <summary>
        /// Each sale has a single item of the same amount and uses the same account fingerprint, so
        /// the balance is a sum of pay_amt.
        /// </summary>
        private static JObject Sale(string fp, double pay, string syncAt, int deleted = 0, string uid = "13800000001") => JObject.FromObject(new
        {
            sys_uid = uid, sys_sid = "1", sync_at = syncAt, uid = 1, opt_date = "2020-01-01", pay_amt = pay, account_fingerprint = "1b4f0e9851971998e732078544c96b36",
            supplier_fingerprint = "", is_deleted = deleted, fingerprint = fp,
            items = new[] { new { good_fingerprint = "g", in_out = 1, qty = 1, amt = pay, fingerprint = fp + "i", sale_fingerprint = fp } }
        });

        private static string Row(string output, int n) => JArray.Parse((string)PageConsole.Json(output, "successback: ", n)[0])[0].ToString(Formatting.None);

        private static string Callback(string output, int n) => (string)PageConsole.Json(output, "successCallBack: ", n)[0];

        [Fact]
        public void SyncDownBringsTheAccountsSalesPageByPageAndMovesTheCashBalance()
        {
            const string down = "jaldelixSync.SyncDown([{\"name\":\"sales\",\"pageSize\":2}])";
            // Sale x belongs to another uid and must not come down.
            Store(Sale("s1", 30, "2020-01-01 10:00:00"), Sale("s2", 10, "2020-01-01 11:00:00"), Sale("s3", 5, "2020-01-01 12:00:00"),
                Sale("x", 99, "2020-01-01 12:00:00", uid: "13900000009"));
            var console = new PageConsole();
            var output = console.Run(Login, down, Query);
            // pageSize 2 with 3 sales ends on page 2 of a total of 3.
            Assert.Equal("{\"name\":\"sales\",\"action\":\"download\",\"currentPage\":2,\"total\":3}", Callback(output, 1));
            Assert.Equal("{\"name\":\"sales\",\"action\":\"complete\"}", Callback(output, 2));
            // 30 + 10 + 5 = 45; x is left out.
            Assert.Equal("{\"s\":\"s10,s20,s30\",\"i\":\"3\",\"c\":\"45\"}", Row(output, 0));

            // s2 deleted on the server and s4 new since the last sync; then nothing new; then a server error.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // A sync_at of now makes s2 and s4 newer than the previous sync.
            Store(Sale("s1", 30, "2020-01-01 10:00:00"), Sale("s2", 10, now, 1), Sale("s3", 5, "2020-01-01 12:00:00"), Sale("s4", 7, now));
            output = console.Run(Login, down, down, Query, Login.Replace(token, "bad token"), down, Query);
            // The later SyncDown finds nothing newer than its last sync, so total is 0.
            Assert.Equal("{\"name\":\"sales\",\"action\":\"download\",\"currentPage\":1,\"total\":0}", Callback(output, 5));
            // s2 stays with its deleted flag and s4 is added: 45 − 10 + 7 = 42, and four items
            // remain.
            Assert.Equal("{\"s\":\"s10,s21,s30,s40\",\"i\":\"4\",\"c\":\"42\"}", Row(output, 1));
            // The bad token makes the server answer 401.
            Assert.Contains("(401)", (string)PageConsole.Json(output, "errorCallBack: ")[0]);
            // The failed sync leaves the rows as they were.
            Assert.Equal(Row(output, 1), Row(output, 2));
        }

        [Fact]
        public void SyncDownStoppedByARowThatCannotBeStagedLeavesSalesAndDataOrganizationMergesTheStagedPage()
        {
            // Without uid, the row breaks tmp_sales' NOT NULL rule; with pageSize 1, s1 is staged
            // on page 1 and s2 fails on page 2.
            var bad = Sale("s2", 10, "2020-01-01 11:00:00");
            bad.Remove("uid");
            Store(Sale("s1", 30, "2020-01-01 10:00:00"), bad);
            var output = new PageConsole().Run(Login, "jaldelixSync.SyncDown([{\"name\":\"sales\",\"pageSize\":1}])", Query, "jaldelixSync.DataOrganization(\"sales\")", Query);
            Assert.Contains("NOT NULL constraint failed: tmp_sales.uid", (string)PageConsole.Json(output, "errorCallBack: ")[0]);
            // Nothing reaches sales while it only sits in staging.
            Assert.Equal("{\"s\":\"\",\"i\":\"0\",\"c\":\"0\"}", Row(output, 0));
            // DataOrganization merges the staged s1, giving a balance of 30.
            Assert.Equal("{\"s\":\"s10\",\"i\":\"1\",\"c\":\"30\"}", Row(output, 1));
            Assert.Equal("{\"name\":\"sales\",\"action\":\"complete\"}", Callback(output, 1));
        }
    }
}
