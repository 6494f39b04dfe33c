using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;
using lanrilin.Browser;
using lanrilin.Controls;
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
            var port = new SerialPort(Environment.GetEnvironmentVariable(name + "_DEVICE"));
            port.Open();
            port.DiscardInBuffer();
            return port;
        }

        [Fact]
        public void ScaleListsPortsAndModelsThenSendsEachChangedWeightUntilClosed()
        {
            var console = new PageConsole();
            using (var device = Device("SERIAL_SCALE"))
            {
                var readings = Task.Run(() =>
                {
                    SpinWait.SpinUntil(() => console.Output.Contains("XK3190-A9"), 60000);
                    foreach (var frame in new[] { "ST,GS,+0001.250kg\r\n", "ST,GS,+0001.250kg\r\n", "US,GS,-0000.500kg\r\n" })
                    {
                        device.Write(frame);
                        Thread.Sleep(200);
                    }
                    SpinWait.SpinUntil(() => console.Output.Contains("= [\""), 60000);
                    device.Write("=05.2100=05.2100=");
                });
                var open = "external.execScale({{\"exec\":\"open\",\"scaleName\":\"{0}\",\"port\":\"" + Environment.GetEnvironmentVariable("SERIAL_SCALE") +
                    "\",\"baudrate\":9600,\"databits\":8,\"parity\":0,\"stopBits\":1,\"script\":\"setWeight('{{0}}')\"}})";
                var output = console.Run(string.Format(open, "ST,GS"), "external.getScaleList()", "wait 4000",
                    string.Format(open, "XK3190-A9"), "external.getPortNames()", "wait 2000", "external.execScale(null)");
                readings.Wait();
                Assert.Equal(new[] { "script: setWeight('1.250')", "script: setWeight('-0.500')", "script: setWeight('12.50')" },
                    output.Split('\n').Where(l => l.StartsWith("script: setWeight")).Select(l => l.TrimEnd()));
                Assert.Equal(new[] { "ST,GS", "XK3190-A9" }, JArray.Parse((string)PageConsole.Json(output, "= ")).Select(s => (string)s["Name"]));
                Assert.Contains(Environment.GetEnvironmentVariable("SERIAL_SCALE"), PageConsole.Json(output, "= ", 1).Values<string>());
            }
        }

        [Fact]
        public void CustomerDisplayShowsTheTotalAndFailsWithoutADisplay()
        {
            using (var device = Device("SERIAL_DISPLAY"))
            {
                var output = new PageConsole().Run("external.customerdisplay({\"port\":\"" + Environment.GetEnvironmentVariable("SERIAL_DISPLAY") +
                    "\",\"baudrate\":9600,\"databits\":8,\"stopBits\":1,\"displaytype\":2,\"displaydata\":\"12.50\"})");
                Assert.Contains("funsuccess: [\"success\"]", output);
                Assert.Equal("\x1Bs2\x1BQA12.50\r", device.ReadExisting());
            }
            SQLiteHelper.ExecuteNonQuery("create table if not exists settings(key text, value text)");
            typeof(App).GetField("hasCustomerDisplay", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var funfail = new Callback();
            new Notify().customerdisplay(null, null, funfail);
            Assert.Equal("客显设备异常", funfail.Args[0]);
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

        private class Callback : IJavascriptCallback
        {
            public object[] Args;

            public Task<JavascriptResponse> ExecuteAsync(params object[] parms)
            {
                Args = parms;
                return Task.FromResult(new JavascriptResponse());
            }

            public void Dispose() { }
        }
    }
}
