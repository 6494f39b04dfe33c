using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using brivenor.Model;
using lanrilin.Files;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using POS.Core.Model;

namespace lanrilin.Controls
{
    public class UserHelper
    {
        public static SettingInfo settings;
        internal static UserInfo userinfo = new UserInfo();
        public static List<Clerk> clerks = new List<Clerk>();
        public static StoreInfo storeinfo;
        public static Goods goods;
        /// <summary>
        /// 副屏广告
        /// </summary>
        public static List<ADItem> adItems = new List<ADItem>();

        /// <summary>
        /// 初期数据：settings, clerks, storeinfo, 直接收款商品（sqllist的顺序）
        /// </summary>
        public static void InitData(DataSet ds)
        {
            settings = new SettingInfo(ds.Tables[0]);
            clerks = Rows<Clerk>(ds.Tables[1]);
            storeinfo = Rows<StoreInfo>(ds.Tables[2]).FirstOrDefault();
            goods = Rows<Goods>(ds.Tables[3]).FirstOrDefault();
            userinfo = settings.getUserinfo();
        }

        private static List<T> Rows<T>(DataTable table)
        {
            return JsonConvert.DeserializeObject<List<T>>(JsonConvert.SerializeObject(table));
        }

        /// <summary>
        /// 登录：保存页面传来的登录者信息
        /// </summary>
        public static void InitLogin(string data)
        {
            userinfo = JsonConvert.DeserializeObject<UserInfo>(data);
            SQLiteHelper.SetSettingByKey("useruid", userinfo.Sysuid);
            SQLiteHelper.SetSettingByKey("usersid", userinfo.Syssid);
            SQLiteHelper.SetSettingByKey("usertoken", userinfo.Accesstoken);
            SQLiteHelper.SetSettingByKey("username", userinfo.name);
            SQLiteHelper.SetSettingByKey("employeenumber", userinfo.employeenumber);
            SQLiteHelper.GetInitData();
        }

        /// <summary>
        /// 页面初始数据
        /// </summary>
        public static string SendToWebBrowser()
        {
            return JsonConvert.SerializeObject(new
            {
                useCardReader = App.useCardReader,
                setting = settings?.setting,
                userinfo,
                clerks,
                storeinfo,
                goods
            });
        }

        /// <summary>
        /// 重新取得初始数据并发送给页面
        /// </summary>
        public static void ReSendToWebBrowser()
        {
            SQLiteHelper.GetInitData();
            App.browserShowObj.RunJS("$initData = " + SendToWebBrowser() + ";");
        }

        /// <summary>
        /// 页面修改设置后重新读取设置
        /// </summary>
        public static string UpdateSetinng()
        {
            settings = new SettingInfo(SQLiteHelper.ExecuteDataTable(SQLiteHelper.sql_setting));
            userinfo = settings.getUserinfo();
            return JsonConvert.SerializeObject(settings.setting);
        }

        /// <summary>
        /// 登录画面之前：打开（或新建）用户数据库并读取初始数据
        /// </summary>
        public static void BeforeLogin()
        {
            SQLiteHelper.OpenDatabase();
        }

        /// <summary>
        /// 读卡器类型 0:不使用 1:读头 2:读卡器
        /// </summary>
        public static void ReadCard_init(string useCardReader)
        {
            if (string.IsNullOrEmpty(useCardReader))
            {
                useCardReader = settings?.setting?.useCardReader;
            }
            int.TryParse(useCardReader, out App.useCardReader);
        }

        /// <summary>
        /// 向服务端取得该用户的版本更新目录，没有时返回空
        /// </summary>
        public static string GetUpdateInfo()
        {
            try
            {
                return JObject.Parse(Utils.SendPost(App.Config.AUTO_UPDATE_URL, "{}")).Value<string>("data") ?? "";
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 重新读取广告，下载素材并生成广告页面
        /// </summary>
        public static void reloadAdvertData()
        {
            var ads = Rows<ADItem>(SQLiteHelper.ExecuteDataTable(SQLiteHelper.sql_advert));
            Directory.CreateDirectory(Configs.CacheDir);
            FileManager.Instance.DownLoads(ads);
            FileManager.Instance.CreateHtmlFile(ads);
            adItems = ads;
        }

        /// <summary>
        /// 当前有效的首页海报（本地地址），并下载其图片
        /// </summary>
        public static List<Poster> getPoster()
        {
            var posters = Rows<Poster>(SQLiteHelper.ExecuteDataTable(SQLiteHelper.sql_poster));
            foreach (Poster poster in posters)
            {
                poster.img = Configs.LocalPosterDir + poster.remoteImg?.Remove(0, poster.remoteImg.LastIndexOf("/") + 1);
            }
            FileManager.Instance.DownLoads(posters);
            return posters;
        }
    }
}
