/*
 * A clerk row: uid, phone and employee number as plain properties.
 */
namespace brivenor.Model
{
    /// <summary>
    /// 店员（clerks表）
    /// </summary>
    public class Clerk
    {
        public long uid { get; set; }
        public string phone { get; set; }
        public string employee_number { get; set; }
    }
}
