/*
 * A single run sends the start, login, setting and info calls in order and checks their results.
 * "= " lines are return values, counted from zero in print order by PageConsole.Json.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginIsStoredAndSettingsAndStartDataReachThePage()
        {
            var output = new PageConsole().Run(
                "external.created()",
                "sqlitePlugin.ExecuteSql(\"insert into clerks(uid,name,phone,employee_number) values (6,'王五',null,'E00'),(7,'张三','13800000001','E01'),(8,'李四','13800000002','E02')\")",
                "external.init_logininfo({\"Sysuid\":\"13800000002\",\"Syssid\":\"9\",\"token\":\"abc\",\"name\":\"李四\"})",
                "external.created()",
                "external.reSendToWebBrowser()",
                "external.SetVipCardReader(1)",
                "external.updateSetting(\"update settings set value=case key when 'show_ad' then '0' else '2' end where key in ('show_ad','useCardReader')\")",
                "wait 1000",
                "external.created()",
                "external.getApiUrl(\"vipurl\")",
                "external.getVersion()",
                "external.getMac()",
                "external.isConnected()");
            // Only the first onsuccess line is read; its argument list must be exactly
            // ["created"].
            Assert.Equal("[\"created\"]", PageConsole.Json(output, "onsuccess: ").ToString(Newtonsoft.Json.Formatting.None));
            Assert.Contains("onsuccess: [\"SetVipCardReader_Start success\"]", output);
            // The first return value, from the first created(), is JSON text and shows card reader
            // 0 before the setting changes.
            var start = JObject.Parse((string)PageConsole.Json(output, "= "));
            Assert.Equal(0, (int)start["useCardReader"]);
            // the clerk stored after start is found as soon as the login is stored
            Assert.Equal(8, (long)JObject.Parse((string)PageConsole.Json(output, "= ", 2))["userinfo"]["uid"]);
            // Substring(20) strips "script: $initData = " (8 + 12 characters), and TrimEnd drops
            // the statement's ';' and any '\r'.
            var resent = JObject.Parse(output.Split('\n')[System.Array.FindIndex(output.Split('\n'), l => l.StartsWith("script: $initData = "))].Substring(20).TrimEnd(';', '\r'));
            Assert.Equal("13800000002", (string)resent["setting"]["useruid"]);
            Assert.Equal(8, (long)resent["userinfo"]["uid"]);
            // The second argument of the second successback line holds the settings after
            // updateSetting set show_ad to "0".
            Assert.Equal("0", (string)JObject.Parse((string)PageConsole.Json(output, "successback: ", 1)[1])["show_ad"]);
            var again = JObject.Parse((string)PageConsole.Json(output, "= ", 4));
            // created() reads the card reader type from the stored setting the page changed
            Assert.Equal(2, (int)again["useCardReader"]);
            Assert.Equal("Bearer abc", (string)again["userinfo"]["token"]);
            Assert.Contains("= \"https://vip.rentalor.example/VIPAPI\"", output);
            Assert.Contains("= \"2.0.0.0\"", output);
            // The MAC address is expected as six uppercase hex pairs joined by dashes.
            Assert.Matches("= \"([0-9A-F]{2}-){5}[0-9A-F]{2}\"", output);
            Assert.Contains("= true", output);
        }
    }
}
