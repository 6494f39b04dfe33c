/*
 * Starts the program through PageConsole and checks that index.html loads with status 200 through
 * the custom scheme. It also checks that the page objects answer, and that getVersion agrees with
 * the version in the settings table.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainFormRegistersThePageObjectsAndLoadsIndexThroughTheScheme()
        {
            var output = new PageConsole().Run(
                "external.getVersion()",
                "sqlitePlugin.ExecuteQuery(\"select value from settings where key='version'\")",
                "actionLog.post({\"page\":\"home\",\"action\":\"open\",\"maxUploadRows\":100})",
                "jaldelixSync.InitAttachDB()");
            Assert.Matches(@"load https://www\.lanrilin\.example/index\.html\?\w+ 200 text/html \d+", output);
            Assert.Contains("= \"2.0.0.0\"", output);
            Assert.Equal("2.0.0.0", JArray.Parse((string)PageConsole.Json(output, "successback: ")[0])[0]["value"]);
            // A page object left unregistered would show as a 'not registered' line.
            Assert.DoesNotContain("not registered", output);
        }
    }
}
