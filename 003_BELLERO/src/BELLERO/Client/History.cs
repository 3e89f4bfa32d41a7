/*
 * Records a view id, view server, recipient id, event time and sequence number, built from JSON
 * through Newtonsoft.
 */
using Newtonsoft.Json;
namespace BELLERO.Client
{
    public class History
    {
        public string view_id, viewServer, recipient_id;
        public long eventTime, seqNum;
        public History()
        {
            this.view_id = null;
            this.viewServer = null;
            this.recipient_id = null;
            this.eventTime = 0;
        }
        /// <summary>
        /// Json.NET fills this constructor by parameter name, so a JSON event_time value lands in
        /// eventTime.
        /// </summary>
        [JsonConstructor]
        public History(string view_id,string viewServer,string recipient_id, long event_time, long seqNum)
        {
            this.view_id = view_id;
            this.viewServer = viewServer;
            this.recipient_id = recipient_id;
            this.eventTime = event_time;
            this.seqNum = seqNum;
        }
    }
}
