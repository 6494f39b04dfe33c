using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using lanrilin.Controls;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    /// <summary>
    /// The jobs against the stand-in of the rentalor.example servers, whose store is $SERVER_STORE.
    /// </summary>
    public class ServersTests
    {
        static readonly string Store = Environment.GetEnvironmentVariable("SERVER_STORE");
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own token and account
        /// folder.
        /// </summary>
        readonly string token = Guid.NewGuid().ToString("N");
        string Account => Path.Combine(Store, "accounts", token);

        string User(string uid) => "{\"Sysuid\":\"" + uid + "\",\"Syssid\":\"1\",\"token\":\"" + token + "\",\"uid\":1,\"name\":\"x\"}";

        string Login(string uid) => "external.init_logininfo(" + User(uid) + ")";

        /// <summary>
        /// maxUploadRows 3 makes the queued log upload once it holds three rows.
        /// </summary>
        static string Post(string action) =>
            "actionLog.post({\"page\":\"home\",\"action\":\"" + action + "\",\"maxUploadRows\":3})";

        void Put(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        [Fact]
        public void ClearDataNeedsTheServersVerificationCodeThenClearsServerAndLocalData()
        {
            // The verification code the server expects for this account.
            Put(Path.Combine(Account, "vscode"), "2468");
            Put(Path.Combine(Account, "pos", "sales", "1.json"), "{}");
            Put(Path.Combine(Account, "pos", "sales", "2.json"), "{}");
            Put(Path.Combine(Account, "vip", "members.json"), "{}");
            var console = new PageConsole();
            var output = console.Run(Login("13800000001"),
                "external.clearData({\"islocalonly\":\"0\",\"vscode\":\"1111\"})",
                "sqlitePlugin.ExecuteQuery(\"select value from settings where key='useruid'\")",
                "external.clearData({\"islocalonly\":\"0\",\"vscode\":\"2468\"})");
            // A wrong code fails with code 1 in the JSON error.
            Assert.Equal(1, (int)JObject.Parse((string)PageConsole.Json(output, "onfail: ")[0])["code"]);
            // After the failed attempt, the local useruid is still present.
            Assert.Contains("13800000001", (string)PageConsole.Json(output, "successback: ")[0]);
            Assert.Equal("success", (string)PageConsole.Json(output, "onsuccess: ", 1)[0]);
            // Clearing local data leaves exactly one .bk backup in the program folder.
            Assert.Single(Directory.GetFiles(console.Folder, "*.bk"));
            // The server side loses pos and vip but keeps vscode.
            Assert.Equal(new[] { "vscode" }, Directory.GetFileSystemEntries(Account).Select(Path.GetFileName));
        }

        [Fact]
        public void ActionLogUploadsAtMaxRowsAndReportsAFailedUploadOnLogout()
        {
            var output = new PageConsole().Run(Post("logout"), Login("13800000002"), Post("open"), Post("pay"), Post("close"));
            // The logout post comes before login, so its upload has no account and errorBack
            // reports code -1.
            Assert.Equal("-1", (string)JObject.Parse((string)PageConsole.Json(output, "errorBack: ")[0])["code"]);
            // The server log holds the first three rows, including the logout that was queued
            // before login.
            Assert.Equal(new[] { "logout", "open", "pay" },
                File.ReadAllLines(Path.Combine(Account, "actionlog.jsonl")).Select(l => (string)JObject.Parse(l)["action"]));
            // The third successback carries only close, the one row left after that upload.
            Assert.Equal("close", (string)JArray.Parse((string)PageConsole.Json(output, "successback: ", 2)[0]).Single()["action"]);
        }

        [Fact]
        public void UploadDataSendsTheUserDatabaseOnceThereIsAUser()
        {
            // A random uid gives a new datadb file on each run.
            var uid = "139" + new Random().Next(10000000, 99999999);
            var output = new PageConsole().Run("external.uploaddata()", Login(uid), "external.uploaddata()");
            // The first uploaddata has no user, so only the second one succeeds.
            Assert.Single(Regex.Matches(output, "uploaddata success"));
            var db = "Data source=" + Path.Combine(Store, "datadb", uid + ".db") + ";Version=3;";
            Assert.Equal(uid, SQLiteHelper.ExecuteDataTable("select value from settings where key='useruid'", db).Rows[0][0]);
        }

        [Fact]
        public void UpdateUrlComesFromTheUsersFolderElseTheGeneralFileElseIsEmpty()
        {
            var pos = Path.Combine(Store, "www.rentalor.example", "POS");
            var setup = "https://www.rentalor.example/POS/" + token + "/setup.exe";
            // updflg names the folder under POS that holds this user's ver.xml.
            Put(Path.Combine(Account, "updflg"), token);
            // parms holds AES-encrypted JSON whose UPDATEURL is the expected answer.
            Put(Path.Combine(pos, token, "ver.xml"), "<item><parms>" + AESHelper.Encrypt("{\"UPDATEURL\":\"" + setup + "\"}") + "</parms></item>");
            SQLiteHelper.InitData(SQLiteHelper.FullPath, true);
            UserHelper.InitLogin(User("13800000004"));
            Assert.Equal(setup, Configs.GetUpdateUrl());
            File.Delete(Path.Combine(pos, token, "ver.xml"));
            Put(Path.Combine(pos, "ver2.xml"), "<item/>");
            // Without the user's file, the URL of the general ver2.xml is used.
            Assert.Equal("https://www.rentalor.example/POS/ver2.xml", Configs.GetUpdateUrl());
            File.Delete(Path.Combine(pos, "ver2.xml"));
            Assert.Equal("", Configs.GetUpdateUrl());
            SQLiteHelper.InitData(SQLiteHelper.FullPath, true); // closes the shared connection again
        }
    }
}
