/*
 * Escapes text for SQL literals by doubling single quotes and dollar signs and turning semicolons
 * into full-width ones. Null or empty input is returned unchanged.
 */
namespace POS.Core.SyncProcessor.Model
{
    public static class ExtMethod
    {
        /// <summary>
        /// 单引号转义，分号替换为全角分号，$字符加倍
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static string SqlConversion(this string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }
            sql = sql.Replace("'", "''").Replace(";", "；").Replace("$", "$$");

            return sql;
        }
    }
}
