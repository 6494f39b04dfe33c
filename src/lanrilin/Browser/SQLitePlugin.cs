/*
 * Bridges JavaScript in the browser to the local SQLite database through SQLiteHelper. Each method
 * runs SQL, passes the result or an error JSON of the form {"code":...,"message":...} to optional
 * JavaScript callbacks, and returns or rethrows, so the caller sees a failure both through
 * errorBack and through the faulted task. A callback is disposed right after its single use. The
 * batch methods treat missing or blank input as success and return 1. The synchronous variants
 * turn SQLite disk syncing off for the batch and back to FULL afterwards.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using lanrilin.Controls;

namespace lanrilin.Browser
{
    /// <summary>
    /// 系统js插件
    /// </summary>
    public class SQLitePlugin
    {
        /// <summary>
        /// One lock shared by every plugin instance, exposed read-only through CacheLock.
        /// </summary>
        static private ReaderWriterLockSlim cacheLock = new ReaderWriterLockSlim();
        public static ReaderWriterLockSlim CacheLock
        {
            get { return cacheLock; }
        }
        /// <summary>
        /// 打开新连接
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="password"></param>
        /// <param name="dbVersion"></param>
        public void OpenDatabase(string dbName, string password = "", int dbVersion = 3)
        {
            // Forwards all three arguments unchanged to SQLiteHelper.OpenDatabase.
            SQLiteHelper.OpenDatabase(dbName, password, dbVersion);
        }

        #region 执行查询语句
        /// <summary>
        /// 执行查询语句
        /// </summary>
        /// <param name="sql">select语句</param>
        /// <param name="successback">成功返回</param>
        /// <param name="errorBack">失败返回</param>
        /// <returns></returns>
        public async Task<string> ExecuteQuery(string sql, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            // Stays "{}" only until ExecuteReader returns; on failure it is replaced by the error
            // JSON.
            string results = "{}";
            App.ClearMemory(sql);
            try
            {
                //返回查询结果
                results = SQLiteHelper.ExecuteReader(sql);
                if (successback != null)
                {
                    // IJavascriptCallback is disposable, so each callback is released right after
                    // this one call and cannot be reused from .NET.
                    using (successback)
                    {
                        await successback.ExecuteAsync(new[] { results });
                    }
                }
            }
            catch (Exception ex)
            {
                // The error result has the shape {"code":"<HResult as text>","message":"<exception
                // message>"}, built from the caught exception.
                results = JsonConvert.SerializeObject(new { code = ex.HResult.ToString(), message = ex.Message });
                results = results.Replace("\r\n", "");
                if (errorBack != null)
                {
                    using (errorBack)
                    {
                        await errorBack.ExecuteAsync(new[] { results });
                    }
                }
                // Rethrowing after errorBack makes the returned task fault too; the finally block
                // still logs the error JSON first.
                throw ex;
            }
            finally
            {
                // Only the first 100 characters are logged, so a 250-character result logs
                // characters 0 to 99.
                Log.WriterNormalLog(results.Length > 100 ? results.Substring(0, 100) : results);
            }
            return results;
        }



        #endregion

        #region 执行update、delete、create、insert操作的sql
        /// <summary>
        /// 执行update、delete、create、insert操作的sql
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="successback">成功返回</param>
        /// <param name="errorBack">失败返回</param>
        /// <returns></returns>
        public async Task<string> ExecuteSql(string sql, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            App.ClearMemory(sql);
            // This fixed status string is what the method returns on success, while successback
            // receives the serialized DataSet instead.
            string result = "{\"code\":\"0\",\"message\":\"Success\"}";
            try
            {
                // ExecuteDataSet is used even for statements that change data, so any rows they
                // produce reach successback as JSON.
                System.Data.DataSet ds = SQLiteHelper.ExecuteDataSet(sql);
                if (successback != null)
                {
                    using (successback)
                    {
                        await successback.ExecuteAsync(new[] { JsonConvert.SerializeObject(ds) });
                    }
                }
            }
            catch (Exception ex)
            {
                result = JsonConvert.SerializeObject(new { code = ex.HResult.ToString(), message = ex.Message });
                if (errorBack != null)
                {
                    using (errorBack)
                    {
                        await errorBack.ExecuteAsync(new[] { result.Replace("\r\n", "") });
                    }
                }
                throw ex;
            }
            finally
            {
                // Logs the success status or the error JSON, whichever the result holds by now.
                Log.WriterNormalLog(result);
            }
            return result;
        }
        /// <summary>
        /// 执行update、delete、create、insert操作的sql数组 (用于升级)
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="successback">成功返回</param>
        /// <param name="errorBack">失败返回</param>
        /// <returns></returns>
        public async Task<int> ExecuteSqlBatch_sqls(string sqls, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            App.ClearMemory(sqls);
            // Trimming comes first, so whitespace-only input counts as empty and reports 1 without
            // touching the database.
            sqls = sqls.Trim();
            if (string.IsNullOrEmpty(sqls))
            {

                if (successback != null)
                {
                    using (successback)
                    {
                        await successback.ExecuteAsync(new[] { 1 });
                    }
                }
                return 1;
            }
            // Only one trailing semicolon is removed, so "A;B;" becomes "A;B".
            if (sqls.EndsWith(";"))
            {
                sqls = sqls.Substring(0, sqls.Length - 1);
            }
            // The text is not split into statements; the whole string goes into the batch as one
            // entry.
            List<string> sqlList = new List<string> { sqls };
            try
            {
                // Callbacks go on to ExecuteSqlBatch, which invokes and disposes them.
                return await ExecuteSqlBatch(sqlList, successback, errorBack);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 执行update、delete、create、insert操作的sql数组 没有事物(用于升级)
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="successback">成功返回</param>
        /// <param name="errorBack">失败返回</param>
        /// <returns></returns>
        public async Task<int> ExecuteSqlBatchSynchronous_sqls(string sqls, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            App.ClearMemory(sqls);
            sqls = sqls.Trim();
            if (string.IsNullOrEmpty(sqls))
            {

                if (successback != null)
                {
                    using (successback)
                    {
                        await successback.ExecuteAsync(new[] { 1 });
                    }
                }
                return 1;
            }
            if (sqls.EndsWith(";"))
            {
                sqls = sqls.Substring(0, sqls.Length - 1);
            }
            List<string> sqlList = new List<string> { sqls };
            try
            {
                // Same preparation as ExecuteSqlBatch_sqls, but it runs through the variant that
                // switches SQLite syncing off.
                return await ExecuteSqlBatchSynchronous(sqlList, successback, errorBack);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 执行update、delete、create、insert操作的sql数组
        /// </summary>
        /// <param name="sqlList"></param>
        /// <param name="successback">成功返回</param>
        /// <param name="errorBack">失败返回</param>
        /// <returns></returns>
        public async Task<int> ExecuteSqlBatch(List<string> sqlList, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            // A null or empty list is reported as success with 1 and executes nothing.
            if (sqlList == null || sqlList.Count <= 0)
            {
                if (successback != null)
                {
                    using (successback)
                    {
                        await successback.ExecuteAsync(new[] { 1 });
                    }
                }
                return 1;
            }
            int result = 0;
            try
            {
                // The list goes to SQLiteHelper as a single batch; the result becomes 1 only after
                // it and the success callback complete.
                SQLiteHelper.ExecuteNonQueryBatch(sqlList);
                if (successback != null)
                {
                    using (successback)
                    {
                        await successback.ExecuteAsync(new[] { 1 });
                    }
                }
                result = 1;
            }
            catch (Exception ex)
            {
                if (errorBack != null)
                {
                    using (errorBack)
                    {
                        string results = JsonConvert.SerializeObject(new { code = ex.HResult.ToString(), message = ex.Message });
                        results = results.Replace("\r\n", "");
                        await errorBack.ExecuteAsync(new[] { results });
                    }
                }
                // No value is returned on failure, so this method either returns 1 or throws and
                // never returns 0.
                throw ex;
            }
            // Logged only on the success path, since there is no finally here.
            Log.WriterNormalLog(Convert.ToString(result));
            return result;
        }

        /// <summary>
        /// 执行update、delete、create、insert操作的sql数组 没有事物(用于升级)
        /// </summary>
        /// <param name="sqlList"></param>
        /// <param name="successback">成功返回</param>
        /// <param name="errorBack">失败返回</param>
        /// <returns></returns>
        public async Task<int> ExecuteSqlBatchSynchronous(List<string> sqlList, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            // The elapsed time is printed to the console only on success.
            System.Diagnostics.Stopwatch oTime = new System.Diagnostics.Stopwatch();
            oTime.Start();
            if (sqlList == null || sqlList.Count <= 0)
            {
                if (successback != null)
                {
                    using (successback)
                    {
                        await successback.ExecuteAsync(new[] { 1 });
                    }
                }
                return 1;
            }
            int result = 0;
            try
            {
                // Turning synchronous OFF lets SQLite skip waiting for disk syncs, which speeds up
                // large batches, but a crash or power loss meanwhile can lose or corrupt data.
                SQLiteHelper.ExecuteNonQuery("PRAGMA synchronous = OFF;");
                SQLiteHelper.ExecuteNonQueryBatch(sqlList);
                if (successback != null)
                {
                    using (successback)
                    {
                        await successback.ExecuteAsync(new[] { 1 });
                    }
                }
                result = 1;
                oTime.Stop();
                Console.WriteLine("----------------------------------------------------运行时间：" + oTime.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                if (errorBack != null)
                {
                    using (errorBack)
                    {
                        string results = JsonConvert.SerializeObject(new { code = ex.HResult.ToString(), message = ex.Message });
                        results = results.Replace("\r\n", "");
                        await errorBack.ExecuteAsync(new[] { results });
                    }
                }
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike and always sets FULL, whatever mode was in
                // effect before the call.
                SQLiteHelper.ExecuteNonQuery("PRAGMA synchronous = FULL;");
            }
            Log.WriterNormalLog(Convert.ToString(result));
            return result;
        }
        #endregion

    }
}
