using Newtonsoft.Json;
using POS.Core.Model;
using System.Collections.Generic;

namespace lanrilin
{
    /// <summary>
    /// 取得广告信息的响应
    /// </summary>
    class GetAdsResponse
    {
        /// <summary>
        /// 返回码
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        /// <summary>
        /// 返回消息
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// 广告补充信息
        /// </summary>
        [JsonProperty("debug")]
        public string Debug { get; set; }

        /// <summary>
        /// 广告信息列表
        /// </summary>
        [JsonProperty("adlist")]
        public List<ADItem> ADItems { get; set; }
    }
}
