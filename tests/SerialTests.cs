/*
 * Exercises the scale, the customer display and the cash drawer over serial ports whose device
 * ends are named by SERIAL_*_DEVICE variables. Tests write frames into the device end or read back
 * what the program sent. The scale test feeds frames from a background task that watches the
 * console output to time them against PageConsole's open, list and close calls. The last test
 * calls Notify.customerdisplay directly, flipping App's private static hasCustomerDisplay through
 * reflection and resetting the database around the call.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    /// <summary>
    /// The device ends of the stand-in ports (stubs/serial/start) are read and written here.
    /// </summary>
    public class SerialTests
    {
        private static SerialPort Device(string name)
        {
            // A 5 s read timeout, and discarding stale input, mean each test reads only what its
            // own calls send.
            var port = new SerialPort(Environment.GetEnvironmentVariable(name + "_DEVICE")) { ReadTimeout = 5000 };
            port.Open();
            port.DiscardInBuffer();
            return port;
        }

        [Fact]
        public async Task ScaleListsPortsAndModelsThenSendsEachChangedWeightUntilClosed()
        {
            var console = new PageConsole();
            using (var device = Device("SERIAL_SCALE"))
            {
                var readings = Task.Run(() =>
                {
                    // The model name first appears in getScaleList's answer, after the ST,GS scale
                    // is opened, so the frames below go to that scale.
                    SpinWait.SpinUntil(() => console.Output.Contains("XK3190-A9"), 60000);
                    // The repeated 1.250 frame checks that an unchanged weight is not sent again;
                    // the expected output holds 1.250 only once.
                    foreach (var frame in new[] { "ST,GS,+0001.250kg\r\n", "ST,GS,+0001.250kg\r\n", "US,GS,-0000.500kg\r\n" })
                    {
                        device.Write(frame);
                        Thread.Sleep(200);
                    }
                    // '= ["' comes with getPortNames' array answer, after the XK3190-A9 open, so
                    // the next frame is read by that model.
                    SpinWait.SpinUntil(() => console.Output.Contains("= [\""), 60000);
                    // Expected to give 12.50: reversing 05.2100 gives 0012.50.
                    device.Write("=05.2100=05.2100=");
                });
                // A Format template: doubled braces give literal braces, {0} takes the scale name,
                // and {{0}} leaves {0} in the script for the weight.
                var open = "external.execScale({{\"exec\":\"open\",\"scaleName\":\"{0}\",\"port\":\"" + Environment.GetEnvironmentVariable("SERIAL_SCALE") +
                    "\",\"baudrate\":9600,\"databits\":8,\"parity\":0,\"stopBits\":1,\"script\":\"setWeight('{{0}}')\"}})";
                var output = console.Run(string.Format(open, "ST,GS"), "external.getScaleList()", "wait 4000",
                    string.Format(open, "XK3190-A9"), "external.getPortNames()", "wait 2000", "external.execScale(null)");
                await readings;
                Assert.Equal(new[] { "script: setWeight('1.250')", "script: setWeight('-0.500')", "script: setWeight('12.50')" },
                    output.Split('\n').Where(l => l.StartsWith("script: setWeight")).Select(l => l.TrimEnd()));
                // getScaleList answers with a JSON string, which is parsed again into the array of
                // scales.
                Assert.Equal(new[] { "ST,GS", "XK3190-A9" }, JArray.Parse((string)PageConsole.Json(output, "= ")).Select(s => (string)s["Name"]));
                // The second '= ' answer is getPortNames, which must list the scale's port.
                Assert.Contains(Environment.GetEnvironmentVariable("SERIAL_SCALE"), PageConsole.Json(output, "= ", 1).Values<string>());
            }
        }

        [Fact]
        public void CustomerDisplayShowsTheTotalAndFailsOnAMissingPort()
        {
            var call = "external.customerdisplay({{\"port\":\"{0}\",\"baudrate\":9600,\"databits\":8,\"stopBits\":1,\"displaytype\":2,\"displaydata\":\"12.50\"}})";
            using (var device = Device("SERIAL_DISPLAY"))
            {
                // The second call names a port that does not exist, so it reaches funfail with the
                // system's error text.
                var output = new PageConsole().Run(string.Format(call, Environment.GetEnvironmentVariable("SERIAL_DISPLAY")), string.Format(call, "/dev/ttyUSB89"));
                Assert.Contains("funsuccess: [\"success\"]", output);
                Assert.Contains("funfail: [\"No such file or directory\"]", output);
                // Only the first call reaches the device, and it sends exactly this frame.
                Assert.Equal("\x1Bs2\x1BQA12.50\r", device.ReadExisting());
            }
        }

        [Fact]
        public void SeparateCashDrawerGetsTheKick()
        {
            using (var device = Device("SERIAL_DRAWER"))
            {
                var output = new PageConsole().Run("external.OpenCashBox_separate(\"" + Environment.GetEnvironmentVariable("SERIAL_DRAWER") + "\", 9600, 8)");
                Assert.Contains("onsuccess: [\"OpenCashBox success\"]", output);
                Assert.Equal("\x1Bp\0EE\n", device.ReadExisting());
            }
        }
    

        /// <summary>
        /// Records the arguments it is called with and runs nothing, so the test can read what the
        /// fail callback got.
        /// </summary>
        private class Callback : CefSharp.IJavascriptCallback
        {
            public object[] Args;
            public Task<CefSharp.JavascriptResponse> ExecuteAsync(params object[] parms) { Args = parms; return Task.FromResult(new CefSharp.JavascriptResponse()); }
            public void Dispose() { }
        }

        [Fact]
        public void CustomerDisplayWithoutTheDeviceReachesFunfail()
        {
            lanrilin.Controls.SQLiteHelper.InitData(lanrilin.Controls.SQLiteHelper.FullPath, true);
            var field = typeof(App).GetField("hasCustomerDisplay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The field is static, so finally sets it back to true to keep other tests unaffected.
            field.SetValue(null, false);
            try
            {
                var fail = new Callback();
                // The success callback is null, since only the fail path is expected here.
                new lanrilin.Browser.Notify().customerdisplay(new { port = Environment.GetEnvironmentVariable("SERIAL_DISPLAY"), baudrate = 9600, databits = 8, stopBits = 1, displaytype = 2, displaydata = "12.50" }, null, fail);
                Assert.Equal(new object[] { "客显设备异常" }, fail.Args);
            }
            finally
            {
                field.SetValue(null, true);
                lanrilin.Controls.SQLiteHelper.InitData(lanrilin.Controls.SQLiteHelper.FullPath, true);
            }
        }
    }
}
