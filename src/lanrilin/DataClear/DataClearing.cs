/*
 * Finds every class in this namespace whose direct base is AbstractDataClear, keeps one instance
 * per Name, and runs them in turn with one shared cutoff date before vacuuming the SQLite file.
 * CheckDBHealth combines their health checks into one result. DataStorageDuration reads and writes
 * the retention period, in days, in the settings table.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using lanrilin.Controls;

namespace lanrilin.DataClear
{
    public class DataClearing
    {
        private readonly lanrilin.Browser.SQLitePlugin sqlitePlugin = new lanrilin.Browser.SQLitePlugin();
        private string tableName = string.Empty;

        private Dictionary<string, AbstractDataClear> dicDataClearObj = new Dictionary<string, AbstractDataClear>();

        public Dictionary<string, AbstractDataClear> DicDataClearService
        {
            get => dicDataClearObj;
        }

        public DataClearing()
        {
            var sql = "select value from settings where key='dataclearing_tablename'";
            object objResult = SQLiteHelper.ExecuteScalar(sql);
            if (objResult != DBNull.Value && objResult != null)
            {
                tableName = objResult.ToString();
            }

            // The test is on BaseType's name, so only direct subclasses match; a class two levels
            // down is not picked up.
            var list = Assembly.GetExecutingAssembly().GetTypes().Where(t => (t.IsClass) && ("lanrilin.DataClear".Equals(t.Namespace)) && ("AbstractDataClear".Equals(t.BaseType.Name))).ToList();

            foreach (var item in list)
            {
                // Passing true to Activator.CreateInstance also allows a non-public parameterless
                // constructor.
                var s = Activator.CreateInstance(item, true) as AbstractDataClear;
                // Instances are keyed by Name, so a later class with the same Name replaces an
                // earlier one.
                dicDataClearObj[s.Name] = s;
            }
        }

        private DateTime minDate;

        public void Execute(DateTime pClearDate)
        {
            minDate = pClearDate;

            Log.WriterNormalLog("DataClearing.Execute begin MinDateTime=" + minDate.ToString("yyyy-MM-dd HH:mm:ss"));
            foreach (var pair in dicDataClearObj)
            {
                Log.WriterNormalLog("DataClearing.Execute execute:" + pair.Key);
                var dataClear = pair.Value;
                // Each cleaner gets the cutoff before its Execute runs, because the deletes read
                // MinDateTime.
                dataClear.MinDateTime = minDate;
                dataClear.Execute();
            }
            // VACUUM rebuilds the database file, so the space freed by the deletes goes back to
            // the disk.
            SQLiteHelper.ExecuteNonQuery("vacuum");
            Log.WriterNormalLog("DataClearing.Execute end");
        }

        public bool CheckDBHealth()
        {
            bool isDbok = true;

            foreach (var dataClear in dicDataClearObj)
            {
                // The && short-circuits: once one check returns false, the later HealthCheck calls
                // are skipped. With no cleaners the result stays true.
                isDbok = isDbok && dataClear.Value.HealthCheck();
            }

            return isDbok;
        }

        public int DefaultDataStorageDuration
        {
            get => 180;
        }

        public int DataStorageDuration
        {
            get
            {
                var sql = "select value from settings where key='dataclear_datastorageduration'";
                object objResult = SQLiteHelper.ExecuteScalar(sql);
                // When there is no settings row, ExecuteScalar returns null and the 180-day
                // default applies.
                if (objResult == null)
                {
                    return this.DefaultDataStorageDuration;
                }

                return Convert.ToInt32(objResult);
            }
            set
            {
                // REPLACE inserts the row or overwrites it, using the key, the value and a
                // description text.
                var sql = $"replace into settings values('dataclear_datastorageduration',{value},'数据保存日期天数')";
                SQLiteHelper.ExecuteNonQuery(sql);
            }
        }
    }
}
