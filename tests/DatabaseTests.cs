using System.IO;
using lanrilin.Controls;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void ExecuteReaderReturnsTheRowsOfASelectThroughLibsqlite()
        {
            File.Delete(SQLiteHelper.FullPath);
            SQLiteHelper.ExecuteNonQuery("create table t(a text, b integer); insert into t values ('x', 1), ('y', null);");
            var rows = JArray.Parse(SQLiteHelper.ExecuteReader("select a, b from t order by a"));
            Assert.Equal("[{\"a\":\"x\",\"b\":\"1\"},{\"a\":\"y\",\"b\":\"\"}]", rows.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
