/*
 * Defines how one kind of synced data moves from staging tables into local tables. Stage writes
 * each downloaded page into the staging tables named in Tables. MergeSql produces the statements
 * that copy staging rows into the mapped local tables, matching rows by fingerprint, and it
 * empties staging at the end. Column lists come from the staging table schema, so each local table
 * needs those same columns plus is_synced.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using lanrilin.Controls;
using Newtonsoft.Json.Linq;
using POS.Core.SyncProcessor.Model;

namespace POS.Core.SyncProcessor.Processer
{
    /// <summary>
    /// 同步处理器：把下载的一页数据暂存到附加库db的tmp_表，再合并到本地表
    /// </summary>
    public abstract class BaseSyncProcesser
    {
        /// <summary>
        /// 暂存表 → 本地表
        /// </summary>
        protected abstract Dictionary<string, string> Tables { get; }

        /// <summary>
        /// 暂存一页下载的数据
        /// </summary>
        public abstract void Stage(string db, JArray rows);

        /// <summary>
        /// 合并暂存数据（一个事务）：按fingerprint更新已有的行、插入新的行（is_synced = 1），然后清空暂存表
        /// </summary>
        public virtual List<string> MergeSql(string db)
        {
            var sql = new List<string>();
            foreach (var t in Tables)
            {
                var cols = string.Join(",", Columns(db, t.Key));
                // Update runs before insert, so the rows inserted next are not touched again; only
                // local rows whose fingerprint appears in staging change, taking every staged
                // column and is_synced = 1.
                sql.Add($"update {t.Value} set ({cols}) = (select {cols} from {db}.{t.Key} t where t.fingerprint = {t.Value}.fingerprint), is_synced = 1 where fingerprint in (select fingerprint from {db}.{t.Key});");
                // New fingerprints become new local rows; the column list comes from the staging
                // table without id, so no id is copied across.
                sql.Add($"insert into {t.Value}({cols}, is_synced) select {cols}, 1 from {db}.{t.Key} t where not exists (select 1 from {t.Value} where fingerprint = t.fingerprint);");
            }
            // Clearing is appended last, so the same batch that merges also empties staging.
            sql.AddRange(ClearSql(db));
            return sql;
        }

        /// <summary>
        /// 清空暂存表
        /// </summary>
        public List<string> ClearSql(string db)
        {
            return Tables.Keys.Select(t => $"delete from {db}.{t};").ToList();
        }

        /// <summary>
        /// rows的各字段插入暂存表的同名列（除id）
        /// </summary>
        protected static void Stage(string db, string tmp, JArray rows)
        {
            var cols = Columns(db, tmp);
            // json_each walks the array and json_extract reads each column by name, so a row
            // missing a key stores NULL and extra keys are ignored; [{"code":"A1","amt":5}] with
            // columns code and amt inserts one row. The whole page travels as one text parameter.
            SQLiteHelper.ExecuteScalar($"insert into {db}.{tmp}({string.Join(",", cols)}) select {string.Join(",", cols.Select(c => $"json_extract(value, '$.{c}')"))} from json_each(@rows)",
                new SQLiteParameter("@rows", rows.ToString()));
        }

        private static List<string> Columns(string db, string tmp)
        {
            return SQLiteHelper.ExecuteDataTable($"select name from pragma_table_info('{tmp}', '{db}') where name <> 'id'").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }
    }

    /// <summary>
    /// 销售单与其明细（items）
    /// </summary>
    public class SaleSyncProcesser : BaseSyncProcesser
    {
        /// <summary>
        /// Sales are listed before their items.
        /// </summary>
        protected override Dictionary<string, string> Tables { get; } = new Dictionary<string, string> { { "tmp_sales", "sales" }, { "tmp_saleitems", "sale_items" } };

        public override void Stage(string db, JArray rows)
        {
            Stage(db, "tmp_sales", rows);
            // Each sale's items array is flattened into one array for the items staging table.
            Stage(db, "tmp_saleitems", new JArray(rows.SelectMany(r => r["items"])));
        }

        /// <summary>
        /// 账户余额按暂存的销售单变动，须在销售单合并之前
        /// </summary>
        public override List<string> MergeSql(string db)
        {
            var sql = base.MergeSql(db);
            // Inserted at position 0, so the account statement runs before any sales row is
            // updated or inserted.
            sql.Insert(0, Accounts.SyncSalesAccountsUpdate(db));
            return sql;
        }
    }
}
