/*
 * Advert record whose material type is either set explicitly or inferred from the extension of its
 * Url.
 */
using System.IO;
using System.Linq;

namespace POS.Core.Model
{
    /// <summary>
    /// 广告
    /// </summary>
    public class ADItem
    {
        public long ID { get; set; }

        /// <summary>
        /// 素材地址
        /// </summary>
        public string Url { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// 广告模板
        /// </summary>
        public string html { get; set; }

        public int is_default { get; set; }

        private string materialType;

        /// <summary>
        /// 素材类型（SlotTypes），未指定时由素材的扩展名决定
        /// </summary>
        public string MaterialType
        {
            get
            {
                // An explicit type always wins; with no type and an empty Url the result is "".
                if (materialType != null || string.IsNullOrEmpty(Url))
                    return materialType ?? "";
                // The check ignores case: "clip.MP4" gives VDO, while "banner.png" or a name
                // without an extension gives IMG.
                return new[] { ".mp4", ".webm", ".ogg", ".avi", ".wmv" }.Contains(Path.GetExtension(Url).ToLower()) ? SlotTypes.VDO : SlotTypes.IMG;
            }
            set { materialType = value; }
        }
    }
}
