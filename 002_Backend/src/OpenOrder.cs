/*
 * Holds one open order's row id, its order text and its delivery address, ready for JSON output.
 */
namespace Backend
{
    public class OpenOrder
    {
        public readonly long RowID;
        public readonly string Order;
        public readonly string Address;

        public OpenOrder(long rowid, string order, string address)
        {
            this.RowID = rowid;
            this.Order = order;
            this.Address = address;
        }
    }
}
