using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace lanrilin.Tests
{
    /// <summary>
    /// Runs the built program from a fresh copy of its folder, driving it through the page console.
    /// </summary>
    public class PageConsole
    {
        public static readonly string BuildDir = Environment.GetEnvironmentVariable("LANRILIN_BUILD")
            ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "build"));

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "lanrilin-" + Guid.NewGuid().ToString("N"));
        private readonly StringBuilder output = new StringBuilder();

        public PageConsole()
        {
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(BuildDir))
            {
                if (new[] { ".exe", ".dll", ".config", ".so" }.Contains(Path.GetExtension(file)))
                    File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
        }

        public string Output { get { lock (output) return output.ToString(); } }

        /// <summary>
        /// The JSON printed after the prefix on the n-th line that starts with it, e.g. "onsuccess: ".
        /// </summary>
        public static JToken Json(string output, string prefix, int n = 0)
        {
            var line = output.Split('\n').Where(l => l.StartsWith(prefix)).ElementAt(n);
            return JToken.Parse(line.Substring(prefix.Length));
        }

        /// <summary>Waits until the program has printed the version n times (external.getVersion() marks a point in its run).</summary>
        public static void WaitFor(PageConsole console, Task run, int n)
        {
            while (!run.IsCompleted && Regex.Matches(console.Output, "= \"2.0.0.0\"").Count < n)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Starts the program, sends each line (a line "wait N" pauses N ms instead), and returns
        /// everything it printed once it has ended.
        /// </summary>
        public string Run(params string[] lines)
        {
            var info = new ProcessStartInfo("mono", "lanrilin.exe")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.EnvironmentVariables["CEF_PAGE_CONSOLE"] = "1";
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                var stdin = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)) { AutoFlush = true };
                foreach (var line in lines)
                {
                    if (line.StartsWith("wait "))
                        Thread.Sleep(int.Parse(line.Substring(5)));
                    else
                        stdin.WriteLine(line);
                }
                stdin.Close();
                if (!process.WaitForExit(120000))
                    process.Kill();
                process.WaitForExit();
            }
            return Output;
        }
    }
}
