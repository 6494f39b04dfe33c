/*
 * Plain data holder for one home-page poster: an id, remote and local image paths, a change time,
 * an order index and a link url, with no behaviour.
 */
namespace POS.Core.Model
{
    /// <summary>
    /// 首页海报
    /// </summary>
    public class Poster
    {
        public long id { get; set; }

        /// <summary>
        /// 海报图片的远程地址
        /// </summary>
        public string remoteImg { get; set; }

        /// <summary>
        /// 海报图片的本地地址
        /// </summary>
        public string img { get; set; }

        public string changeTime { get; set; }

        public int orderIndex { get; set; }

        public string url { get; set; }
    }
}
