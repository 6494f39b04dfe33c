using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.IO;
using POS.Core.Properties;

namespace lanrilin.Controls
{
    /// <summary>
    /// Every member that touches the database is static and works through the single connection
    /// field; ParameterList is the only instance member.
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// Base file name; FullPath and SqlitePath append .db and .sqlite to it, giving data.db and
        /// data.sqlite in the program folder.
        /// </summary>
        private static readonly string databaseName = "data";
        /// <summary>
        /// Paths are built by plain string concatenation onto this value, so it must already end
        /// with a directory separator.
        /// </summary>
        public static readonly string directory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// First entry of sqllist, so the settings rows become the first table of the DataSet that
        /// GetInitData hands to UserHelper.
        /// </summary>
        public static string sql_setting = "select key,value,remark from settings";
        /// <summary>
        /// Returns advertisements that are not deleted, each joined to the HTML of its template
        /// through template_id; the PC picture column comes back under the name url.
        /// </summary>
        public static string sql_advert = @"select ad.id,ad.picture_path_pc url,ad.comments,tem.html,ad.is_default
            from advertisements ad 
			inner join templates tem 
			on ad.template_id = tem.template_id 
			where ad.is_deleted = 0
            
        ";

        /// <summary>
        /// Returns posters that are not deleted and whose start/end window contains the current
        /// local time, in ascending orderIndex; both bounds are inclusive.
        /// </summary>
        internal static string sql_poster = @"select id, img as remoteImg,change_time as changeTime,orderIndex,url
            from poster
            where is_del = 0
            and start_date <= datetime('now', 'localtime')
            and datetime('now','localtime') <= end_date
            order by orderIndex asc;";

        /// <summary>
        /// GetInitData joins these queries with semicolons, so their order fixes the table order of
        /// the resulting DataSet: settings, clerks, storeinfo, then the goods row picked by its
        /// name. Reordering or inserting entries shifts the table indexes that UserHelper.InitData
        /// receives.
        /// </summary>
        public static List<string> sqllist = new List<string>() { sql_setting, "select * from clerks",
             "select id ,guid,name,addr,industry,contacter,tel,phone,qq,wechat,createtime,revisetime,is_deleted,is_synced,fingerprint,discount_settings from storeinfo;", "select * from goods where name='直接收款';" };

        /// <summary>
        /// 数据库对象
        /// </summary>
        static SQLiteConnection connection;
        /// <summary>
        /// 获取参数List
        /// </summary>
        public List<string> ParameterList { get; set; }

