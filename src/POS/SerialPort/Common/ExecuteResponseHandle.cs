namespace POS.SerialPort.Common
{
    /// <summary>
    /// 执行响应方法代理
    /// </summary>
    /// <param name="response"></param>
    public delegate void ExecuteResponseHandle(string response);
}
