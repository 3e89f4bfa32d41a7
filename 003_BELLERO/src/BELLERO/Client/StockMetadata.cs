/*
 * Describes a live quote table written to a worksheet. The stock form serializes it to JSON and
 * stores it as a sheet custom property. Because ws and code are JsonIgnore, only the id, ticker,
 * start and last times and the top-left cell are persisted.
 */
using Newtonsoft.Json;

namespace BELLERO.Client
{
    public class StockMetadata
    {
        public string localId;
        public Ticker ticker;
        public long start_time;
        public long last_time;
        public int first_row;
        public int first_column;
        [JsonIgnore]
        public NetOffice.ExcelApi.Worksheet ws;

        /// <summary>
        /// The table's code in the context menu is its local id.
        /// </summary>
        [JsonIgnore]
        public string code { get { return localId; } }

        public StockMetadata(string localId, Ticker ticker, long start_time, long last_time, int first_row, int first_column, NetOffice.ExcelApi.Worksheet ws)
        {
            this.localId = localId;
            this.ticker = ticker;
            this.start_time = start_time;
            this.last_time = last_time;
            this.first_row = first_row;
            this.first_column = first_column;
            this.ws = ws;
        }

    }
}
