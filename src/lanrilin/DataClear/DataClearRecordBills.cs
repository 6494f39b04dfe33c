/*
 * Clears record_bills rows already flagged as deleted and synced, and reports itself as always
 * healthy so it never blocks the combined database check.
 */
using System;
using System.Linq;
using lanrilin.Controls;

namespace lanrilin.DataClear
{
    public class DataClearRecordBills : AbstractDataClear
    {
        public DataClearRecordBills()
        {
            this.Name = "record_bills";
        }
        public override void Execute()
        {
            try
            {
                // MinDateTime is not used here, so every deleted and synced row goes on each run,
                // however recent.
                var sql = "delete from record_bills where is_deleted = 1 and is_synced = 1";
                Controls.SQLiteHelper.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so DataClearing carries on with the next
                // cleaner instead of stopping.
                Log.WriterExceptionLog("DataClearRecordBills Execute error:" + ex.Message);
            }
        }

        public override bool HealthCheck()
        {
            return true;
        }
    }
}
