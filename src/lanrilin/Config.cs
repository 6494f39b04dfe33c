/*
 * XML "item" root whose "parms" element carries the encrypted update settings text.
 */
using System.Xml.Serialization;

namespace lanrilin
{
    /// <summary>
    /// 版本更新配置
    /// </summary>
    [XmlRoot("item")]
    public class Config
    {
        [XmlElement("parms")]
        public string parms { get; set; }
    }
}
