/*
 * One sync request item sent by the page; pageSize stays 100 when the page leaves it out.
 */
namespace POS.Core.SyncProcessor.Model
{
    /// <summary>
    /// 页面要求的一项同步：处理器名（如"sales"）与每页条数
    /// </summary>
    public class ProcessExecuteParameter
    {
        public string name { get; set; }

        public int pageSize { get; set; } = 100;
    }
}
