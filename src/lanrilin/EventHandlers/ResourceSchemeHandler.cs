/*
 * Serves requests on the application's custom scheme and picks a source by the second segment of
 * the URL path. local/ maps to files under the application folder, and the built-in logo and QR
 * code images are written there on first use. productImg/ maps to a local file cache filled by
 * downloading the address given in the query. advert/ maps to existing files, and anything else is
 * looked up among the assembly's embedded resources. Any file path that resolves outside the
 * application folder is cancelled. Content is loaded into memory, given a MIME type from its
 * extension and handed to CefSharp through the callback before the method returns.
 */
using CefSharp;
using POS.Core.Properties;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using lanrilin.Files;

namespace lanrilin.EventHandlers
{
    public class ResourceSchemeHandler : CefSharp.ResourceHandler
    {
        public CefReturnValue ProcessRequestAsync(System.Uri url, CefSharp.ICallback callback)
        {
            // A path of /local/img/logo.png becomes the base folder plus local\img\logo.png.
            string filepath = System.AppDomain.CurrentDomain.BaseDirectory + url.LocalPath.Replace("/", "\\");
            if (!IsUnderBaseDirectory(filepath))
            {
                // Cancelling inside using disposes the callback. Continue is still returned
                // because the outcome is reported through the callback.
                using (callback)
                {
                    callback.Cancel();
                }
                return CefReturnValue.Continue;
            }
            if (!Directory.Exists(Path.GetDirectoryName(filepath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            }
            // Any path containing logo.png, such as mylogo.png, gets the embedded logo written to
            // it when no file exists yet; an existing file is served as it is.
            if(url.LocalPath.Contains("logo.png") && !File.Exists(filepath))
            {
                using (var file = File.Create(filepath)) POS.Core.Properties.Resources.logo.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            if (url.LocalPath.Contains("qrcode.png") && !File.Exists(filepath))
            {
                using (var file = File.Create(filepath)) POS.Core.Properties.Resources.qrcode.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }

            ProcessRequest(callback, filepath);
            return CefReturnValue.Continue;
        }

        public CefReturnValue ProcessRequestAsync_product(System.Uri url, CefSharp.ICallback callback)
        {
            // TrimStart drops the leading slash, so /productImg/a.jpg becomes the base folder plus
            // productImg\a.jpg.
            string filepath = System.AppDomain.CurrentDomain.BaseDirectory + url.LocalPath.TrimStart('/').Replace("/", "\\") ;
            if (!IsUnderBaseDirectory(filepath))
            {
                using (callback)
                {
                    callback.Cancel();
                }
                return CefReturnValue.Continue;
            }
            if (!Directory.Exists(Path.GetDirectoryName(filepath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            }

            if (!File.Exists(filepath))
            {
                // A query of ?url=X gives X as the download source. If no file exists after the
                // download, ProcessRequest cancels the request.
                var receiveUrl = url.Query.Replace("?url=", "");

                FileDownLoader.Instance.SimpleDownLoadFile(receiveUrl, filepath);
            }

            ProcessRequest(callback, filepath);
            return CefReturnValue.Continue;
        }
        /// <summary>
        /// Copies the whole file into a MemoryStream and then closes the file, so the handle is
        /// released before CefSharp reads the response.
        /// </summary>
        public Stream FileToStream(string fileName)
        {
            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, bytes.Length);

            fileStream.Close();
            Stream stream = new MemoryStream(bytes);
            return stream;
        }

        public override CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            var uri = new Uri(request.Url);

            // For the path /local/img/logo.png, Segments holds /, local/, img/ and logo.png, so
            // element 1 is local/. A path with a single segment gives null and falls through to
            // the embedded resources.
            if ("local/".Equals(uri.Segments.ElementAtOrDefault(1)))
            {
                return ProcessRequestAsync(uri, callback);
            }
            else if ("advert/".Equals(uri.Segments.ElementAtOrDefault(1)))
            {
                return ProcessRequestAsync_advert(uri, callback);
            }
            else if ("productImg/".Equals(uri.Segments.ElementAtOrDefault(1)))
            {
                return ProcessRequestAsync_product(uri, callback);
            }

            var file = uri.Authority + uri.AbsolutePath;
            var ass = Assembly.GetExecutingAssembly();
            // Embedded resource names use dots, so host app with path /js/main.js gives the
            // assembly name followed by .Resources.app.js.main.js.
            var resourcePath = ass.GetName().Name + ".Resources." + file.Replace("/", ".");

            // The work runs on a pool thread, but Wait blocks until the callback has been
            // continued or cancelled, so the response is set before this method returns.
            Task.Run(() =>
            {
                using (callback)
                {
                    if (ass.GetManifestResourceInfo(resourcePath) != null)
                    {
                        SetFileStream(file, ass.GetManifestResourceStream(resourcePath));

                        callback.Continue();
                    }
                    else
                    {
                        callback.Cancel();
                    }
                }
            }).Wait();

            return CefReturnValue.Continue;
        }

        private  void SetFileStream(string file, Stream stream)
        {
            var mimeType = "application/octet-stream";
            // Matching is case-sensitive, so .PNG falls back to application/octet-stream;
            // .appcache also keeps that default.
            switch (Path.GetExtension(file))
            {
                case ".html":
                    mimeType = "text/html";
                    break;

                case ".js":
                    mimeType = "text/javascript";
                    break;

                case ".css":
                    mimeType = "text/css";
                    break;

                case ".png":
                    mimeType = "image/png";
                    break;

                case ".xls":
                    mimeType = "application/vnd.ms-excel";
                    break;

                case ".xlsx":
                    mimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    break;

                case ".svg":
                    mimeType = "image/svg+xml";
                    break;

                case ".appcache":
                    break;
                case ".manifest":
                    mimeType = "text/cache-manifest";
                    break;
            }

            // Rewinding first makes CefSharp read the stream from its start, and ResponseLength is
            // the full stream length.
            stream.Position = 0;
            ResponseLength = stream.Length;
            MimeType = mimeType;
            StatusCode = (int)System.Net.HttpStatusCode.OK;
            Stream = stream;
        }

        private CefReturnValue ProcessRequestAsync_advert(System.Uri url, CefSharp.ICallback callback)
        {
            string filepath = System.AppDomain.CurrentDomain.BaseDirectory + url.LocalPath.Replace("/", "\\");
            if (!IsUnderBaseDirectory(filepath))
            {
                using (callback)
                {
                    callback.Cancel();
                }
                return CefReturnValue.Continue;
            }
            ProcessRequest(callback, filepath);
            return CefReturnValue.Continue;
        }

        /// <summary>
        /// GetFullPath resolves .. parts, so with a base of C:\app\ the path
        /// C:\app\local\..\..\x.txt becomes C:\x.txt and fails the check. The separator added to
        /// the base stops C:\app2\ from matching C:\app. Paths that GetFullPath rejects count as
        /// outside.
        /// </summary>
        private static bool IsUnderBaseDirectory(string filepath)
        {
            try
            {
                string baseDir = Path.GetFullPath(System.AppDomain.CurrentDomain.BaseDirectory);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDir += Path.DirectorySeparatorChar;
                }
                string fullPath = Path.GetFullPath(filepath);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Serves a file from disk: an existing file is read in and the callback continued, and a
        /// missing one is cancelled. Wait keeps the caller blocked until one of these has happened.
        /// </summary>
        private void ProcessRequest(ICallback callback, string filepath)
        {
            Task.Run(() =>
            {
                using (callback)
                {
                    if (File.Exists(filepath))
                    {
                        Stream stream = FileToStream(filepath);
                        SetFileStream(filepath, stream);

                        callback.Continue();
                    }
                    else
                    {
                        callback.Cancel();
                    }
                }
            }).Wait();
        }
    }
}
