using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    /// <summary>
    /// Adverts, posters, the customer window, the program's scheme and page downloads; the media
    /// come from the server stand-in's store ($SERVER_STORE).
    /// </summary>
    public class AdvertsTests
    {
        /// <summary>
        /// Run treats Wait as a 1500 ms pause rather than sending it; Page is the origin that the
        /// asserted "load" lines show the program's pages coming from.
        /// </summary>
        const string Wait = "wait 1500", Page = "https://www.lanrilin.example/";
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own file names in the
        /// shared store and cache.
        /// </summary>
        readonly string name = Guid.NewGuid().ToString("N");

        static string Serve(string file, string text)
        {
            var path = Path.Combine(Environment.GetEnvironmentVariable("SERVER_STORE"), "www.rentalor.example", "upload", file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return "https://www.rentalor.example/upload/" + file;
        }

        /// <summary>
        /// The SQL is placed inside a JSON string unescaped, so SQL given here may use single
        /// quotes but no double quotes or backslashes.
        /// </summary>
        static string Sql(string sql) => "sqlitePlugin.ExecuteSql(\"" + sql + "\")";

        /// <summary>
        /// For example, ShowAd(0) sends updateSetting with "update settings set value='0' where
        /// key='show_ad'".
        /// </summary>
        static string ShowAd(int value) => "external.updateSetting(\"update settings set value='" + value + "' where key='show_ad'\")";

        [Fact]
        public void CustomerWindowShowsTheAdvertsAgainWhenTheyOrShowAdChange()
        {
            var media = Serve(name + ".png", "0123456789");
            var console = new PageConsole();
            var cache = Path.Combine(console.Folder, "advert", "cache");
            // A download stopped after its first byte: resumed, or whole again where ranges are not served.
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, name + ".png.temp"), "0");
            File.WriteAllText(Path.Combine(cache, name + ".png.record"), "1");
            // a template with braces of its own (an inline style)
            var output = console.Run(Wait, Sql("insert into templates(template_id,html,fingerprint,is_default) values (9,'<style>p{margin:0}</style><img src=''{picture_path}'' /></div><p>{comments}</p>','t',0)"),
                Sql("insert into advertisements(template_id,picture_path_pc,picture_path_mobile,comments) values (9,'" + media + "','','Hi')"),
                Wait, "external.reloadAd()", Wait, ShowAd(0), Wait, "external.reloadAd()", Wait, ShowAd(1), Wait);
            // Across the two reloadAd calls and the two show_ad changes, the cached advert page
            // must load with status 200 exactly twice.
            Assert.Equal(2, Regex.Matches(output, "load " + Page + "advert/cache/" + name + ".html 200 text/html").Count);
            // The one-byte partial download left beforehand ends as the whole ten bytes served.
            Assert.Equal("0123456789", File.ReadAllText(Path.Combine(cache, name + ".png")));
            // The doubled quotes in the inserted SQL are stored as single ones, {picture_path}
            // becomes the cached file's name rather than the media URL, and the style's own braces
            // pass through unchanged.
            Assert.Contains("<style>p{margin:0}</style><img src='" + name + ".png' /></div><p>Hi</p>", File.ReadAllText(Path.Combine(cache, name + ".html")));
        }

        [Fact]
        public void ReloadScreen2SendsTheListToTheCustomerPageUntilTheSecondScreenCloses()
        {
            var output = new PageConsole().Run(Wait, "external.reloadScreen2({\"screen2ShowList\":[{\"name\":\"apple\"}]})", Wait,
                "external.reloadScreen2({\"screen2ShowList\":null})", Wait, "external.closeSecondScreen()", Wait,
                "external.reloadScreen2({\"screen2ShowList\":[]})");
            Assert.Contains("script: makeHtml({\"screen2ShowList\":[{\"name\":\"apple\"}]});", output);
            Assert.Contains("script: makeHtml({\"screen2ShowList\":null});", output);
            // The empty-list call, sent after closeSecondScreen, is the only one whose argument
            // ends in "[]})", so no page script may show it.
            Assert.DoesNotContain("[]})", output);
        }

        [Fact]
        public void GetPosterReturnsThePostersValidNowAndDownloadsTheirImages()
        {
            var img = Serve(name + ".png", "poster");
            var console = new PageConsole();
            // a poster without an image first: the later posters are still downloaded
            var output = console.Run(Sql("insert into poster(img,orderIndex,url,start_date,end_date) values ('',0,'z',datetime('now','localtime','-1 day'),datetime('now','localtime','+1 day')),('" + img + "',1,'a',datetime('now','localtime','-1 day'),datetime('now','localtime','+1 day')),('" + img + "',2,'b','2000-01-01','2000-01-02')"),
                Wait, "external.getPoster()", Wait);
            // The first argument of the first onsuccess line is itself JSON text, which is parsed
            // again. Skip(1).Single() requires exactly two posters: the one without an image and
            // "a". Poster "b", whose dates ended in 2000, is left out.
            var poster = JArray.Parse((string)PageConsole.Json(output, "onsuccess: ")[0]).Skip(1).Single();
            Assert.Equal("a", (string)poster["url"]);
            // The returned image address points at the program's local advert folder rather than
            // the store URL.
            Assert.Equal(Page + "advert/" + name + ".png", (string)poster["img"]);
            Assert.Equal("poster", File.ReadAllText(Path.Combine(console.Folder, "advert", name + ".png")));
        }

        [Fact]
        public void SchemeServesLocalFilesAndProductImagesElseTheErrorPage()
        {
            var img = Serve(name + ".png", "product");
            var console = new PageConsole();
            // These three must fail: a missing local file, an encoded path that climbs out of the
            // folder, and a product image whose source URL has nothing stored.
            var failing = new[] { "missing.html", "local/..%2f..%2f..%2f..%2fetc%2fpasswd", "productImg/none.png?url=" + img.Replace(name, "none") };
            // Each URL becomes a "load" line followed by a 1.5 s pause.
            var output = console.Run(new[] { "local/logo.png", "productImg/" + name + ".png?url=" + img }.Concat(failing)
                .SelectMany(url => new[] { "load " + Page + url, Wait }).ToArray());
            Assert.Contains("load " + Page + "local/logo.png 200 image/png", output);
            // The trailing 7 is the length of the served text "product".
            Assert.Contains("load " + Page + "productImg/" + name + ".png?url=" + img + " 200 image/png 7", output);
            foreach (var url in failing)
            {
                Assert.Contains("loaderror " + Page + url + " ERR_ABORTED", output);
                // Each failure shows as an aborted load followed by a 200 text/html load of the
                // error page.
                Assert.Contains("load " + Page + url + " 200 text/html", output);
            }
            Assert.False(File.Exists(Path.Combine(console.Folder, "productImg", "none.png")));
        }

        [Fact]
        public void APageDownloadIsSavedInTheDownloadFolder()
        {
            var console = new PageConsole();
            console.Run("download " + Serve(name + ".txt", "report"));
            // The stub's download command passes the item to the program's download handler, which
            // saves it under the URL's file name.
            Assert.Equal("report", File.ReadAllText(Path.Combine(console.Folder, "download", name + ".txt")));
        }
    }
}
