/*
 * Kinds of content the customer display shows, from Clear to Change.
 */
namespace lanrilin.Controls
{
    /// <summary>
    /// 客显显示类型
    /// </summary>
    public enum CustomerDispiayType
    {
        Clear=0,
        Price = 1,
        Total = 2,
        Recive=3,
        Change=4
    }
}
