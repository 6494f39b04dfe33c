// Part of the CefSharp stand-in: the page console plays the page's part. With CEF_PAGE_CONSOLE set,
// each standard-input line `name.method(arg, ...)` (the arguments a JSON list) calls the object
// registered under `name` in the newest live browser that has one; `name.Property` reads a
// property; `download <url>` starts a download as a page link would; `load <url>` navigates the
// page as setting its location would. Results print as
// `= <JSON>`, exceptions as `! <message>`, callbacks as `<parameter name>: <arguments as JSON>`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CefSharp
{
    /// <summary>
    /// A background thread, started by StartIfAsked when CEF_PAGE_CONSOLE is set, polls every 100
    /// ms until some browser is initialized. It then handles standard-input lines one at a time
    /// through Execute, which finds members by case-insensitive name through reflection and blocks
    /// on any Task a call returns. At end of input it waits until Print has been quiet for two
    /// seconds, then closes the first open form, or exits the application if there is none.
    /// </summary>
    public static class PageConsole
    {
        private static readonly object printLock = new object();
        private static DateTime lastActivity = DateTime.Now;
        private static Thread thread;

        public static void Print(string line)
        {
            lock (printLock)
            {
                lastActivity = DateTime.Now;
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        internal static void StartIfAsked()
        {
            if (thread != null || string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CEF_PAGE_CONSOLE")))
                return;
            thread = new Thread(Run) { IsBackground = true, Name = "page console" };
            thread.Start();
        }

        private static void Run()
        {
            // The page only calls once its browser has loaded.
            while (!Browsers().Any(b => b.IsBrowserInitialized))
                Thread.Sleep(100);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                try
                {
                    Execute(line);
                }
                catch (Exception ex)
                {
                    while (ex is TargetInvocationException || ex is AggregateException)
                        ex = ex.InnerException;
                    Print("! " + ex.Message);
                }
            }
            // Let what the calls started finish: wait until nothing has printed for a while.
            while (DateTime.Now - lastActivity < TimeSpan.FromSeconds(2))
                Thread.Sleep(200);
            var form = Application.OpenForms.Cast<Form>().FirstOrDefault();
            if (form != null)
                form.BeginInvoke(new Action(() => form.Close()));
            else
                Application.Exit();
        }

        private static List<ChromiumWebBrowser> Browsers()
        {
            lock (ChromiumWebBrowser.Live) return ChromiumWebBrowser.Live.AsEnumerable().Reverse().ToList();
        }

        private static void Execute(string line)
        {
            if (line.StartsWith("download "))
            {
                Download(line.Substring(9).Trim());
                return;
            }
            if (line.StartsWith("load "))
            {
                Browsers().First(b => b.DownloadHandler != null).Load(line.Substring(5).Trim());
                return;
            }
            int dot = line.IndexOf('.');
            int paren = line.IndexOf('(');
            string name = line.Substring(0, dot);
            string member = paren < 0 ? line.Substring(dot + 1) : line.Substring(dot + 1, paren - dot - 1);
            object target = null;
            foreach (var b in Browsers())
            {
                lock (b.JavascriptObjectRepository.Objects)
                    if (b.JavascriptObjectRepository.Objects.TryGetValue(name, out target))
                        break;
            }
            if (target == null)
                throw new InvalidOperationException(name + " is not registered");
            var type = target.GetType();
            if (paren < 0)
            {
                var property = type.GetProperties().First(p => string.Equals(p.Name, member, StringComparison.OrdinalIgnoreCase));
                Print("= " + JsonConvert.SerializeObject(property.GetValue(target)));
                return;
            }
            var args = JArray.Parse("[" + line.Substring(paren + 1, line.LastIndexOf(')') - paren - 1) + "]");
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => string.Equals(m.Name, member, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length >= args.Count)
                .OrderBy(m => m.GetParameters().Length).First();
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (p.ParameterType == typeof(IJavascriptCallback))
                    values[i] = new PrintingCallback(p.Name);
                else if (i < args.Count)
                    values[i] = Convert(args[i], p.ParameterType);
                else
                    values[i] = p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
            }
            object result = method.Invoke(target, values);
            if (result is Task task)
            {
                task.GetAwaiter().GetResult();
                var resultProperty = task.GetType().GetProperty("Result");
                result = resultProperty != null && task.GetType().IsGenericType ? resultProperty.GetValue(task) : null;
                if (!task.GetType().IsGenericType)
                    return;
            }
            if (method.ReturnType != typeof(void))
                Print("= " + JsonConvert.SerializeObject(result));
        }

        /// <summary>Converts as CefSharp's binder does: objects become dictionaries, arrays lists.</summary>
        private static object Convert(JToken token, Type type)
        {
            if (type == typeof(object))
                return Plain(token);
            return token.ToObject(type);
        }

        private static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array:
                    return token.Select(Plain).ToList();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        private static void Download(string url)
        {
            var browser = Browsers().First(b => b.DownloadHandler != null);
            var item = new DownloadItem { Url = url, SuggestedFileName = System.IO.Path.GetFileName(new Uri(url).LocalPath) };
            browser.DownloadHandler.OnBeforeDownload(browser, browser, item, new DownloadCallback(browser, item));
        }

        private class DownloadCallback : IBeforeDownloadCallback
        {
            private readonly ChromiumWebBrowser browser;
            private readonly DownloadItem item;

            public DownloadCallback(ChromiumWebBrowser browser, DownloadItem item)
            {
                this.browser = browser;
                this.item = item;
            }

            /// <summary>
            /// In this stub showDialog is ignored. The file is written synchronously on the calling
            /// thread, from the scheme handler when ChromiumWebBrowser.Resolve gives a
            /// ResourceHandler and over WebClient otherwise, and then a single OnDownloadUpdated
            /// reports it complete. In CefSharp, Continue hands the download to Chromium, which
            /// runs it asynchronously and can show a save dialog when showDialog is true.
            /// </summary>
            public void Continue(string downloadPath, bool showDialog)
            {
                item.FullPath = downloadPath;
                var handler = ChromiumWebBrowser.Resolve(item.Url);
                if (handler is ResourceHandler resource)
                {
                    var callback = new SyncCallback();
                    resource.ProcessRequestAsync(new UrlRequest(item.Url), callback);
                    using (var file = System.IO.File.Create(downloadPath))
                        if (callback.Continued) resource.Stream.CopyTo(file);
                }
                else
                {
                    using (var client = new System.Net.WebClient())
                        client.DownloadFile(item.Url, downloadPath);
                }
                item.IsComplete = true;
                browser.DownloadHandler.OnDownloadUpdated(browser, browser, item);
            }

            public void Dispose() { }
        }

        private class UrlRequest : IRequest
        {
            public UrlRequest(string url) { Url = url; }
            public string Url { get; }
        }

        private class SyncCallback : ICallback
        {
            public bool Continued;
            public void Continue() { Continued = true; }
            public void Cancel() { }
            public void Dispose() { }
        }

        private class PrintingCallback : IJavascriptCallback
        {
            private readonly string name;

            public PrintingCallback(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// No script runs in this stub: the arguments are printed and a successful response is
            /// returned at once, whereas CefSharp's ExecuteAsync calls the page's JavaScript
            /// function and returns its result.
            /// </summary>
            public Task<JavascriptResponse> ExecuteAsync(params object[] parms)
            {
                Print(name + ": " + JsonConvert.SerializeObject(parms));
                return Task.FromResult(new JavascriptResponse { Success = true });
            }

            public void Dispose() { }
        }
    }
}
