using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace lanrilin.Tests
{
    public class WindowsTests
    {
        [Fact]
        public void OnlineWindowAnswersTheUserHandsPrintPOSToTheMainPageAndClosesOnSwitchwindow()
        {
            var time = Stopwatch.StartNew();
            var output = new PageConsole().Run(
                "external.init_logininfo({\"Sysuid\":\"13800000001\",\"Syssid\":\"1\",\"token\":\"abc\",\"uid\":1,\"name\":\"x\"})",
                "external.switchwindow({\"url\":\"/pos/index\"})",
                "wait 1500",
                "OnLine.getsysuid()",
                "OnLine.PrintPOS({\"sale\":1})",
                "OnLine.switchwindow()",
                "wait 1000",
                "OnLine.getsysuid()");
            Assert.Contains("loaderror https://bmp.rentalor.example/pos/index", output);
            Assert.Contains("= \"13800000001\"", output);
            Assert.Contains("onsuccess: [{\"sale\":1}]", output);
            Assert.Contains("! OnLine is not registered", output);
            // the modal online window closed, else the program would not have ended
            Assert.True(time.Elapsed < TimeSpan.FromSeconds(60));
        }

        [Fact]
        public void PopupPopmsgSaveImageAndCloseMainFormAfterTheTipsDialogEndTheProgram()
        {
            const string png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEUlEQVR4nGP4z8AARAxg8j8AG/ID/fPnS7EAAAAASUVORK5CYII=";
            var console = new PageConsole();
            var time = Stopwatch.StartNew();
            var output = console.Run(
                "external.showPopup()",
                "external.showTipsDialog()",
                "external.closeCancel()",
                "external.popmsg(\"alert(1)\")",
                "external.saveImage(\"logo\",\"" + png + "\")",
                "external.saveImage(\"../x\",\"" + png + "\")",
                "download https://www.lanrilin.example/local/logo/logo.png",
                "external.showTipsDialog()",
                "external.CloseMainForm()");
            Assert.DoesNotContain("! ", output);
            Assert.Contains("script: alert(1)", output);
            Assert.Matches(@"onsuccess: \[""https://www\.lanrilin\.example/local/logo/logo\.png\?\w+""\]", output);
            Assert.Contains("onfail: [\"invalid image type", output);
            Assert.Equal(File.ReadAllBytes(Path.Combine(console.Folder, "local", "logo", "logo.png")),
                File.ReadAllBytes(Path.Combine(console.Folder, "download", "logo.png")));
            Assert.True(time.Elapsed < TimeSpan.FromSeconds(60));
        }
    }
}
