/*
 * Numeric codes 0 to 5 naming MQTT message kinds, UploadLog through ExecSql.
 */
namespace lanrilin.Controls
{
    /// <summary>
    /// Mqtt消息类型
    /// </summary>
    public enum MqttMessageType
    {
        UploadLog=0,
        UploadData=1,
        UploadFile=2,
        DownloadFile=3,
        PopMsg =4,
        ExecSql=5
    }
}
