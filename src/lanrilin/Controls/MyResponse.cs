/*
 * Carries a server reply's code and message.
 */
namespace lanrilin.Controls
{
    /// <summary>
    /// 服务端响应
    /// </summary>
    public class MyResponse
    {
        public int code { get; set; }
        public string message { get; set; }
    }
}
