using System;
using System.Drawing.Printing;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace lanrilin.Controls
{
    public class Utils
    {
        /// <summary>
        /// 已安装的打印机一览（JSON）
        /// </summary>
        public static string getPrinters()
        {
            return JsonConvert.SerializeObject(PrinterSettings.InstalledPrinters.Cast<string>().ToList());
        }

        /// <summary>
        /// POST JSON，带登录者的token，返回响应文本
        /// </summary>
        public static string SendPost(string url, string json)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.Headers[HttpRequestHeader.Authorization] = UserHelper.userinfo?.Accesstoken ?? "";
                return client.UploadString(url, "POST", json);
            }
        }

        /// <summary>
        /// 判断URL文件是否存在
        /// </summary>
        public static bool HttpFileExist(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                Log.WriterNormalLog(url + ":" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 解密更新配置
        /// </summary>
        public static string Decrypt(string str)
        {
            return AESHelper.Decrypt(str);
        }
    }
}
