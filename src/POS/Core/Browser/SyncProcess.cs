/*
 * Exposes sync operations to page script and runs them one at a time. The constructor makes sure
 * the local attach database file exists, registers the single "sales" processor and hands that map
 * to a JaldelixSync instance, which does the actual work. SyncDown and DataOrganization both take
 * a semaphore that is shared by every instance, log start and end, and report failures through the
 * optional error callback instead of throwing.
 */
using CefSharp;
using Newtonsoft.Json;
using POS.Core.SyncProcessor;
using POS.Core.SyncProcessor.Model;
using POS.Core.SyncProcessor.Processer;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using lanrilin;
using lanrilin.Controls;

namespace POS.Core.Browser
{
    public class SyncProcess
    {
        /// <summary>
        /// Static, with a count of one, so sync calls from every SyncProcess instance are
        /// serialized and a second caller blocks until the first call releases it.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1);
        private JaldelixSync galsazaSync;
        private readonly Dictionary<string, BaseSyncProcesser> processer = new Dictionary<string, BaseSyncProcesser>();
        public readonly string attachDBFullName = "syncData.db";
        public SyncProcess()
        {
            // This runs before galsazaSync is built, so the database file exists when the
            // JaldelixSync constructor receives its name.
            InitAttachDB();

            processer.Add("sales", new SaleSyncProcesser());

            galsazaSync = new JaldelixSync(attachDBFullName, "syncData", processer);
        }

        /// <summary>
        /// 上位同步数据
        /// </summary>
        /// <returns></returns>
        public Task<bool> SyncDown(List<ProcessExecuteParameter> param, IJavascriptCallback successCallBack = null, IJavascriptCallback errorCallBack = null)
        {
            try
            {
                // The wait blocks the calling thread. The returned Task is always already
                // completed, so the whole sync runs synchronously inside this call.
                semaphore.Wait();

                Log.WriterNormalLog("SyncDown start===");
                // This is checked again on every sync, so a file removed after construction is
                // recreated before JaldelixSync uses it.
                InitAttachDB();
                galsazaSync.SyncDown(param, successCallBack, errorCallBack);
                Log.WriterNormalLog("SyncDown end===");
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.WriterNormalLog($"SyncDown error:{ex.Message}");
                // On failure the page gets only the exception message, and the method reports
                // false instead of throwing.
                errorCallBack?.ExecuteAsync(ex.Message);
                return Task.FromResult(false);
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// 同步数据之前先做一次数据整理, 处理zgzgSyncModel可能存在的暂存数据
        /// </summary>
        public void DataOrganization(string name, IJavascriptCallback successCallBack = null,
            IJavascriptCallback errorCallBack = null)
        {
            try
            {
                semaphore.Wait();

                Log.WriterNormalLog("DataOrganization start===");
                galsazaSync.DataOrganization(name, successCallBack, errorCallBack);
                Log.WriterNormalLog("DataOrganization end===");

                // The "complete" notice is sent only after galsazaSync.DataOrganization returns
                // without throwing. An exception skips it and goes to errorCallBack.
                if (successCallBack != null)
                {
                    RestHelper.ExecuteAsyncEX(successCallBack, new
                    {
                        name,
                        action = "complete"
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriterNormalLog($"DataOrganization error:{ex.Message}");

                errorCallBack?.ExecuteAsync(ex.Message);
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// 初始化本地数据
        /// </summary>
        public void InitAttachDB()
        {
            // The name is relative, so File.Exists and the created file resolve against the
            // process's current directory. An existing file is never reinitialized.
            if (!File.Exists(attachDBFullName))
            {
                SQLiteHelper.InitData(attachDBFullName, false);
            }
        }
    }
}
