/*
 * Holds the client's paths, identity values and server addresses. The static fields are fixed at
 * type initialization, and is_product chooses between the production and development host
 * prefixes. The instance URL properties start from those defaults, and SetUpdateConfig can replace
 * the entire App.Config with one deserialized from the decrypted parms of the update XML.
 * GetUpdateUrl picks which update XML to use, and that lookup can in turn load this configuration.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using lanrilin.Controls;

namespace lanrilin
{
    public class Configs
    {
        /// <summary>
        /// Static initializers run in textual order, so this is set before updateDir and the
        /// instance URL fields read it. Changing it later does not affect updateDir, because that
        /// value has already been computed.
        /// </summary>
        public static bool is_product = true;
        public static readonly string FileDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "advert");
        public static readonly string CacheDir = System.IO.Path.Combine(FileDir, "cache");
        public static readonly string LocalDir = "local";
        public static readonly string LogoDir = System.IO.Path.Combine(LocalDir, "logo");

        public static readonly string Scheme = "https";
        public static readonly string DomainName = "www.lanrilin.example";

        public static readonly string LocalPosterDir = $"{Scheme}://{DomainName}/advert/";
        /// <summary>
        /// Both values are computed once, when the type is first used.
        /// </summary>
        public static readonly string Mac = NetworkConnection.GetMac();
        public static readonly string Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

        private static string updateDir = $"https://{(is_product ? "www." : "dev.")}rentalor.example/POS/";

        /// <summary>
        /// Returns an empty string when UserHelper gives no update path. Otherwise it tries the
        /// path-specific ver.xml first, then a root fallback, and returns an empty string if
        /// neither exists.
        /// </summary>
        public static string GetUpdateUrl()
        {
            Log.WriterNormalLog("版本更新URL取得：");

            string url = UserHelper.GetUpdateInfo();

            string fileUrl = "";

            if (!string.IsNullOrEmpty(url))
            {
                fileUrl = $"{updateDir}{url}/ver.xml";
                // 判断URL是否存在
                if (Utils.HttpFileExist(fileUrl))
                {
                    // This may replace fileUrl with UPDATEURL from the decrypted configuration,
                    // which is an empty string if that JSON does not set it.
                    SetUpdateConfig(ref fileUrl);
                }
                else
                {
                    fileUrl = $"{updateDir}{(new Version(Version) < new Version("2.0.0.0") ? "ver.xml" : "ver2.xml")}";
                    if (!Utils.HttpFileExist(fileUrl))
                    {
                        fileUrl = "";
                    }
                }
            }

            return fileUrl;
        }

        /// <summary>
        /// If download, parsing, decryption or deserialization throws, the error is logged and both
        /// fileUrl and App.Config keep their previous values.
        /// </summary>
        internal static void SetUpdateConfig(ref string fileUrl)
        {
            try
            {
                Uri urlXml = new Uri(fileUrl);
                WebClient MyWebClient = new WebClient();
                MyWebClient.Proxy.Credentials = CredentialCache.DefaultCredentials;//获取或设置用于对向 Internet 资源的请求进行身份验证的网络凭据。
                MemoryStream sm = new MemoryStream(MyWebClient.DownloadData(urlXml));
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Config));
                XmlTextReader xmlReader = new XmlTextReader(sm);
                // A null resolver stops the XML reader from fetching external entities or DTDs
                // while parsing the downloaded file.
                xmlReader.XmlResolver = null;
                Config inst = (Config)xmlSerializer.Deserialize(xmlReader);
                if (!string.IsNullOrEmpty(inst.parms))
                {
                    // Replaces the whole shared configuration. Json.NET builds the object through
                    // its constructor, so properties missing from the JSON keep the default
                    // addresses shown below.
                    App.Config = JsonConvert.DeserializeObject<Configs>(Utils.Decrypt(inst.parms));
                    fileUrl = App.Config.UPDATEURL;
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        private string uPDATEURL = "";

        public string UPDATEURL
        {
            get { return uPDATEURL; }
            set { uPDATEURL = value; }
        }

        private string aUTO_UPDATE_URL = $"https://{(is_product ? "pos." : "dev.")}rentalor.example/POSAPI/upload/getUpdFlgByUid";

        public string AUTO_UPDATE_URL
        {
            get { return aUTO_UPDATE_URL; }
            set { aUTO_UPDATE_URL = value; }
        }

        private string httpUrl = $"https://{(is_product ? "www." : "dev.")}rentalor.example";

        public string HttpUrl
        {
            get { return httpUrl; }
            set { httpUrl = value; }
        }

        private string aPIURL = $"https://{(is_product ? "www." : "dev.")}rentalor.example";

        public string APIURL
        {
            get { return aPIURL; }
            set { aPIURL = value; }
        }

        private string pOSURL = $"https://{(is_product ? "pos." : "dev.")}rentalor.example/POSAPI";

        public string POSURL
        {
            get { return pOSURL; }
            set { pOSURL = value; }
        }

        private string vIPURL = $"https://{(is_product ? "vip." : "dev.")}rentalor.example/VIPAPI";

        public string VIPURL
        {
            get { return vIPURL; }
            set { vIPURL = value; }
        }

        private string pUSHURL = $"https://{(is_product ? "push." : "dev.")}rentalor.example/push";

        public string PUSHURL
        {
            get { return pUSHURL; }
            set { pUSHURL = value; }
        }

        private string BillUrl = $"https://{(is_product ? "bill." : "dev.")}rentalor.example/bill";


        public string BILLURL
        {
            get { return BillUrl; }
            set { BillUrl = value; }
        }

        private string oNLINEURL = $"https://{(is_product ? "bmp." : "dev.")}rentalor.example";

        public string ONLINEURL
        {
            get { return oNLINEURL; }
            set { oNLINEURL = value; }
        }

        private string wEBSOCKETURL = $"https://{(is_product ? "mp." : "dev.")}rentalor.example/";

        public string WEBSOCKETURL
        {
            get { return wEBSOCKETURL; }
            set { wEBSOCKETURL = value; }
        }

        private string pAYURL = $"https://{(is_product ? "pay." : "dev.")}rentalor.example/spring-boot-pay";

        public string PAYURL
        {
            get { return pAYURL; }
            set { pAYURL = value; }
        }

        private string topicUrl = (is_product ? "mqtt.rentalor.example" : "dev.rentalor.example");

        public string TopicUrl
        {
            get { return topicUrl; }
            set { topicUrl = value; }
        }

        /// <summary>
        /// Has no setter, so deserialized configuration cannot change it, and it follows is_product
        /// on every read.
        /// </summary>
        public string ACTIONLOGURL
        {
            get
            {
                return "https://" + (is_product ? "jaldelix." : "dev.") + "rentalor.example";
            }
        }
    }
}
