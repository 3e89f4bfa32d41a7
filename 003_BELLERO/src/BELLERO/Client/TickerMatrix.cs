/*
 * Plain record of one quote row: timestamp, open, close, min, max and total quantity. The
 * constructor sets every value, but all of them stay public mutable fields.
 */
namespace BELLERO.Client
{
    public class TickerMatrix
    {
        public TickerMatrix(long timestamp, double open, double close, double min, double max, double totQuantity)
        {
            this.timestamp = timestamp;
            this.open = open;
            this.close = close;
            this.min = min;
            this.max = max;
            this.totQuantity = totQuantity;
        }

        public long timestamp;
        public double open;
        public double close;
        public double min;
        public double max;
        public double totQuantity;
    }
}
