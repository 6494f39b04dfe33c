/*
 * Uploads the local SQLite database file to the server, tagged with the current user's sys_uid
 * (empty when no user is set).
 */
using System;

namespace lanrilin.Controls
{
    public class POSApiHelper
    {
        /// <summary>
        /// 上传data.db到服务端
        /// </summary>
        public static void UpLoadDatadbFile()
        {
            var url = $"{App.Config.POSURL}/upload/datadb?sys_uid={Uri.EscapeDataString(UserHelper.userinfo?.Sysuid ?? "")}";
            var result = lanrilin.Files.FileManager.UploadPost(url, SQLiteHelper.FullPath);
            // The upload helper reports failure as text starting with "Error:", which becomes an
            // exception here.
            if (result.StartsWith("Error:"))
            {
                throw new Exception(result);
            }
        }
    }
}
