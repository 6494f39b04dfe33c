/*
 * Checks the barcode scanner hook under a private Xvfb display, typing key bursts into the program
 * window with xdotool while a PageConsole script runs in the background. Fast bursts that end in
 * Return should reach the page as script lines that set $scanerCodes. Slow typing, and anything
 * typed after scanerHookStop, should not.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace lanrilin.Tests
{
    public class ScannerTests
    {
        [Fact]
        public void ScannerBurstsEndingWithEnterReachThePageUntilStopped()
        {
            // A display of its own, so that only this program's window takes the keys.
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1280x800x24") { UseShellExecute = false, RedirectStandardOutput = true });
            var display = Environment.GetEnvironmentVariable("DISPLAY");
            // With -displayfd 1, Xvfb prints its display number on stdout once it is ready, so
            // ReadLine also waits for the server to start.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            try
            {
                var console = new PageConsole();
                var run = Task.Run(() => console.Run("external.scanerHookStart()", "external.scanerHookStart()", "external.getVersion()",
                    "wait 6000", "external.scanerHookStop()", "external.getVersion()", "wait 2000"));
                PageConsole.WaitFor(console, run, 1);
                Xdotool("search --sync --onlyvisible --name ^lanrilin$ windowfocus --sync %1");
                // Thirteen digits and Return, 10 ms apart, make a fast burst like a scanner's.
                Xdotool("key --delay 10 6 9 0 1 2 3 4 5 6 7 8 9 2 Return");
                Xdotool("key --delay 10 A b apostrophe C 1 2 3 Return");
                // 300 ms between keys is too slow to pass for a scan, so this burst must not add a
                // match.
                Xdotool("key --delay 300 4 5 6 7 Return");
                PageConsole.WaitFor(console, run, 2);
                // Typed after scanerHookStop, so it must not reach the page.
                Xdotool("key --delay 10 7 6 5 4 Return");
                var output = run.Result;
                Assert.Contains("script: console.log('{\"Result\":\"6901234567892\"}');$scanerObj = '{\"Result\":\"6901234567892\"}';$scanerCodes = '6901234567892';", output);
                // The apostrophe arrives escaped inside the JavaScript string literal.
                Assert.Contains("$scanerCodes = 'Ab\\'C123';", output);
                Assert.Equal(2, Regex.Matches(output, @"\$scanerCodes").Count);
            }
            finally
            {
                // Puts DISPLAY back even on failure, so later tests use the original display.
                Environment.SetEnvironmentVariable("DISPLAY", display);
                xvfb.Kill();
            }
        }

        private static void Xdotool(string args)
        {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                process.WaitForExit();
        }
    }
}
