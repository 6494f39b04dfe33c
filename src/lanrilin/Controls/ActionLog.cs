/*
 * Records user actions sent from browser JavaScript in a local SQLite table and uploads them in
 * batches to a remote HTTP endpoint. post turns the argument into JSON and deserializes it into
 * ActionLogClass, whose computed properties add the user id, a session hash and a timestamp, then
 * inserts one row. When a full batch of maxUploadRows rows is read back, or the action is
 * "logout", that batch is posted. The uploaded rows are deleted only after the server answers with
 * code 200. Results and errors go back to the page through the optional callbacks, and the static
 * uuid field carries the session hash between calls.
 */
using CefSharp;
using Newtonsoft.Json;
using POS.Core.Model;
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace lanrilin.Controls
{
    public class ActionLog
    {
        ///本次Session的标识，实际无意义
        static string uuid = "";

        /// <summary>
        /// parms may be a JSON string or any object, and other objects are serialized first. Any
        /// exception, including bad JSON or a database error, is logged and passed to errorBack
        /// with the exception's HResult as its code.
        /// </summary>
        public void post(object parms, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            string result = "{}";
            string jsonStr = "{}";
            //屏蔽JSON的转码字符
            if (parms.GetType().Name.Equals("String"))
            {
                // The pattern matches a backslash followed by a character that is not a JSON
                // escape letter and doubles it. For example, C:\data becomes C:\\data, so the
                // deserializer reads a literal backslash instead of failing.
                string p = @"(\\[^bfrnt\\/'\""])";
                jsonStr = Regex.Replace(Convert.ToString(parms), p, @"\$1");
            }
            else
            {
                jsonStr = JsonConvert.SerializeObject(parms);
            }
            try
            {
                ActionLogClass parm = JsonConvert.DeserializeObject<ActionLogClass>(jsonStr);
                string strsql = "";

                //如果不存在创建数据源
                if (!System.IO.File.Exists(filepath))
                {
                    // The table is created only by a call that finds no file at filepath. Its
                    // column order must match the positional values in the insert below.
                    SQLiteHelper.OpenDatabase("1.0", filepath);
                    strsql += "CREATE TABLE IF NOT EXISTS \"actionlog\" (  \"time\" text,  \"uuid\" text,  \"uid\" text,  \"page\" text,  \"action\" text,  \"description\" text,  \"info\" text); ";
                    SQLiteHelper.ExecuteDataTable(strsql, ConnectionString);
                }

                ///insert查询日志数据
                strsql = string.Format("insert into actionlog values('{0}','{1}','{2}','{3}','{4}','{5}','{6}');select rowid, * from actionlog limit {7};", SqlText(parm.time), SqlText(parm.uuid), parm.uid, SqlText(parm.page), SqlText(parm.action), SqlText(parm.description), SqlText(parm.info?.ToString() ?? "{}"), parm.maxUploadRows);
                // One batch inserts the row and reads back at most maxUploadRows rows with their
                // rowid. uid is written unquoted because it is a number, and every text value
                // passes through SqlText.
                DataTable dt = SQLiteHelper.ExecuteDataTable( strsql, ConnectionString);

                ///达到定量数据或退出时，写入远程日志。
                if (dt?.Rows.Count >= parm.maxUploadRows || "logout".Equals(parm.action))
                {
                    ///上传成功后删除已上传的数据
                    if (ActionLogPost(dt))
                    {
                        // This uses the same limit as the select, so the deleted rows line up with
                        // the ones just sent.
                        SQLiteHelper.ExecuteDataTable(string.Format("delete from actionlog where rowid in(select rowid from actionlog limit {0});",parm.maxUploadRows), ConnectionString);
                    }
                    else if ("logout".Equals(parm.action) && errorBack != null)
                    {
                        //退出状态下上传失败，返回前台提示
                        using (errorBack)
                        {
                            // On logout a failed upload reports an error and returns before
                            // successback runs. The unsent rows stay in the table for the next
                            // upload.
                            result = "{\"code\":\"-1\",\"message\":\"远程服务器写入Log失败。\"}";
                            errorBack.ExecuteAsync(result);
                            return;
                        }
                    }

                }
                // When no upload happens, or an upload fails outside logout, the rows read back
                // are still returned to successback as JSON.
                result = JsonConvert.SerializeObject(dt);
                //回调处理
                if (successback != null)
                {
                    // The using block disposes the callback after its call has been queued.
                    using (successback)
                    {
                        successback.ExecuteAsync(result);
                    }
                }
            }
            catch (Exception e)
            {
                // Line breaks are stripped so each error stays on one log line.
                result = JsonConvert.SerializeObject(new { code = e.HResult.ToString(), message = e.Message });
                result = result.Replace("\r\n", "");
                Log.WriterExceptionLog(result);
                if (errorBack != null) errorBack.ExecuteAsync(result);
            }
        }

        /// <summary>
        /// Doubles single quotes so that it's becomes it''s and stays inside its SQL literal.
        /// Convert.ToString turns a null object into an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }

        public static string PostUrl = "";



        private bool ActionLogPost(DataTable dt)
        {
            bool result = false;
            try
            {
                // The address is built on the first upload and then reused. Setting PostUrl
                // beforehand replaces the default address.
                if (string.IsNullOrEmpty(PostUrl))
                {
                    PostUrl = $"{App.Config.ACTIONLOGURL}/jaldelix-logs/logs/action?device={UserHelper.settings.setting?.devicecode}";
                }
                // Newtonsoft writes a DataTable as an array of row objects, and the rowid column
                // is included.
                var res = Utils.SendPost(PostUrl, JsonConvert.SerializeObject(dt));
                Log.WriterNormalLog($"{PostUrl}:{dt?.Rows.Count} response:{res}");
                var model = JsonConvert.DeserializeObject<MyResponse>(res);
                // Only a parsed reply with code 200 counts as success. Network errors, non-JSON
                // replies and any other code return false, which leaves the rows in the table.
                if (model?.code == 200)
                {
                    Log.WriterNormalLog($"{PostUrl}:{dt?.Rows.Count} response:{JsonConvert.SerializeObject(model)}");
                    result = true;
                }
            }
            catch (Exception e)
            {
                Log.WriterExceptionLog(e.Message);
            }
            return result;
        }

        public static string ConnectionString
        {
            get
            {
                // filepath is relative, so the database file is resolved against the process
                // working directory.
                return "Data source=" + filepath + ";Version=3;Integrated Security=True;Max Pool Size=10;";
            }
        }

        private static string filepath = "log.db";

        [Serializable]
        class ActionLogClass
        {
            public long uid
            {
                get
                {
                    // Falls back to 1 when no user is logged in.
                    return UserHelper.userinfo?.uid ?? 1;
                }
            }
            public string page { get; set; }
            public string action { get; set; }
            public string description { get; set; }
            public SystemInfo info {  get; set; }
            public string token
            {
                get
                {
                    return UserHelper.userinfo?.Accesstoken;
                }
            }
            /// <summary>
            /// Reading this property changes state. On a "login" page, or when no hash is stored, a
            /// new hash of the current token is saved. On a "logout" page the stored value is
            /// returned once and then cleared, so the next read starts a new session.
            /// </summary>
            public string uuid
            {
                get
                {
                    if ("login".Equals(page) 
                        || string.IsNullOrEmpty(ActionLog.uuid) 
                        )
                    {
                        ActionLog.uuid = EncryptWithSHA256(token);
                    }
                    string result = ActionLog.uuid;
                    if ("logout".Equals(page))
                    {
                        ActionLog.uuid = "";
                    }
                    return result;
                }
            }

            /// <summary>
            /// Set when the object is built, which is during deserialization in post. FFFF prints
            /// fractional seconds with trailing zeros trimmed.
            /// </summary>
            public string time { get; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss FFFF");

            /// <summary>
            /// Defaults to 10 when the JSON leaves it out. It is at once the upload threshold and
            /// the limit on both the select and the delete.
            /// </summary>
            public int maxUploadRows { get; set; } = 10;

            /// <summary>
            /// 哈希
            /// </summary>
            /// <param name="source"></param>
            /// <returns></returns>
            private string EncryptWithSHA256(string source)
            {
                // A null token is hashed as an empty string. The result is always 64 lowercase hex
                // characters.
                byte[] sor = Encoding.UTF8.GetBytes(source ?? "");
                SHA256 sha = SHA256.Create();
                byte[] result = sha.ComputeHash(sor);
                StringBuilder strbul = new StringBuilder(64);
                for (int i = 0; i < result.Length; i++)
                {
                    strbul.Append(result[i].ToString("x2"));
                }
                return strbul.ToString();
            }
        }
        [Serializable]
        class SystemInfo
        {
            public string mac { get; set; }
            public string version { get; set; }
            public string cip { get; set; }
            public string cid { get; set; }
            public string cname { get; set; }
            public POS.Core.Controls.SysProp system
            {
                get
                {
                    // If SysProp.Instance throws, the property returns null so that serializing
                    // the info does not fail.
                    try
                    {
                        return POS.Core.Controls.SysProp.Instance;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// post stores the info column as this JSON text.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }

        }
    }
}