        /// <summary>
        /// Working database path; every query on the shared connection runs against this file.
        /// </summary>
        public static string FullPath
        {
            get
            {
                return directory + databaseName + ".db";
            }
        }
        /// <summary>
        /// Reference copy that UpdateData rewrites on each check; it is only read, through
        /// ExecuteDataTable(sql, constr) with BaseConnectionString.
        /// </summary>
        static string SqlitePath
        {
            get
            {
                return directory + databaseName + ".sqlite";
            }
        }
        /// <summary>
        /// getConnection reads this only when it first creates the connection object.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                return "Data source=" + FullPath + ";Version=3;";
            }
        }

        /// <summary>
        /// Used only for reading upgrade scripts out of data.sqlite on a separate connection.
        /// </summary>
        public static string BaseConnectionString
        {
            get
            {
                return "Data source=" + SqlitePath + ";Version=3;";
            }
        }

        public static long FileSize()
        {
            return FileSize(FullPath);
        }
        /// <summary>
        /// Returns 0 for a missing file and also for any error reading its length, so callers treat
        /// missing, empty and unreadable the same; InitData and OpenDatabase take 0 to mean the
        /// file must be created.
        /// </summary>
        public static long FileSize(string filePath)
        {
            try
            {
                if (!File.Exists(filePath)) { return 0; }
                FileInfo fileInfo = new FileInfo(filePath);
                return fileInfo.Length;
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// 打开数据库
        /// </summary> 
        public static void OpenDatabase()
        {
            Log.WriterNormalLog("数据初始化......");

            InitData(FullPath);
            UpdateData();
            GetInitData();
        }

        /// <summary>
        /// 打开数据库
        /// </summary> 
        public static void OpenDatabase(string dbName, string password = "", int dbVersion = 3)
        {
            // Runs the full open sequence only when data.db is missing or empty; otherwise nothing
            // happens here, not even an upgrade check.
            if (FileSize(FullPath) == 0)
            {
                OpenDatabase();
            }
        }
        /// <summary>
        /// 数据初始化
        /// </summary>
        public static void GetInitData()
        {
            try
            {
                Log.WriterNormalLog("初期数据取得......");
                // One command holding four statements; ExecuteDataSet returns one table per
                // statement in sqllist order. Any failure, such as a missing column, is logged,
                // and UserHelper.InitData is then not called.
                DataSet ds = ExecuteDataSet(string.Join(";", sqllist.ToArray()));
                UserHelper.InitData(ds);
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// 检查数据版本，若满足条件，进行更新
        /// </summary>
        public static void UpdateData()
        {
            // With over set, data.sqlite is rewritten from the embedded resource on every call
            // whatever its size, and the shared connection is closed first; data.db itself is not
            // touched by this step.
            InitData(SqlitePath, true);
            try
            {
                var preVersion = "0.0.0.0";
                try
                {
                    // Returns an empty string when data.db is empty or has no version row. In that
                    // case new Version("") throws inside VerCompare and lands in the catch below,
                    // so the fixed migrations are skipped but the upgradelist step still runs.
                    preVersion = GetSettingByKey("version");
                    if (preVersion.Equals(Configs.Version))
                    {
                        // A matching version leaves the whole method, so neither the upgradelist
                        // scripts nor the settings write at the end run on that start.
                        return;
                    }

                    if (VerCompare("2.0.0.0", preVersion))
                        getOldVersion(preVersion);
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog(ex.Message);
                }

                // Stays "0" while the local upgradelist is empty, which puts the loop below into
                // record-only mode.
                var upgradeId = "0";
                ExecuteNonQuery("CREATE TABLE  if not EXISTS  upgradelist(id integer PRIMARY KEY AUTOINCREMENT,"
                                + "version text,sql text,sortno int);");
                // On an empty table max(id) still yields one row holding NULL, so the value is
                // checked for emptiness and not just the row count.
                DataTable dt1 = ExecuteDataTable("select max(id) as id from upgradelist");
                if (dt1 != null && dt1.Rows.Count > 0 && !string.IsNullOrEmpty(dt1.Rows[0]["id"].ToString()))
                {
                    upgradeId = dt1.Rows[0]["id"].ToString();
                }

                List<string> oks = new List<string>();
                // Reads data.sqlite through its own connection. Example: a local max id of 12 and
                // base rows 1 to 15 select rows 13, 14 and 15, which are then applied and appended
                // in that order.
                DataTable dt = ExecuteDataTable("select * from upgradelist where id>'" + upgradeId + "'", BaseConnectionString);
                foreach (DataRow dr in dt.Rows)
                {
                    string sql = dr["sql"].ToString();
                    try
                    {
                        // With an empty local list, scripts are only recorded and not run.
                        // Otherwise each script runs on data.db outside any transaction, and a
                        // failure is logged without stopping the loop.
                        if (!upgradeId.Equals("0"))
                            ExecuteNonQuery(sql);
                    }
                    catch (Exception ex)
                    {
                        Log.WriterExceptionLog(ex.Message);
                    }

                    try
                    {
                        // The row is copied whether or not its script succeeded, so a failed
                        // script is not tried again on later runs. Single quotes inside the script
                        // are doubled to keep it within the SQL literal. The copy gets a new local
                        // id, and the next run resumes after the highest local id, so local and
                        // base numbering must stay in step.
                        sql = $"insert into upgradelist(version,sql,sortno) values('{dr["version"].ToString()}', '{dr["sql"].ToString().Replace("'", "''")}', '{dr["sortno"].ToString()}');";
                        if (!string.IsNullOrEmpty(sql)) ExecuteNonQuery(sql);
                    }
                    catch (Exception ex)
                    {
                        Log.WriterExceptionLog(ex.Message);
                    }
                }
                try
                {
                    // Adds mprice to both item tables on every upgrade run; when SQLite rejects
                    // this, for example because the column already exists, the error is logged and
                    // ignored.
                    ExecuteNonQuery(string.Join("", new string[] { "ALTER TABLE sale_items ADD mprice REAL;", "ALTER TABLE tmp_saleitems ADD mprice REAL;" }));
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog(ex.Message);
                }

            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }

            // This sits outside the try, so a failure here reaches OpenDatabase's caller. It
            // writes the current version and show_novice=1 unless settings already hold a version
            // row equal to Configs.Version; in that case neither row is written. The join with tmp
            // confines the check to the version key and its value.
            ExecuteNonQuery($"with tmp as(select 'version' key, '{Configs.Version}' value, '版本号' remark UNION ALL select 'show_novice', '1', '显示首页引导') replace into settings(key, value, remark) select* from tmp where not EXISTS(select 1 FROM settings INNER JOIN tmp ON settings.key = tmp.key and settings.value = tmp.value where tmp.key = 'version');");
        }
        private static List<string> getOldVersion(string preversion)
        {
            // A local list, separate from the static sqllist field of startup queries.
            var sqllist = new List<string>();
            // Server base address placed into the default advertisement picture paths below.
            var httpurl = App.Config.HttpUrl;
            string sql;

            // Guarded by NOT EXISTS on the account name, so a rerun does not add the account
            // twice.
            sql = "INSERT INTO accounts (\"name\", in_out, createtime, fingerprint) SELECT '会员卡', 6, '2000-01-01 00:00:00', '920a797d51c97d1ffa1f5a0c492196a9' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='会员卡');";
            sqllist.Add(sql);
            sql = "INSERT INTO accounts (\"name\", in_out, createtime, fingerprint) SELECT '微信(扫码付)', 7, '2000-01-01 00:00:00', 'd95816089e08b0829ce6cea87d1872d0' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='微信(扫码付)');";
            sqllist.Add(sql);
            sql = "INSERT INTO accounts (\"name\", in_out, createtime, fingerprint) SELECT '支付宝(扫码付)', 8, '2000-01-01 00:00:00', '2697a5e3a8661048075bc86f8374e2a8' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='支付宝(扫码付)');";
            sqllist.Add(sql);
            // Guarded by the fingerprint and not by the name, so a renamed copy of this product
            // still blocks the insert.
            sql = "INSERT INTO \"main\".\"goods\" (\"name\",\"pinyin\",\"code\",\"supplier_id\",\"unit_id\",\"type_id\",\"pur_price\",\"sale_price\",\"vip_price\",\"cur_stock\",\"init_stock\",\"init_price\",\"init_amt\",\"min_stock\",\"max_stock\",\"has_image\",\"createtime\",\"revisetime\",\"is_deleted\",\"is_synced\",\"fingerprint\") select '散装瓜子', '散装瓜子', '2200020000006', 0, 21, 3, 0, 15, 0, 0, 0, 0, 0, 0, 0, 0, '2000-01-01 00:00:00.000', '2000-01-01 00:00:00.000', 0, 1, 'e834481a87e10a225bdfa04511a1b2a1' where not exists(select 1 from \"main\".\"goods\" where \"fingerprint\"='e834481a87e10a225bdfa04511a1b2a1');";
            sqllist.Add(sql);

            if (VerCompare("1.2.3.0417", preversion))
            {
                sql = "ALTER TABLE types ADD sortno INTEGER;";
                sqllist.Add(sql);
            }

            if (VerCompare("1.2.4.0423", preversion))
            {
                sql = "ALTER TABLE sales ADD vipid INTEGER;";
                sqllist.Add(sql);
                sql = "ALTER TABLE sales ADD vipname TEXT;";
                sqllist.Add(sql);
                sql = "ALTER TABLE sales ADD vipmobile TEXT;";
                sqllist.Add(sql);
            }

            // Created only if absent; it is then seeded with two default ads that use template_id
            // 3 and point at httpurl.
            sql = @"create table if not exists ""advertisements""
                (
                    ""id""          integer primary key autoincrement,
                    ""template_id""  integer   not null,
                    ""picture_path_pc"" text      not null,
                    ""picture_path_mobile"" text      not null,
                    ""comments""     text,
                    ""start_time""   timestamp not null default (datetime('now', 'localtime')),
                    ""end_time""     timestamp,
                    ""is_deleted""   integer   not null default 0,
                    ""is_synced""    integer   not null default 0,
                    ""createtime""   timestamp          default (datetime('now', 'localtime')),
                    ""revisetime""   timestamp          default '2000-01-01 00:00:00',
                    ""fingerprint""  text      not null default '',
                    ""is_default""   integer   not null default 0
                );";
            sqllist.Add(sql);
            // httpurl goes into the literal unchanged, and the fingerprint guard keeps the insert
            // from repeating on later runs.
            sql = $"insert into advertisements(template_id,picture_path_pc,picture_path_mobile,fingerprint,is_default) select 3,'{httpurl}/upload/ads/common/ad1.png','{httpurl}/upload/ads/common/ad1.png','4a2363dc34a9bd544a03aca09fa77fcd',1 where not exists (select 1 from advertisements where fingerprint='4a2363dc34a9bd544a03aca09fa77fcd')";
            sqllist.Add(sql);
            sql = $"insert into advertisements(template_id,picture_path_pc,picture_path_mobile,fingerprint,is_default) select 3,'{httpurl}/upload/ads/common/ad2.png','{httpurl}/upload/ads/common/ad2.png','f81532c866e91673edaa77762ea450a6',1 where not exists (select 1 from advertisements where fingerprint='f81532c866e91673edaa77762ea450a6')";
            sqllist.Add(sql);
            sql = @"create table if not exists ""templates""
                (
                    ""template_id"" integer primary key autoincrement,
                    ""html"" text not null,
                    ""is_deleted""  int       default 0 not null,
                    ""is_synced""   int       default 0 not null,
                    ""createtime"" timestamp default (datetime('now', 'localtime')),
                    ""revisetime"" timestamp default '2000-01-01 00:00:00',
                    ""fingerprint"" text      default '' not null,
                    ""is_default""   integer   not null default 0
                );";
            sqllist.Add(sql);
            // The HTML keeps {picture_path} and {comments} as literal placeholder text. SQLite
            // accepts the double-quoted HTML as a string value because it matches no column name.
            sql = "insert into templates(html,fingerprint,is_default) select \"<div class='slide-show'><div class='slide-img'><img src='{picture_path}' /></div><p>{comments}</p></div>\",'fb9944f8cda14b1d335b92753ed466a6',1 where not exists (select 1 from templates where fingerprint='fb9944f8cda14b1d335b92753ed466a6')";
            sqllist.Add(sql);
            sql = "insert into templates(html,fingerprint,is_default) select \"<div class='ad2_container'><img src='{picture_path}' style='width:100%;height:100%;' /><div class='ellipse'><div><p>{comments}</p></div></div></div>\",'b39a980c23040523ea9743ef9dcd1fa9',1 where not exists (select 1 from templates where fingerprint='b39a980c23040523ea9743ef9dcd1fa9')";
            sqllist.Add(sql);
            sql = "insert into templates(html,fingerprint,is_default) select \"<img src='{picture_path}' style='width:100%;height:100%;' />\",'3a3a66bcf009e7a622b4773704599f11',1 where not exists (select 1 from templates where fingerprint='3a3a66bcf009e7a622b4773704599f11')";
            sqllist.Add(sql);

            // record_bills is created here without IF NOT EXISTS, so this block relies on its
            // version gate. If the table already existed, the error would roll back the whole
            // list.
            if (VerCompare("1.4.0.0731", preversion))
            {
                sql = "ALTER TABLE sale_items ADD item_disc REAL DEFAULT 1;";
                sqllist.Add(sql);
                sql = @"CREATE TABLE record_bills (
	                    id integer PRIMARY KEY AUTOINCREMENT,
	                    info text,
	                    createtime timestamp DEFAULT (datetime('now', 'localtime')),
	                    revisetime timestamp DEFAULT (datetime('now', 'localtime'))
                    );";
                sqllist.Add(sql);
            }
            if (VerCompare("1.4.1.0828", preversion))
            {
                // Both indexes use IF NOT EXISTS, so this block can run again without failing.
                sql = "CREATE INDEX IF NOT EXISTS idx$sales$fingerprint ON sales(fingerprint);";
                sqllist.Add(sql);

                sql = "CREATE INDEX IF NOT EXISTS idx$goods$fingerprint ON goods(fingerprint);";
                sqllist.Add(sql);
            }
            // The clerk columns that tmp_shifthistories and shifthistories later store as
            // employee_number are added here; ALTER without a guard fails if the column exists.
            if (VerCompare("1.6.0.0", preversion))
            {
                sql = "ALTER TABLE clerks ADD COLUMN employee_number TEXT;";
                sqllist.Add(sql);
                sql = "ALTER TABLE clerks ADD COLUMN password TEXT;";
                sqllist.Add(sql);

            }
            sql = @"CREATE TABLE if not exists ""shifthistories""(
                      ""id"" integer PRIMARY KEY AUTOINCREMENT,
                      ""uid"" integer,
                      ""employee_number"" text,
                      ""name"" text,
                      ""begin_date"" timestamp,
                      ""end_date"" timestamp,
                      ""sales_amt"" real,
                      ""pay_amt"" real,
                      ""vip_charge"" real,
                      ""cash_amt"" real,
                      ""remark"" text,
                      ""create_by"" text,
                      ""create_at"" timestamp default (datetime('now', 'localtime')),
                      ""revise_by"" text,
                      ""revise_at"" timestamp,
                      ""is_synced""    integer   not null default 0,
                      ""fingerprint""  text      not null default ''
                    ); ";
            sqllist.Add(sql);

            // Groups supplier columns, image URL rewriting, inventories.deal_type and
            // goods.first_letters, together with first_letters values for the seeded products.
            if (VerCompare("1.7.0.0", preversion))
            {
                sql = "ALTER TABLE suppliers ADD COLUMN remark TEXT;";
                sqllist.Add(sql);
                sql = "ALTER TABLE suppliers ADD COLUMN create_by TEXT;";
                sqllist.Add(sql);
                sql = "ALTER TABLE suppliers ADD COLUMN revise_by TEXT;";
                sqllist.Add(sql);
                var httpHead = "https://www.pos-service.example";
                // The nested replace swaps either old host prefix in every images url for
                // httpHead; URLs with neither prefix stay as they are.
                sql = "UPDATE \"main\".\"images\" SET \"url\" = \"replace\"(\"replace\"(\"url\", 'http://203.0.113.10', '" + httpHead + "'),'http://203.0.113.11','" + httpHead + "');";
                sqllist.Add(sql);
                sql = "ALTER TABLE inventories ADD COLUMN deal_type integer not null default 0;";
                sqllist.Add(sql);

                sql = "ALTER TABLE goods ADD first_letters TEXT default '';";
                sqllist.Add(sql);

                // Three statements in one string; each sets first_letters for one seeded product
                // matched by its exact name.
                sql = @"update goods set first_letters='nfsqtrs550ml' where name='农夫山泉天然水550ml';" +
                    @"update goods set first_letters='ydmtcxcw40lpz56g' where name='益达木糖醇香橙味40粒瓶装56g';" +
                    @"update goods set first_letters='szgz' where name='散装瓜子';";
                sqllist.Add(sql);
            }
            sql = "replace into settings (key, value, remark) values ('show_novice', '1', '显示首页引导');";
            sqllist.Add(sql);

            if (VerCompare("1.8.0.0", preversion))
            {
                // Existing rows get the column default; later updates in this block fill uid and
                // fingerprint.
                sql = "ALTER TABLE record_bills ADD sync_at TIMESTAMP DEFAULT '2000-01-01 00:00:00';";
                sqllist.Add(sql);
                sql = "ALTER TABLE record_bills ADD uid INTEGER;";
                sqllist.Add(sql);
                sql = "ALTER TABLE record_bills ADD is_deleted INTEGER NOT NULL DEFAULT 0;";
                sqllist.Add(sql);
                sql = "ALTER TABLE record_bills ADD is_synced INTEGER NOT NULL DEFAULT 0;";
                sqllist.Add(sql);
                sql = "ALTER TABLE record_bills ADD fingerprint TEXT NOT NULL DEFAULT '';";
                sqllist.Add(sql);
                // Assigns every record bill to the clerk with the lowest id; with no clerks the
                // subquery yields NULL.
                sql = @"update record_bills set uid=(select uid from clerks order by id limit 1);";
                sqllist.Add(sql);
                // Builds a per-row fingerprint from the table name, the row id and random(), for
                // example record_bills_7_ followed by a random signed integer.
                sql = @"update record_bills set fingerprint=('record_bills' || '_' || id || '_'  || random());";
                sqllist.Add(sql);


                // Staging tables mirror the main tables but refer to related rows by fingerprint
                // columns such as unit_fingerprint and type_fingerprint instead of ids; each is
                // created only if absent.
                sql = @"create table if not exists tmp_goods(
                        id integer PRIMARY KEY AUTOINCREMENT,
                        name text NOT NULL,
                        pinyin text DEFAULT '',
                        code text DEFAULT '',
                        supplier_id integer DEFAULT 0,
                        unit_fingerprint text NOT NULL DEFAULT '',
                        type_fingerprint text NOT NULL DEFAULT '',
                        pur_price real DEFAULT 0.0,
                        sale_price real DEFAULT 0.0,
                        vip_price real DEFAULT 0.0, 
                        cur_stock real DEFAULT 0.0, 
                        init_stock real DEFAULT 0.0,
                        init_price real DEFAULT 0.0,
                        init_amt real DEFAULT 0.0,  
                        min_stock real DEFAULT 0.0, 
                        max_stock real DEFAULT 0.0, 
                        has_image integer DEFAULT 0,
                        createtime timestamp DEFAULT (datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT '',
                        first_letters text DEFAULT ''
                    );";
                sqllist.Add(sql);

                sql = @"create table if not exists tmp_images(
                        id integer PRIMARY KEY AUTOINCREMENT,
                        good_fingerprint text DEFAULT '',
                        url text DEFAULT '',
                        local_url text DEFAULT '',
                        createtime timestamp DEFAULT (datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT ''
                    );";
                sqllist.Add(sql);

                sql = @"create table if not exists tmp_stock (
                        id integer primary key autoincrement,
                        fingerprint text default '' not null,
                        qty real DEFAULT 0.0
                    );";
                sqllist.Add(sql);

                sql = @"create table if not exists tmp_purchases (
                        id integer PRIMARY KEY AUTOINCREMENT,
                        uid integer NOT NULL DEFAULT 0,
                        opt_date date NOT NULL,
                        code text DEFAULT '',
                        in_out integer DEFAULT 1,
                        bill_amt real DEFAULT 0.0,
                        disc_amt real DEFAULT 0.0,
                        disc real DEFAULT 1,
                        pay_amt real DEFAULT 0.0,
                        owe_amt real DEFAULT 0.0,
                        remark text DEFAULT '',
                        supplier_fingerprint text NOT NULL DEFAULT '',
                        account_fingerprint text NOT NULL DEFAULT '',
                        createtime timestamp DEFAULT(datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT ''
                    );";
                sqllist.Add(sql);

                sql = @"create table if not exists tmp_purchaseitems (
                        id integer primary key autoincrement,
                        pur_fingerprint text default '' not null,
                        good_fingerprint text default '' not null,
                        in_out integer default 1 not null,
                        oprice real default 0.0,
                        disc real default 1,
                        price real default 0.0,
                        qty real default 0.0,
                        amt real default 0.0,
                        remark text default '',
                        is_deleted integer default 0,
                        fingerprint text default '' not null
                    );";
                sqllist.Add(sql);

                sql = @"create table if not exists tmp_sales(
                        id integer PRIMARY KEY AUTOINCREMENT,
                        uid integer NOT NULL DEFAULT 0,
                        opt_date date NOT NULL,
                        code text DEFAULT '',
                        in_out integer DEFAULT 1,
                        supplier_fingerprint text NOT NULL DEFAULT '',
                        bill_amt real DEFAULT 0.0,
                        disc_amt real DEFAULT 0.0,
                        disc real DEFAULT 1,
                        pay_amt real DEFAULT 0.0,
                        owe_amt real DEFAULT 0.0,
                        change_amt real DEFAULT 0.0,
                        remark text DEFAULT '',
                        account_fingerprint text NOT NULL DEFAULT '',
                        createtime timestamp DEFAULT (datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT '',
                        vipid INTEGER,
                        vipname TEXT,
                        vipmobile TEXT
                    );";
                sqllist.Add(sql);

                sql = @"create table if not exists tmp_saleitems (
                        id integer primary key autoincrement,
                        good_fingerprint text default '' not null,
                        in_out integer default 1 not null,
                        oprice real default 0.0,
                        disc real default 1,
                        price real default 0.0,
                        qty real default 0.0,
                        amt real default 0.0,
                        remark text default '',
                        is_deleted integer default 0,
                        fingerprint text default '' not null,
                        sale_fingerprint text default '1' not null,
                        item_disc real default 1
                    );";
                sqllist.Add(sql);

                sql = @"create table if not exists tmp_inventories(
                        id integer PRIMARY KEY AUTOINCREMENT,
                        uid integer NOT NULL DEFAULT 0,
                        opt_date date NOT NULL,
                        code text DEFAULT '',
                        account_qty real DEFAULT 0.0,
                        actual_qty real DEFAULT 0.0,
                        diff_qty real DEFAULT 0.0,
                        diff_amt real DEFAULT 0.0,
                        remark text DEFAULT '',
                        createtime timestamp DEFAULT (datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT '',
                        deal_type integer DEFAULT 0
                    );";
                sqllist.Add(sql);

                sql = @"create table if not exists tmp_inventoryitems (
                        id integer primary key autoincrement,
                        good_fingerprint text default '' not null,
                        in_out integer default 1 not null,
                        account_qty real default 0.0,
                        actual_qty real default 0.0,
                        diff_qty real default 0.0,
                        price real default 0.0,
                        diff_amt real default 0.0,
                        remark text default '',
                        is_deleted integer default 0,
                        fingerprint text default '' not null,
                        inventory_fingerprint text default '1' not null
                    );";
                sqllist.Add(sql);

                // Unlike shifthistories, this staging table has no id column and no is_synced
                // flag.
                sql = @"create table if not exists tmp_shifthistories(
                        uid integer,
                        employee_number text,
                        name text,
                        begin_date timestamp,
                        end_date timestamp,
                        sales_amt real,
                        pay_amt real,
                        vip_charge real,
                        cash_amt real,
                        remark text,
                        create_by text,
                        create_at timestamp default(datetime('now', 'localtime')),
                        revise_by text,
                        revise_at timestamp,
                        fingerprint text not null default ''
                    );";
                sqllist.Add(sql);


                sql = @"create table if not exists tmp_suppliers (
                        id integer primary key autoincrement,
                        name text not null,
                        contacter text default '',
                        tel text default '',
                        mobile text default '',
                        birthday text default '',
                        wechat text default '',
                        qq text default '',
                        mail text default '',
                        addr text default '',
                        postcode text default '',
                        init_amt real default 0.0,
                        cur_amt real default 0.0,
                        disc real default 1.0,
                        createtime timestamp default(datetime('now', 'localtime')),
                        revisetime timestamp default '2000-01-01 00:00:00',
                        is_deleted integer default 0,
                        fingerprint text not null default '',
                        remark text, 
                        create_by text, 
                        revise_by text
                    );";
                sqllist.Add(sql);
                sql = @"create table if not exists tmp_record_bills(
                        id integer primary key autoincrement,
                        info text,
                        createtime timestamp,
                        revisetime timestamp,
                        sync_at timestamp,
                        uid integer,
                        is_deleted integer default 0,
                        fingerprint text
                    );";
                sqllist.Add(sql);
            }
            if (VerCompare("1.10.0.0", preversion))
            {
                
                sql = @"alter table storeinfo add discount_settings text;";
                sqllist.Add(sql);
                // Stores default discount and reduce presets as JSON text on every storeinfo row
                // and resets is_synced to 0; the doubled quotes become plain double quotes in the
                // verbatim string.
                sql = @"update storeinfo set is_synced=0, discount_settings=
                        '{""discount"":[{""number"":""9.8""},{""number"":""9.5""},{""number"":""9""},{""number"":""8.8""}],
                        ""reduce"":[{""number"":""0.5""},{""number"":""1""},{""number"":""5""},{""number"":""10""}]}';";
                sqllist.Add(sql);
            }

            if (VerCompare("2.0.0.0", preversion))
            {
                // Several statements in one string: tmp_record_bills is dropped and recreated,
                // packing is added to goods and tmp_goods, and account id 99 is written with
                // REPLACE. Blend-pay tables are also created if absent, and settings is added to
                // storeinfo. Because the ALTERs have no guard, running this twice fails and rolls
                // back the batch.
                sql = @"drop table if exists tmp_record_bills;
                create table if not exists tmp_record_bills(
                id integer primary key autoincrement,
                info text,
                createtime timestamp,
                revisetime timestamp,
                sync_at timestamp,
                uid integer,
                is_deleted integer default 0,
                        fingerprint text
                    	);
                ALTER TABLE goods ADD packing TEXT; ALTER TABLE tmp_goods ADD packing TEXT;
                replace into accounts(id, name, in_out, init_amt, cur_amt, createtime, revisetime, is_deleted, is_synced, fingerprint) VALUES(99, '组合支付', 99, 0.0, 0.0, '2000-01-01 00:00:00', '2000-01-01 00:00:00', 0, 0, '0b57cac2bd60d82d7e814144dd7bee30');
                CREATE TABLE if not exists sale_blend_pays(id integer PRIMARY KEY AUTOINCREMENT, pay_amt real DEFAULT 0,acct_id integer, acct_fingerprint text,sale_id integer, sale_fingerprint text,fingerprint text, remark text); CREATE TABLE if not exists tmp_sale_blend_pays(id integer PRIMARY KEY AUTOINCREMENT, pay_amt real DEFAULT 0,acct_id integer, acct_fingerprint text,sale_id integer, sale_fingerprint text,fingerprint text, remark text);
                ALTER TABLE storeinfo ADD settings text;";
                sqllist.Add(sql);
                
            }
            // The whole list runs as one transaction: a single failing statement rolls back every
            // step and throws to the caller. The list is also returned to the caller.
            ExecuteNonQueryBatch(sqllist);
            return sqllist;
        }

        internal static void MoveUserDb()
        {
            // Renames a non-empty data.db to a backup in the same folder, named data plus a
            // yyyyMMddHHmmssffff timestamp plus the user's Sysuid plus .bk; a null uid adds
            // nothing.
            if (FileSize(FullPath) > 0)
            {
                var uid = UserHelper.userinfo.Sysuid ?? "";
                var oldpath = SQLiteHelper.FullPath;
                var destinationPath = SQLiteHelper.FullPath.Replace(".db", DateTime.Now.ToString("yyyyMMddHHmmssffff") + uid + ".bk");

                // The shared connection is closed first so the file is free to move. The
                // connection object keeps FullPath, so the next getConnection opens that path
                // again and not the backup.
                if (connection != null) connection.Close();
                File.Move(oldpath, destinationPath);
            }
        }
        private static bool VerCompare(string this_version, string pre_version)
        {
            // True only when this_version is strictly newer, so equal versions give false. Both
            // strings must parse as two to four numeric parts, or the Version constructor throws.
            return new Version(this_version) > new Version(pre_version);
        }
        public static void InitData(string path, bool over = false)
        {
            // Writes the embedded database image to path when the file is missing or empty, or
            // always when over is set. The non-short-circuit | still calls FileSize when over is
            // true, and the outcome is the same as with ||.
            if (FileSize(path) == 0 | over)
            {
                // Closed before the write even when path is data.sqlite, because the connection is
                // shared and always points at data.db.
                if (connection != null) connection.Close();
                Log.WriterNormalLog("DB创建开始......" + path);
                // FileMode.Create truncates an existing file, so any earlier content at path is
                // replaced by the resource bytes.
                FileStream fs = new FileStream(path, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(Resources.data, 0, Resources.data.Length);
                bw.Close();
                fs.Close();
                // Stamps a newly created working file with the current version, so on a fresh
                // install UpdateData finds a match and returns right after refreshing data.sqlite.
                // The statement goes through the shared connection and therefore always targets
                // data.db, whatever path was given.
                if (!over)
                    ExecuteNonQuery("replace into settings (key, value, remark) values ('version', '" + Configs.Version + "', '版本号')");
            }
        }

        public static int SetSettingByKey(string key, string value, string remark="")
        {
            // REPLACE overwrites only when the settings schema makes key unique; without that,
            // each call adds another row. Nulls become empty strings, and the return value is
            // SQLite's affected-row count.
            using (SQLiteCommand cmd = new SQLiteCommand("replace into settings (key, value, remark) values (@key, @value, @remark);", getConnection()))
            {
                cmd.Parameters.AddWithValue("@key", key ?? "");
                cmd.Parameters.AddWithValue("@value", value ?? "");
                cmd.Parameters.AddWithValue("@remark", remark ?? "");
                return cmd.ExecuteNonQuery();
            }
        }

        public static string GetSettingByKey(string key)
        {
            string value = "";
            // A missing or empty data.db is not queried, and the result stays an empty string; an
            // absent key also gives an empty string, and with several matching rows the first one
            // wins.
            if (FileSize() > 0)
            {
                DataTable dt = new DataTable();
                using (SQLiteCommand cmd = new SQLiteCommand("select key,value,remark from settings where key=@key;", getConnection()))
                {
                    cmd.Parameters.AddWithValue("@key", key ?? "");
                    using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd))
                    {
                        adp.Fill(dt);
                    }
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    value = dt.Rows[0]["value"].ToString();
                }
            }
            return value;
        }
        /// <summary>
        /// 获取链接对象
        /// </summary>
        /// <returns></returns>
        private static SQLiteConnection getConnection()
        {
            //链接无参数构造方法，只需要链接字符串即可
            if (connection == null)
            {
                // Created once and reused for the life of the process; ConnectionString is read
                // only here.
                connection = new SQLiteConnection(ConnectionString);
            }
            // Reopens the connection after InitData or MoveUserDb closed it; no state other than
            // Closed triggers a reopen.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            return connection;
        }
        /// <summary>
        /// 执行增删改查
        /// </summary>
        /// <param name="sql">执行脚本</param>
        /// <returns>返回受影响行数</returns>
        public static int ExecuteNonQuery(string sql)
        {
            int result = 0;
            // Runs on the shared connection with no transaction of its own, so each call commits
            // by itself, and exceptions reach the caller.
            SQLiteConnection con = getConnection();
            using (SQLiteCommand cmd = new SQLiteCommand(con))
            {
                cmd.CommandText = sql;
                result = cmd.ExecuteNonQuery();
            }
            return result;
        }
        /// <summary>
        /// 查询返回table
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string sql)
        {
            DataTable dt = new DataTable();
            // The shared connection is already open, so the adapter leaves it open after filling.
            using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(sql, getConnection()))
            {
                dataAdapter.Fill(dt);
            }

            return dt;
        }

        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="sqlList"></param>
        public static void ExecuteNonQueryBatch(List<string> sqlList)
        {
            // Each statement is paired with a null parameter array, so the statements run without
            // parameters.
            List<KeyValuePair<string, SQLiteParameter[]>> cmdList = new List<KeyValuePair<string, SQLiteParameter[]>>();

            foreach (string sql in sqlList)
            {
                KeyValuePair<string, SQLiteParameter[]> cmd = new KeyValuePair<string, SQLiteParameter[]>(sql, null);
                cmdList.Add(cmd);
            }

            //用事务处理 
            SQLiteConnection con = getConnection();
            // All statements share one transaction: either every one commits or none does.
            using (SQLiteTransaction sqlTransaction = con.BeginTransaction())
            {
                using (SQLiteCommand sqlCommand = new SQLiteCommand(con))
                {
                    try
                    {
                        foreach (KeyValuePair<string, SQLiteParameter[]> cmd in cmdList)
                        {

                            // The one command object is reused, and only its text changes between
                            // statements.
                            sqlCommand.CommandText = cmd.Key;
                            if (cmd.Value != null)
                            {
                                sqlCommand.Parameters.AddRange(cmd.Value);
                            }
                            sqlCommand.ExecuteNonQuery();
                        }

                        sqlTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        Log.WriterExceptionLog(ex.Message);
                        // Undoes every statement already run in this batch, then rethrows the
                        // original exception to the caller.
                        sqlTransaction.Rollback();
                        throw;
                    }
                }
            }

        }

        public static object ExecuteScalar(string sql, params SQLiteParameter[] parameters)
        {
            SQLiteConnection con = getConnection();
            using (SQLiteCommand cmd = new SQLiteCommand(con))
            {
                cmd.CommandText = sql;
                // With no arguments, params gives an empty array and nothing is added. The result
                // is the first column of the first row, or null when no row comes back.
                if (parameters.Length > 0)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                return cmd.ExecuteScalar();
            }
        }

        public static string ExecuteReader(string sql)
        {
            string ret;
            SQLiteConnection con = getConnection();
            using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
            {
                using (SQLiteDataReader sdr = cmd.ExecuteReader())
                {
                    // Every value becomes a string and NULL becomes an empty string, so numbers
                    // come back quoted: a row with id 1 and a NULL name gives {"id": "1", "name":
                    // ""}. JObject.Add throws when two result columns share a name.
                    JArray jsonArr = new JArray();
                    while (sdr.Read())
                    {
                        int fieldLength = sdr.FieldCount;
                        JObject jsonObj = new JObject();
                        for (int i = 0; i < fieldLength; i++)
                        {
                            if (!sdr.IsDBNull(i))
                                jsonObj.Add(sdr.GetName(i), sdr.GetValue(i).ToString());
                            else
                                jsonObj.Add(sdr.GetName(i), "");
                        }
                        jsonArr.Add(jsonObj);
                    }
                    // Removes the CRLF line breaks from the indented JSON; the indentation spaces
                    // stay in the output.
                    ret = jsonArr.ToString().Replace("\r\n", "");
                }
            }
            return ret;
        }

        public static DataTable GetSchema()
        {
            SQLiteConnection con = getConnection();
            // Lists the tables of data.db, because it goes through the shared connection.
            return con.GetSchema("TABLES");
        }

        public static DataTable ExecuteDataTable(string sql, string constr)
        {

            // Uses its own connection for constr and disposes it on return; Fill opens and closes
            // it, so reads of data.sqlite stay off the shared data.db connection.
            using (SQLiteConnection con = new SQLiteConnection(constr))
            {

                using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
                {
                    SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    adp.Fill(dt);
                    return dt;
                }
            }
        }

        public static DataSet ExecuteDataSet(string sql)
        {

            // Statements separated by semicolons each produce one DataTable, named Table, Table1,
            // Table2 and so on in statement order.
            using (SQLiteCommand cmd = new SQLiteCommand(sql, getConnection()))
            {
                SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd);
                DataSet dt = new DataSet();
                adp.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// Runs the list in the same all-or-nothing transaction as ExecuteNonQueryBatch. It also
        /// logs each statement with its affected-row count, and on failure it logs the failing
        /// statement before rolling back and rethrowing.
        /// </summary>
        public static void ExecuteNonQueryBatchPrepare(List<string> sqlList)
        {
            //用事务处理 
            SQLiteConnection con = getConnection();
            using (SQLiteTransaction sqlTransaction = con.BeginTransaction())
            {
                using (SQLiteCommand sqlCommand = new SQLiteCommand(con))
                {
                    // Holds the statement last handed to the command, so the error log names the
                    // one that failed.
                    string tmpCmd = string.Empty;
                    try
                    {
                        foreach (string cmd in sqlList)
                        {
                            tmpCmd = cmd;
                            sqlCommand.CommandText = cmd;

                            int execCount = sqlCommand.ExecuteNonQuery();

                            Log.WriterNormalLog("ExecuteNonQueryBatchPrepare cmd = " + cmd);
                            Log.WriterNormalLog("ExecuteNonQueryBatchPrepare execCount = " + execCount);
                        }

                        sqlTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        Log.WriterExceptionLog(ex.Message + ":" + tmpCmd);
                        sqlTransaction.Rollback();
                        throw;
                    }
                }
            }
        }
    }

}
