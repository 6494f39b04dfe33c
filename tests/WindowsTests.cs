/*
 * Drives the program's secondary windows: the online window opened by switchwindow, plus the
 * popup, the tips dialog, image saving and CloseMainForm. Window state is observed by xdotool
 * searches for visible windows that carry the program's name. One popup is closed the way a window
 * manager would, with a WM_DELETE_WINDOW client message sent through Xlib. Stopwatch checks of
 * under 60 s show that modal windows closed and the program ended instead of hanging.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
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
            // The online window's page is expected to report a loaderror, yet its OnLine object
            // still answers.
            Assert.Contains("loaderror https://bmp.rentalor.example/pos/index", output);
            Assert.Contains("= \"13800000001\"", output);
            // PrintPOS on the online window is handed to the main page, whose onsuccess receives
            // the same object.
            Assert.Contains("onsuccess: [{\"sale\":1}]", output);
            // After OnLine.switchwindow closes the window, its object is gone.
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
            var run = Task.Run(() => console.Run(
                "external.getVersion()",
                "wait 3000",
                "external.showPopup()",
                "wait 6000",
                "external.showPopup()",
                "wait 2000",
                "external.showTipsDialog()",
                "external.closeCancel()",
                "external.popmsg(\"alert(1)\")",
                "external.saveImage(\"logo\",\"" + png + "\")",
                "external.saveImage(\"../x\",\"" + png + "\")",
                "download https://www.lanrilin.example/local/logo/logo.png",
                "external.showTipsDialog()",
                "external.CloseMainForm()"));
            PageConsole.WaitFor(console, run, 1);
            Thread.Sleep(1500);
            // The windows already visible, taken 1.5 s after the first step, before any popup.
            var others = VisibleWindows(w => true);
            // Waits for exactly one new visible window, which is the popup.
            var popup = VisibleWindows(w => w.Except(others).Any()).Except(others).Single();
            CloseAsWindowManager(popup);
            // Waits until the closed popup is no longer visible.
            Assert.DoesNotContain(popup, VisibleWindows(w => !w.Contains(popup)));
            // the second showPopup shows the popup again
            Assert.Contains(popup, VisibleWindows(w => w.Contains(popup)));
            var output = run.Result;
            Assert.DoesNotContain("! ", output);
            Assert.Contains("script: alert(1)", output);
            // saveImage answers with the logo's URL plus a query string.
            Assert.Matches(@"onsuccess: \[""https://www\.lanrilin\.example/local/logo/logo\.png\?\w+""\]", output);
            Assert.Contains("onfail: [\"invalid image type", output);
            Assert.Equal(File.ReadAllBytes(Path.Combine(console.Folder, "local", "logo", "logo.png")),
                File.ReadAllBytes(Path.Combine(console.Folder, "download", "logo.png")));
            Assert.True(time.Elapsed < TimeSpan.FromSeconds(60));
        }

        /// <summary>The program's visible windows, once they fit the condition or after 15 s.</summary>
        private static string[] VisibleWindows(Func<string[], bool> condition)
        {
            // Polls every 200 ms; after 15 s it returns what it has, so a wrong state fails an
            // assertion instead of hanging.
            for (var time = Stopwatch.StartNew(); ; Thread.Sleep(200))
            {
                using (var process = Process.Start(new ProcessStartInfo("xdotool", "search --onlyvisible --name ^lanrilin$") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    // xdotool prints one decimal window id per line, which CloseAsWindowManager
                    // parses.
                    var windows = process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (condition(windows) || time.Elapsed > TimeSpan.FromSeconds(15))
                        return windows;
                }
            }
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, long[] xevent);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);

        /// <summary>Closes the window as a window manager does for its close box: a WM_DELETE_WINDOW client message.</summary>
        private static void CloseAsWindowManager(string window)
        {
            var display = XOpenDisplay(null);
            // XClientMessageEvent as longs: type, serial, send_event, display, window, message_type, format, data.l[5]
            var xevent = new long[24];
            xevent[0] = 33; // ClientMessage
            xevent[3] = (long)display;
            xevent[4] = long.Parse(window);
            xevent[5] = (long)XInternAtom(display, "WM_PROTOCOLS", false);
            // Format 32 means the data is read as longs, which puts the WM_DELETE_WINDOW atom in
            // data.l[0].
            xevent[6] = 32;
            xevent[7] = (long)XInternAtom(display, "WM_DELETE_WINDOW", false);
            // An empty mask without propagation delivers the event to the client that created the
            // window.
            XSendEvent(display, (IntPtr)xevent[4], false, IntPtr.Zero, xevent);
            XCloseDisplay(display);
        }
    }
}
