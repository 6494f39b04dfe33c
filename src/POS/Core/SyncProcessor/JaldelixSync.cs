/*
 * Pulls changed records from the server into staging tables of an attached SQLite database, page
 * by page for each requested processor, then merges them into the local tables and records the
 * sync time. Each requested name must be a key in the dictionary passed to the constructor; that
 * processor's ClearSql, Stage and MergeSql supply the SQL. Progress reaches the page as JSON text
 * through RestHelper. DataOrganization merges rows left in staging by an interrupted run.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using CefSharp;
using lanrilin;
using lanrilin.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using POS.Core.SyncProcessor.Model;
using POS.Core.SyncProcessor.Processer;

namespace POS.Core.SyncProcessor
{
    /// <summary>
    /// 同步引擎：附加库（attachName）的tmp_表暂存下载的数据，全部下载后由处理器合并到本地表
    /// </summary>
    public class JaldelixSync
    {
        private readonly string attachDBFullName;
        private readonly string attachName;
        private readonly Dictionary<string, BaseSyncProcesser> processer;

        public JaldelixSync(string attachDBFullName, string attachName, Dictionary<string, BaseSyncProcesser> processer)
        {
            this.attachDBFullName = attachDBFullName;
            this.attachName = attachName;
            this.processer = processer;
        }

        /// <summary>
        /// 每个处理器：清空暂存表，分页下载上次同步时间到现在的数据并暂存，全部下载后合并；
        /// 都成功后保存同步时间。出错时抛出，本地表不变（暂存的数据留给DataOrganization）
        /// </summary>
        public void SyncDown(List<ProcessExecuteParameter> param, IJavascriptCallback successCallBack, IJavascriptCallback errorCallBack)
        {
            Attach();
            // One end time serves all processors: it bounds every request and becomes the next
            // run's start, so records changed during the run fall into the next window.
            var end = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (var p in param)
            {
                // An unknown name throws KeyNotFoundException. Staging is emptied first so that
                // only this run's pages are merged.
                SQLiteHelper.ExecuteNonQueryBatch(processer[p.name].ClearSql(attachName));
                var down = new SyncDownloadParameter
                {
                    CurrentPage = 1,
                    PageSize = p.pageSize,
                    SysUid = UserHelper.userinfo.Sysuid,
                    SysSid = UserHelper.userinfo.Syssid,
                    StartSyncAt = UserHelper.settings.setting.synclastime,
                    EndSyncAt = end
                };
                int total;
                do
                {
                    var res = JObject.Parse(Utils.SendPost($"{App.Config.POSURL}/sync/down/{p.name}", JsonConvert.SerializeObject(down)));
                    // A non-zero code aborts the whole run; processors merged earlier keep their
                    // changes, but sync.lastime is not advanced, so the next run downloads again
                    // from the old start.
                    if (res.Value<int>("code") != 0)
                    {
                        throw new Exception(res.Value<string>("message"));
                    }
                    total = res["data"].Value<int>("total");
                    processer[p.name].Stage(attachName, (JArray)res["data"]["list"]);
                    RestHelper.ExecuteAsyncEX(successCallBack, new { p.name, action = "download", currentPage = down.CurrentPage, total });
                } while (down.CurrentPage++ * down.PageSize < total);
                SQLiteHelper.ExecuteNonQueryBatch(processer[p.name].MergeSql(attachName));
                RestHelper.ExecuteAsyncEX(successCallBack, new { p.name, action = "complete" });
            }
            // Saved and also mirrored in memory, so a later SyncDown in the same session starts
            // from this time.
            SQLiteHelper.SetSettingByKey("sync.lastime", end);
            UserHelper.settings.setting.synclastime = end;
        }

        /// <summary>
        /// 合并上次同步中断时暂存的数据
        /// </summary>
        public void DataOrganization(string name, IJavascriptCallback successCallBack, IJavascriptCallback errorCallBack)
        {
            Attach();
            SQLiteHelper.ExecuteNonQueryBatch(processer[name].MergeSql(attachName));
        }

        /// <summary>
        /// 附加库附加到共用连接（连接会被重新打开，如新建附加库时，所以每次确认）
        /// </summary>
        private void Attach()
        {
            // The attachment belongs to the connection, so it is checked on every call; the file
            // path goes in as a parameter, but the schema name is an identifier and has to be
            // interpolated.
            if ((long)SQLiteHelper.ExecuteScalar("select count(*) from pragma_database_list where name = @name", new SQLiteParameter("@name", attachName)) == 0)
            {
                SQLiteHelper.ExecuteScalar($"attach database @file as {attachName}", new SQLiteParameter("@file", attachDBFullName));
            }
        }
    }

    public class RestHelper
    {
        /// <summary>
        /// 以JSON文本回调页面
        /// </summary>
        public static void ExecuteAsyncEX(IJavascriptCallback callback, object data)
        {
            // Null callbacks are ignored; the page receives the data as one JSON string argument.
            callback?.ExecuteAsync(JsonConvert.SerializeObject(data));
        }
    }
}
