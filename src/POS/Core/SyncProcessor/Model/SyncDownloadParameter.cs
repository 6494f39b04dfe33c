/*
 * Holds the request for one page of a sync download. Json.NET serializes it under the listed
 * names, and the sync window bounds are sent exactly as the strings given.
 */
using Newtonsoft.Json;

namespace POS.Core.SyncProcessor.Model
{
    public class SyncDownloadParameter
    {

        [JsonProperty("currentPage")]
        public int CurrentPage { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        [JsonProperty("sys_uid")]
        public string SysUid { get; set; }

        [JsonProperty("sys_sid")]
        public string SysSid { get; set; }

        [JsonProperty("start_sync_at")]
        public string StartSyncAt { get; set; }

        [JsonProperty("end_sync_at")]
        public string EndSyncAt { get; set; }

    }
}
