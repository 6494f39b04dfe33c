/*
 * Queues advertisement and poster media for background download into cache folders, writes HTML
 * pages for cached ads, keeps per-ad status marker files, and offers blocking upload and download
 * helpers. Both DownLoads overloads take the file name from the last URL segment and skip files
 * already on disk. Under the mute lock they add each new URL to downloadUrls, so one URL is queued
 * once per instance. Each newly queued URL starts a Task that gives FileDownLoader a ".temp" path,
 * a ".record" path and the IsCancel callback. DownLoadDispose sets isCancel, and running downloads
 * read it through IsCancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using POS.Core.Model;
using lanrilin.EventHandlers;
using lanrilin.Controls;
using System.Threading.Tasks;

namespace lanrilin.Files
{
    public class FileManager
    {
        /// <summary>
        /// Set only by DownLoadDispose and never reset here, so after that call IsCancel also
        /// reports true to any download started later.
        /// </summary>
        private bool isCancel;
        /// <summary>
        /// URLs already handed to a download task by either overload. Entries are only added in
        /// this class, so a URL queued once is not queued again by this instance.
        /// </summary>
        private List<String> downloadUrls;

        private static FileManager _instance = null;
        /// <summary>
        /// Created on the first read. The constructor is public, so other instances with their own
        /// queue and cancel flag can also exist.
        /// </summary>
        public static FileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FileManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Guards every check-and-add on downloadUrls made from the DownLoads overloads.
        /// </summary>
        private object mute = new object();

        public FileManager()
        {
            downloadUrls = new List<string>();
        }


        /// <summary>
        /// Cancels by flag only: downloads see it when FileDownLoader calls the IsCancel delegate
        /// it was given.
        /// </summary>
        public void DownLoadDispose()
        {
            isCancel = true;
        }

        private bool IsCancel()
        {
            return isCancel;
        }


        /// <summary>
        /// Queues only items whose MaterialType is "VDO" or "IMG" and whose finished file is not
        /// yet in CacheDir. A null list is logged and ignored.
        /// </summary>
        public void DownLoads(List<ADItem> adItems)
        {
            if (adItems == null)
            {
                Log.WriterNormalLog("广告为空");
                return;
            }
            
            Log.WriterNormalLog("添加广告到下载队列:" + adItems.Count);
            foreach (ADItem item in adItems)
            {
                if (!IsFileExist(item) && (item.MaterialType.Equals("VDO") || item.MaterialType.Equals("IMG")))
                {
                    lock (mute)
                    {
                        if (!downloadUrls.Contains(item.Url))
                        {
                            downloadUrls.Add(item.Url);
                            Log.WriterNormalLog("当前正在下载的广告数:" + downloadUrls.Count);
                            Log.WriterNormalLog(string.Format("加入下载{0}", item.Url));
                            string file = item.Url.Remove(0, item.Url.LastIndexOf("/") + 1);
                            string fileTemp = string.Format("{0}.temp", file);
                            string fileRecord = string.Format("{0}.record", file);
                            string recordPath = Path.Combine(Configs.CacheDir, fileRecord);
                            string filePathTemp = Path.Combine(Configs.CacheDir, fileTemp);
                            // The task is started and not awaited, so DownLoads returns while
                            // downloads run. Each loop pass gets its own item variable for the
                            // lambda to capture.
                            Task task = new Task(() =>
                            {
                                // Writes into the ".temp" path with a ".record" file beside it.
                                // DownloadProgress and DownloadCompletely are empty, so progress
                                // and completion have no effect in this class.
                                FileDownLoader.Instance.DowLoadFile(
                                    item.Url,
                                    filePathTemp,
                                    DownloadProgress, IsCancel, recordPath, DownloadCompletely, 0);
                            });
                            task.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Poster variant: files go to FileDir instead of CacheDir. The folder is created first,
        /// and only the finished file name is checked for existence.
        /// </summary>
        public void DownLoads(List<Poster> adItems)
        {
            if (adItems == null)
            {
                Log.WriterNormalLog("首页广告为空");
                return;
            }
            if (!Directory.Exists(Configs.FileDir))
            {
                Directory.CreateDirectory(Configs.FileDir);
            }            
            Log.WriterNormalLog("添加首页广告到下载队列:" + adItems.Count);
            foreach (Poster item in adItems)
            {
                // A poster with a blank remoteImg is skipped; later posters in the list are still
                // queued.
                if (string.IsNullOrWhiteSpace(item.remoteImg))
                {
                    continue;
                }
                // Same last-segment rule as the ADItem overload, applied to remoteImg.
                string file = item.remoteImg.Remove(0, item.remoteImg.LastIndexOf("/") + 1);
                string filePath = Path.Combine(Configs.FileDir, file);
                if (!File.Exists(filePath))
                {
                    lock (mute)
                    {
                        if (!downloadUrls.Contains(item.remoteImg))
                        {
                            downloadUrls.Add(item.remoteImg);
                            Log.WriterNormalLog("当前正在下载的广告数:" + downloadUrls.Count);
                            Log.WriterNormalLog(string.Format("加入下载{0}", item.remoteImg));
                            string fileTemp = string.Format("{0}.temp", file);
                            string fileRecord = string.Format("{0}.record", file);
                            string recordPath = Path.Combine(Configs.FileDir, fileRecord);
                            string filePathTemp = Path.Combine(Configs.FileDir, fileTemp);
                            Task task = new Task(() =>
                            {
                                FileDownLoader.Instance.DowLoadFile(
                                    item.remoteImg,
                                    filePathTemp,
                                    DownloadProgress, IsCancel, recordPath, DownloadCompletely, 0);
                                // Runs after DowLoadFile returns and logs item.img, not the
                                // remoteImg that was downloaded.
                                Log.WriterNormalLog(string.Format("下载{0}", item.img));
                            });
                            task.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes an HTML page for each "VDO" or "IMG" item into CacheDir, named after the media
        /// file. A null list does nothing.
        /// </summary>
        internal void CreateHtmlFile(List<ADItem> adItems)
        {
            if (adItems == null)
            {
                return;
            }
            
            Log.WriterNormalLog("添加HTML:" + adItems.Count);
            foreach (ADItem item in adItems)
            {
                if (item.MaterialType.Equals("VDO") || item.MaterialType.Equals("IMG"))
                {
                    string file = item.Url.Remove(0, item.Url.LastIndexOf("/") + 1);
                    // "b.mp4" becomes "b.html". A file name with no '.' makes LastIndexOf return
                    // -1, and Remove then throws ArgumentOutOfRangeException.
                    string filePath = Path.Combine(Configs.CacheDir, file.Remove(file.LastIndexOf(".")) + ".html");

                    // The template's "{picture_path}" and "{comments}" markers are replaced by the
                    // file name and the comments. For example, "src='{picture_path}'" with file
                    // "b.mp4" gives "src='b.mp4'". Other braces in the template stay as they are.
                    string html = item.html.Replace("{picture_path}", file).Replace("{comments}", item.Comments);
                    // Deleting first makes the append write a fresh page instead of adding to an
                    // old one. File.Delete does not throw when the file is absent.
                    File.Delete(filePath);
                    File.AppendAllText(filePath, ChromiumRegisterResourceHandler.GetAdvertPageHtml(html), Encoding.UTF8);
                }
            }
        }

        private void DownloadCompletely(EDownLoadState state)
        {
        }


        private void DownloadProgress(double value)
        {
        }


        /// <summary>
        /// Blank URL gives false. Only the finished name is checked, so a ".temp" file from an
        /// unfinished download does not count as present.
        /// </summary>
        public bool IsFileExist(ADItem item)
        {
            if (string.IsNullOrWhiteSpace(item.Url))
            {
                return false;
            }
            string file = item.Url.Remove(0, item.Url.LastIndexOf("/") + 1);
            return File.Exists(Path.Combine(Configs.CacheDir, file));
        }
        /// <summary>
        /// Uses the same ".html" naming as CreateHtmlFile, and the same throw for a name without
        /// '.'.
        /// </summary>
        public bool IsHtmlFileExist(ADItem item)
        {
            if (string.IsNullOrWhiteSpace(item.Url))
            {
                return false;
            }
            string file = item.Url.Remove(0, item.Url.LastIndexOf("/") + 1);
            file = file.Remove(file.LastIndexOf(".")) + ".html";
            return File.Exists(Path.Combine(Configs.CacheDir, file));
        }

        /// <summary>
        /// The marker is a file in DownLoadStatus under the application base folder, named by the
        /// item's ID. A null item gives false.
        /// </summary>
        public bool IsExistDownReportFile(ADItem item)
        {
            if (item == null)
            {
                return false;
            }
            string fileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DownLoadStatus");
            string filePath = Path.Combine(fileDir, string.Format("{0}", item.ID.ToString()));
            return File.Exists(filePath);
        }

        /// <summary>
        /// Any exception, including the one from a null item, is caught, and only its message is
        /// logged.
        /// </summary>
        public void DeleteDownReportFile(ADItem item)
        {
            try
            {
                string fileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DownLoadStatus");
                string filePath = Path.Combine(fileDir, string.Format("{0}", item.ID.ToString()));
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }

        }



        /// <summary>
        /// Makes an empty marker file named by ID, creating DownLoadStatus first if needed. An
        /// existing marker is left as it is.
        /// </summary>
        private void MarkFile(ADItem item)
        {
            string fileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DownLoadStatus");
            if (item != null && !Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }
            string filePath = Path.Combine(fileDir, string.Format("{0}", item.ID.ToString()));
            if (!File.Exists(filePath))
            {
                File.Create(filePath);
            }
        }


        /// <summary>
        /// Sends the file with WebClient.UploadFile as a POST using the default credentials, and
        /// decodes the reply with Encoding.Default. Failures are not thrown: the method returns
        /// "Error:" plus the message, so callers must test for that prefix.
        /// </summary>
        public static String UploadPost(string url, string file)
        {
            string ret = String.Empty;
            try
            {
                WebClient wc = new WebClient();

                wc.Credentials = System.Net.CredentialCache.DefaultCredentials;

                byte[] bypost = wc.UploadFile(url, "POST", file);

                ret = Encoding.Default.GetString(bypost, 0, bypost.Length);
                Log.WriterNormalLog("上传result:" + ret);
            }
            catch (Exception ex)
            {
                ret = "Error:" + ex.Message;              
                lanrilin.Controls.Log.WriterNormalLog("发送请求出现异常：" + ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so either the reply or the error text is logged.
                Log.WriterNormalLog("上传MediaId:" + ret);
            }

            return ret;
        }


        #region 方法 文件下载

        /// <summary>
        /// 根据URL下载文件，并存储到指定路径。
        /// </summary>
        /// <param name="Url">文件的URL地址及文件名，如http://localhost/Test.Rar。</param>
        /// <param name="FileName">要将文件保存到的路径</param>
        public static void DownloadFile(string Url, string FileName)
        {
            bool Value = false;
            WebResponse response = null;
            Stream Reader = null;
            try
            {
                // Blocks until the response arrives. Errors are only logged, and the caller gets
                // no result.
                HttpWebRequest Request = (HttpWebRequest)HttpWebRequest.Create(Url);
                response = Request.GetResponse();
                Reader = response.GetResponseStream();

                // Saves only non-text responses. A "text/" reply, such as an HTML error page,
                // writes no file.
                if (!response.ContentType.ToLower().StartsWith("text/"))
                {
                    Value = SaveBinaryFile(response, FileName);
                    Log.WriterNormalLog(Url + "=>" + FileName);
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
            finally
            {
                // The null check covers the case where creating the request or getting the
                // response failed before response was set.
                response?.Close();
            }
        }

        /// <summary>
        /// 保存二进制文件
        /// </summary>
        private static bool SaveBinaryFile(WebResponse response, string FileName)
        {
            // Returns true unless an exception is caught during the copy.
            bool Value = true;
            byte[] buffer = new byte[1024];

            try
            {
                // Removes any old file so File.Create starts from an empty file.
                if (File.Exists(FileName))
                    File.Delete(FileName);
                Stream outStream = System.IO.File.Create(FileName);
                Stream inStream = response.GetResponseStream();

                int l;
                // Copies in blocks of up to 1024 bytes until Read returns 0 at the end of the
                // stream. A short read such as 300 bytes writes just those 300 bytes.
                do
                {
                    l = inStream.Read(buffer, 0, buffer.Length);
                    if (l > 0)
                        outStream.Write(buffer, 0, l);
                }
                while (l > 0);

                outStream.Close();
                inStream.Close();
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
                Value = false;
            }
            return Value;
        }

        #endregion
    }
}
