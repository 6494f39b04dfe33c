/*
 * Turns a two-column table of key/value rows into a Setting object and builds the logged-in user's
 * UserInfo from it. The DataTable constructor puts the rows into a dictionary and serializes it to
 * JSON. It then deserializes that JSON into Setting, so each row key is matched to a property by
 * its name or its JsonProperty attribute. The list constructor leaves `setting` null, so
 * getUserinfo needs an instance built from a DataTable. The other types are plain data shapes,
 * except UserInfo, which normalizes its token.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using brivenor.Model;
using lanrilin.Controls;

namespace POS.Core.Model
{
    public class SettingInfo
    {
        List<Setting> settings { get; set; }

        public Setting setting;

        /// <summary>
        /// Field initializers run before the constructor body, so this value is already loaded when
        /// the DataTable constructor copies it into the deserialized Setting.
        /// </summary>
        private string systemname = ConfigurationManager.AppSettings["SystemName"];

        public SettingInfo(List<Setting> lists)
        {
            settings = lists;
        }

        public SettingInfo(DataTable dataTable)
        {
            // Column 0 is the key and column 1 the value, both as strings. A duplicate key makes
            // ToDictionary throw, so the table must hold each setting only once.
            var dict = dataTable.Rows.Cast<DataRow>().ToDictionary(x => x[0].ToString(), x => x[1].ToString());
            // Going through JSON lets the JsonProperty names on Setting map row keys such as
            // "usertoken" to properties. By default, keys with no matching property are ignored. A
            // string value for the int printMode must parse as an integer.
            var jsonString = JsonConvert.SerializeObject(dict);
            setting = JsonConvert.DeserializeObject<Setting>(jsonString);
            // SystemName comes from application config, not from the table, and overrides any row
            // with the same key.
            setting.SystemName = systemname;
        }

        /// <summary>
        /// 获取登录者信息
        /// </summary>
        /// <returns></returns>

        internal UserInfo getUserinfo()
        {
            var info = new UserInfo();


            info.Accesstoken = setting.Accesstoken;
            info.Sysuid = setting.Sysuid;
            info.Syssid = setting.Syssid;

            // Without a uid, the clerk lookup is skipped, and the returned info keeps uid at its
            // default of 1.
            if (string.IsNullOrEmpty(info.Sysuid))
                return info;

            long? uid = null;
            // With no employee number, the clerk is matched by phone against Sysuid. Otherwise,
            // the clerk is matched by employee_number, and phone is ignored.
            if (string.IsNullOrEmpty(setting.employeenumber))
            {
                uid = UserHelper.clerks.FirstOrDefault(item => setting.Sysuid.Equals(item.phone))?.uid;
            }
            else
            {
                uid = UserHelper.clerks.FirstOrDefault(item => setting.employeenumber.Equals(item.employee_number))?.uid;
            }

            // If no clerk matches, uid falls back to 1. For example, an employee number absent
            // from UserHelper.clerks yields uid 1, not null.
            info.uid = uid ?? 1;
            info.name = setting.username;
            info.employeenumber = setting.employeenumber;

            return info;
        }
    }

    public class Setting
    {

        public string SystemName { get; set; }

        [JsonProperty("userpwd")]
        public string Pass { get; set; }

        [JsonProperty("usersid")]
        public string Syssid { get; set; }

        [JsonProperty("usertoken")]
        public string Accesstoken { get; set; }

        [JsonProperty("useruid")]
        public string Sysuid { get; set; }

        [JsonProperty("sync.lastime")]
        public string synclastime { get; set; }

        public string stock { get; set; }

        public string cutsmallmoney { get; set; }

        public string username { get; set; }

        public string employeenumber { get; set; }

        public string ultimate { get; set; }

        public string employeenumber_list { get; set; }

        public string employeeremember { get; set; }

        public string period { get; set; }

        public string enddate { get; set; }

        public string userremember { get; set; }

        public string userlastime { get; set; }

        public string devicecode { get; set; }

        public string show_ad { get; set; }

        public string remark_content { get; set; }

        public string font_value { get; set; }

        public string line_height { get; set; }

        public string print_cols { get; set; }

        public string print_cols_label { get; set; }

        public string print_small_ticket_afterpay { get; set; }

        public string useCardReader { get; set; }

        public string show_novice { get; set; }

        public string recycle { get; set; }
        public string print_card_small_ticket_afterpay { get; set; }

        public string smallPrinterCopies { get; set; }
        public string labelPrinterCopies { get; set; }
        public string tipPrinterCopies { get; set; }
        public string remarkSwitch { get; set; }
        public string version { get; set; }
        public string sales_order { get; set; }
        public string has_moneybox { get; set; }

        /// <summary>
        /// Defaults apply only when the table has no row for the key, because deserialization
        /// leaves unmatched properties at their initial values.
        /// </summary>
        public string voice_off { get; set; } = "0";

        public string labelprint { get; set; }

        public string moneybox { get; set; }

        public string posprint { get; set; }

        public string tipprint { get; set; }

        public string estimatedProfit { get; set; }
        public string eye { get; set; }
        public string hasWeigh { get; set; }
        public string weighValue { get; set; }
        public string weighTypeValue { get; set; }
        public string weighStatus { get; set; }
        public string showKexian { get; set; }
        public string kexianValue { get; set; }
        public string setLabelDefault { get; set; }

        public string printVipPrice { get; set; }

        public string setTipDefault { get; set; }

        public string labelItem { get; set; }

        public string set_priceNotice { get; set; }
        public string isOnceOpen { get; set; }
        public int printMode{ get; set; }
        public string info { get; set; }

        /// <summary>
        /// Starts as "[]" when the table has no such row.
        /// </summary>
        public string memberInfoArr { get; set; } = "[]";

        public string logAndCode { get; set; } = "[]";

    }

    /// <summary>
    /// String constants for slot kinds; each value equals its own name.
    /// </summary>
    public class SlotTypes
    {
        public const string VDO = "VDO";
        public const string IMG = "IMG";
        public const string WEB = "WEB";
        public const string CONTENT = "CONTENT";
    }

    public class Goods
    {
        public long id { get; set; }
        public string name { get; set; }
        public string pinyin { get; set; }
        public string code { get; set; }
        public string fingerprint { get; set; }
        public string first_letters { get; set; }
        public string packing { get; set; }
    }

    public class StoreInfo
    {
        public long id { get; set; }
        public string guid { get; set; }
        public string name { get; set; }
        public string addr { get; set; }
        public string industry { get; set; }
        public string contacter { get; set; }
        public string tel { get; set; }
        public string phone { get; set; }
        public string qq { get; set; }
        public string wechat { get; set; }
        public DateTime? createtime { get; set; }
        public DateTime? revisetime { get; set; }
        public long? is_deleted { get; set; }
        public long is_synced { get; set; }
        public string fingerprint { get; set; }
        public string discount_settings { get; set; }
        public string settings { get; set; }
    }

    class UserInfo
    {
        public string Sysuid { get; set; }

        public string Syssid { get; set; }

        private string _accesstoken = "";
        /// <summary>
        /// Serialized under "token", and through the getter, so the JSON always carries the "Bearer
        /// " prefix.
        /// </summary>
        [JsonProperty("token")]
        public string Accesstoken
        {
            // The prefix is added only if missing: "abc" reads as "Bearer abc", while "Bearer abc"
            // is returned unchanged.
            get { return _accesstoken.StartsWith("Bearer ") ? _accesstoken : "Bearer " + _accesstoken; }
            // Null is stored as an empty string, so StartsWith in the getter never runs on null.
            set { _accesstoken = string.IsNullOrEmpty(value) ? "" : value; }
        }

        public long uid { get; set; } = 1;

        public string name { get; set; }

        public string employeenumber { get; set; }

        public string privilege { get; set; }

        [JsonProperty("mqtt")]
        public int Mqtt { get; set; } = -1;

        public string ClassId { get; set; }

        public override string ToString()
        {
            // Serializes with the JSON names above, including the prefixed token.
            return JsonConvert.SerializeObject(this);
        }

    }

}
