/*
 * Download outcomes: Success is zero, while Cancel and Failed are negative.
 */
namespace lanrilin.Files
{
    /// <summary>
    /// 下载状态
    /// </summary>
    public enum EDownLoadState
    {
        Success = 0,
        Cancel = -1,
        Failed = -2
    }
}
