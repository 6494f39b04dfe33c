/*
 * Deletes synced sales created before MinDateTime together with their sale_items, and reports the
 * database as unhealthy once the sales table holds 150000 rows or more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanrilin.Controls;

namespace lanrilin.DataClear
{
    public class DataClearSales : AbstractDataClear
    {
        public DataClearSales()
        {
            this.Name = "sales";
        }

        public override void Execute()
        {
            try
            {
                // Items are deleted first because their subquery reads sales; deleting sales first
                // would leave the matching items behind. Only the date part of MinDateTime is
                // kept, so the time of day has no effect on the cutoff.
                string sql_sale_items = "delete from sale_items where sale_fingerprint in (select fingerprint from sales where is_synced=1 and createtime<'" + MinDateTime.ToString("yyyy-MM-dd") + "')";
                string sql_sales = "delete from sales where is_synced=1 and createtime<'" + MinDateTime.ToString("yyyy-MM-dd") + "'";
                List<string> listSql = new List<string> { sql_sale_items, sql_sales };

                Controls.SQLiteHelper.ExecuteNonQueryBatch(listSql);
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog("DataClearSales Execute error:" + ex.Message);
            }
        }

        public override bool HealthCheck()
        {
            var sql = "select count(1) from sales";
            int count = Convert.ToInt32(Controls.SQLiteHelper.ExecuteScalar(sql));

            // 149999 rows gives true and 150000 gives false.
            return count < 150000;
        }
    }
}
